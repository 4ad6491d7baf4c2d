using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

namespace Weather.Wizzard
{
    /// <summary>
    /// First-run setup: a colour theme page, then an icon set page; Next keeps the choice of each
    /// page, and after the last one the wizard returns Ok so the caller can ask for a city.
    /// </summary>
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartWizard : AppCompatActivity
    {
        WizardSelectFragment page;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.StartWizard);
            FindViewById<Button>(Resource.Id.wizard_next).Click += Next_Click;
            ShowPage(WizardSelectFragment.WizardSelectType.COLOR_SELECT);
        }

        void ShowPage(WizardSelectFragment.WizardSelectType type)
        {
            page = new WizardSelectFragment(type);
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.wizard_container, page).Commit();
        }

        private void Next_Click(object sender, EventArgs e)
        {
            page.SaveSelection();
            if (page.SelectType == WizardSelectFragment.WizardSelectType.COLOR_SELECT)
            {
                ShowPage(WizardSelectFragment.WizardSelectType.ICON_SELECT);
            }
            else
            {
                SetResult(Result.Ok);
                Finish();
            }
        }
    }
}
