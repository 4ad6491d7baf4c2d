/*
 * Launcher entry that shows the branded launch theme, then hands off to MainActivity at once.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Weather.General;

namespace Weather
{
    [Android.App.Activity(Label = "@string/app_name", Theme = "@style/AppTheme.BrandedLaunch", MainLauncher = true,ScreenOrientation =Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartApp();
        }
       
        protected override void OnPause()
        {
            base.OnPause();
        }

        public void StartApp()
        {
            var intent = new Intent(this, typeof(MainActivity)); //main activity
            // With ClearTop and SingleTop, an existing MainActivity at the top of the task is
            // reused rather than stacked again.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(intent);
            // Finishes itself, so back from MainActivity does not return here.
            Finish();


        }
    }
}
