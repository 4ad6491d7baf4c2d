/*
 * Builds the About screen. OnCreate fills two in-memory lists of BaseItem entries, one for contact
 * links and one for credits, and shows each list in its own vertical RecyclerView through a
 * BaseItemAdapter. Tap handlers look the tapped entry up by its position in the same list the
 * adapter was built from, so the order of the Add calls decides which entry each row opens. The
 * screen also shows the app version, the edition label from PreferenceUtils and the theme color on
 * the app bar. The OK button re-checks purchases, sends the result to the server and then
 * refreshes the edition label, with a loading indicator shown meanwhile.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Support.V7.Widget;
using System.Collections.Generic;
using Android.Support.V4.App;
using Weather.General;
using System;
using Android.Support.V4.View;
using Android.Content.PM;
using Com.Wang.Avi;
using WeatherPortableLibrary.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using WeatherPortableLibrary;
using Weather.Adapter;
using Android.Support.Design.Widget;
using Android.Gms.Ads;
using Android.Graphics;
using Android.Gms.Common;
using Xamarin.Essentials;
using Android.Graphics.Drawables;
using Android.Support.V7.Preferences;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary;
using Weather.Listeners;
using Android.Net;
using WeatherPortableLibrary.General;
using Bumptech.Glide;



namespace Weather
{
    [Activity(Label = "@string/about", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AboutActivity : AppCompatActivity
    {
        /// <summary>
        /// Credit entries. CreditsAdapter_ItemClick opens every credit's SubTitle as a URL, so each
        /// SubTitle added here has to be a link.
        /// </summary>
        List<BaseItem> credititems=new List<BaseItem>();
        /// <summary>
        /// Contact entries. A SubTitle starting with "http" is opened as a link, and any other
        /// SubTitle makes the tap start an email instead.
        /// </summary>
        List<BaseItem> contactitems = new List<BaseItem>();
        RecyclerView contactrecycler;
        RecyclerView creditsrecycler;
        BaseItemAdapter creditsAdapter;
        BaseItemAdapter contactsAdapter;
        AVLoadingIndicatorView progressBar;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AboutScreen);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            //Support ActionBar should be called only after setting the Toolbar as the ActionBar
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            BaseItem item = new BaseItem(1, GetString(Resource.String.email));
            item.SubTitle = "support@forecast-vendor.example";
            item.IconResourceId = Resource.Drawable.email;
            contactitems.Add(item);

            item = new BaseItem(1, "Website");
            item.SubTitle = "http://forecast-vendor.example/";
            item.IconResourceId = Resource.Drawable.web;
            contactitems.Add(item);
            
            item = new BaseItem(2, "Twitter");
            item.SubTitle = "https://twitter.com/ExampleForecastFeed";
            item.IconResourceId = Resource.Drawable.twitter;
            contactitems.Add(item);

            item = new BaseItem(1, "Rainviewer");
            item.SubTitle = "https://www.rainviewer.com/";
            item.IconResourceId =Resource.Drawable.umbrella;
            credititems.Add(item);

            item = new BaseItem(2, "Geonames");
            item.SubTitle = "http://www.geonames.org/";
            item.IconResourceId = (Resource.Drawable.dataicon);
            credititems.Add(item);

            item = new BaseItem(3, "Windy webcams");
            item.SubTitle = "https://www.windy.com";
            credititems.Add(item);

            item = new BaseItem(4, "Icon by Freepik from www.flaticon.com");
            item.SubTitle = "https://www.freepik.com/";
            item.IconResourceId = (Resource.Drawable.findmyphoneicon);
            credititems.Add(item);

            item = new BaseItem(5, "CountryFlags");
            item.SubTitle = "https://www.countryflags.io";
            item.IconResourceId = (Resource.Drawable.flag);
            credititems.Add(item);

            // Each RecyclerView gets its own LinearLayoutManager, because a layout manager can be
            // attached to only one RecyclerView at a time; that is why a new one is created for
            // the credits list below.
            contactrecycler = FindViewById<RecyclerView>(Resource.Id.contactlist);
            var layoutManager = new LinearLayoutManager(this, (int)Orientation.Vertical, false);
            contactrecycler.SetLayoutManager(layoutManager);

            contactsAdapter = new BaseItemAdapter(this, contactitems);
            contactrecycler.SetAdapter(contactsAdapter);
           
            contactsAdapter.ItemClick += ContactsAdapter_ItemClick;

            creditsrecycler = FindViewById<RecyclerView>(Resource.Id.creditslist);
            layoutManager = new LinearLayoutManager(this, (int)Orientation.Vertical, false);
            creditsrecycler.SetLayoutManager(layoutManager);

            creditsAdapter = new BaseItemAdapter(this, credititems);
            creditsrecycler.SetAdapter(creditsAdapter);

            creditsAdapter.ItemClick += CreditsAdapter_ItemClick;

            // Both start empty so the version line still renders, as the label followed by spaces,
            // when the package lookup below throws.
            String version = "";
            String versioncode = "";
            
            try
            {
                // Reads the package info of the app's own package. With VersionName "2.1" and
                // VersionCode 45, the line becomes the about_version text followed by "2.1 b45".
                version = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;
                versioncode = "b"+ Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionCode;
            }
            catch (System.Exception ignored)
            {
                
            }
            TextView versiontxt = FindViewById<TextView>(Resource.Id.versiontext);
            versiontxt.Text = GetString(Resource.String.about_version) + " " +version + " " +versioncode;

            // ShowProgress uses this field, and it is reached only from the OK button, so it is
            // set before any tap can happen.
            progressBar = FindViewById<AVLoadingIndicatorView>(Resource.Id.progressBar);
           
            Button ok = FindViewById<Button>(Resource.Id.okbutton);
            ok.Click += OkButton_Click;
            // Both calls look views up by id, so they have to run after SetContentView.
            SetEdition();
            SetTheme();
        }
        /// <summary>
        /// Sets the free-edition label first and overwrites it with the full-edition label plus the
        /// edition date when PreferenceUtils reports a paid version. OkButton_Click calls this
        /// again after re-checking purchases, so the label can change while the screen stays open.
        /// </summary>
        private void SetEdition()
        {
            TextView textView = FindViewById<TextView>(Resource.Id.edition);
            textView.Text = GetString(Resource.String.edition_free);
            if (PreferenceUtils.Instance.IsPayedVersion())
            {
                textView.Text = GetString(Resource.String.edition_full)+": "+PreferenceUtils.Instance.GetEditionDateStr(this);
            }
        }
        /// <summary>
        /// As an async event handler it returns void. Any exception from CheckPurchases lands in
        /// the outer catch, which only hides the indicator. The inner try swallows failures of the
        /// upload, so a network error still lets the edition label refresh. The server's response
        /// is not read.
        /// </summary>
        private async void OkButton_Click(object sender, EventArgs e)
        {
            try
            {
                ShowProgress(true);

                // The string returned by CheckPurchases(true) becomes the JSON body of the POST
                // below.
                String ret = await PreferenceUtils.Instance.CheckPurchases(true);
                try
                {
                    HttpClient client = new HttpClient();
                    // The Authorization header uses the Bearer scheme, with the token taken from
                    // ApiUtils.Instance.ServerApiKey().
                    AuthenticationHeaderValue authenticationHeaderValue = new AuthenticationHeaderValue("Bearer", ApiUtils.Instance.ServerApiKey());
                    client.DefaultRequestHeaders.Authorization = authenticationHeaderValue;
                    HttpResponseMessage responsex = await client.PostAsync("https://api.forecast-vendor.example/weather/apiv1/weather/error/", new StringContent(ret, Encoding.UTF8, "application/json"));
                }
                catch (Exception)
                { }
                
                
                // SetEdition changes a TextView, so it is posted to the UI thread.
                RunOnUiThread(() => { SetEdition(); });
                ShowProgress(false);
            }
            catch
            {
                ShowProgress(false);
            }
        }

        #region Progress

        /// <summary>
        /// Posts the change to the UI thread, so callers on any thread may use it. Showing sets the
        /// view to Visible and then calls Show; hiding calls only Hide. Exceptions are swallowed.
        /// </summary>
        public void ShowProgress(bool show)
        {
            try
            {
                this.RunOnUiThread(() =>
                 {
                 if (show)
                 {
                     progressBar.Visibility = ViewStates.Visible;
                     progressBar.Show();
                 }
                 else
                 {
                     progressBar.Hide();
                 }

             });
            }
            catch (Exception exc)
            {
            }
        }
        #endregion

        /// <summary>
        /// e is the adapter position, used as an index into contactitems. For the email entry its
        /// SubTitle is not used: a fixed address and the subject "Support " are passed to
        /// SendEmail.
        /// </summary>
        private void ContactsAdapter_ItemClick(object sender, int e)
        {
            BaseItem item = contactitems.ElementAt(e);
            if (item.SubTitle.StartsWith("http"))
            {
                Utils.Instance.OpenUrl(this, item.SubTitle);
            }
            else
            {
                Utils.Instance.SendEmail(this, "support@forecast-vendor.example", "Support ");
            }
        }
        private void CreditsAdapter_ItemClick(object sender, int e)
        {
            BaseItem item = credititems.ElementAt(e);

            Utils.Instance.OpenUrl(this, item.SubTitle);

        }

        /// <summary>
        /// The toolbar's up arrow arrives as Android.Resource.Id.Home and goes through
        /// OnBackPressed. Every item, including Home, is then passed on to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }
            return base.OnOptionsItemSelected(item);

        }

        /// <summary>
        /// Only the app bar is tinted, with the theme's startColor. A null theme leaves the
        /// layout's own colors.
        /// </summary>
        void SetTheme()
        {
            ThemeItem currenttheme=PreferenceUtils.Instance.CurrentTheme();
            if (currenttheme!=null)
            {
                AppBarLayout appBarLayout = FindViewById<AppBarLayout>(Resource.Id.appbar);

                appBarLayout.SetBackgroundColor(new Color(currenttheme.startColor));
            }
        }

        /// <summary>
        /// Finish runs after the base handling, so the activity is also closed explicitly.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            this.Finish();
        }
    }
}
