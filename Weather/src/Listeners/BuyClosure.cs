/*
 * Dialog button action that starts BuyActivity from the stored activity and then finishes that
 * activity.
 */
using System;
using Android.App;
using Android.Content;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces;

namespace Weather.Listeners
{
    public class BuyClosure : Java.Lang.Object, IClosure
    {
        private Activity act;
        public BuyClosure(Activity inContext)
        {
            act = inContext;
        }

        public void Exec()
        {
            Intent intent = new Intent(act, typeof(BuyActivity));
            act.StartActivity(intent);
            // Finishing removes the current screen, so Back from BuyActivity does not return to
            // it.
            act.Finish();
        }
    }
}
