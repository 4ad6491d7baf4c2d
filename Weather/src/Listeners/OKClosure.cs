/*
 * Dialog closure that, when run, passes its stored action code to the listener it was built with,
 * so one listener can tell buttons apart by code.
 */
using System;
using Android.Content;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces;
using Weather.Interfaces;

namespace Weather.Listeners
{
    public class OKClosure : Java.Lang.Object, IClosure
    {
        private DialogActionListener callback;
        private int action;

        public OKClosure(DialogActionListener listener, int action)
        {
            this.callback = listener;
            this.action = action;
        }

        public void Exec()
        {
            callback.FireAction(action);
        }
    }
}
