/*
 * Dialog closure whose Exec is empty, so a button given it runs no action of its own.
 */
using System;
using Android.Content;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces;
using Weather.Interfaces;

namespace Weather.Listeners
{
    public class CancelClosure : Java.Lang.Object, IClosure
    {

        public CancelClosure()
        {
        }

        public void Exec()
        {
        }
    }
}
