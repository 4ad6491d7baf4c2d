/*
 * Lists the open-source libraries the app uses and opens the matching license text when one is
 * tapped. OnCreate fills a list of name and license-file pairs in a fixed order, hands it to the
 * adapter and subscribes to the adapter's click event. The click handler reads the pair at the
 * clicked index from that same list, so the list and the adapter's rows must stay in the same
 * order. The app bar colour is then taken from the saved theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Weather.Adapter;

namespace Weather
{
    [Activity(Label = "@string/license", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]

    public class OpenSourceActivity : AppCompatActivity
    {
        /// <summary>
        /// Each pair holds the display name in Item1 and the license file name in Item2. It is
        /// built in OnCreate and read again by Adapter_ItemClick.
        /// </summary>
        List<Tuple<string, string>> opensourcelist;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_license);
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(layoutManager);

            // The order of these entries is the order of the rows, and a clicked row's position
            // indexes straight back into this list. Several libraries may share one license file.
            opensourcelist = new List<Tuple<string, string>>();
            opensourcelist.Add(Tuple.Create("Countryflags.io", "countryflags_license.txt"));
            opensourcelist.Add(Tuple.Create("Glide.Xamarin", "Glide_License.txt"));
            opensourcelist.Add(Tuple.Create("MPAndroidChart", "mpandroidchart_license.txt"));
            opensourcelist.Add(Tuple.Create("Naxam.Mapbox.Droid", "mapboxxamarin_license.txt"));
            opensourcelist.Add(Tuple.Create("Timber", "timber_license.txt"));
            opensourcelist.Add(Tuple.Create("ViewPagerIndicator", "viewpagerindicator_license.txt"));
            opensourcelist.Add(Tuple.Create("Newtonsoft", "newtonsoft.json_license.txt"));
            opensourcelist.Add(Tuple.Create("Plugin.CurrentActivity", "plugincurrentactivity_license.txt"));
            opensourcelist.Add(Tuple.Create("Plugin.InAppBilling", "plugininappbilling_license.txt"));
            opensourcelist.Add(Tuple.Create("Plugin.Permissions", "plugininappbilling_license.txt"));
            opensourcelist.Add(Tuple.Create("OkHttp3", "square_license.txt"));
            opensourcelist.Add(Tuple.Create("Retrofit2", "square_license.txt"));
            opensourcelist.Add(Tuple.Create("BoomMenu", "boommenu_license.txt"));
            opensourcelist.Add(Tuple.Create("AwesomeDialog", "awesomedialog_license.txt"));

            var adapter = new OpenlicenseAdapter(this, opensourcelist);
            adapter.ItemClick += Adapter_ItemClick;
            recyclerView.SetAdapter(adapter);

            var dividerItemDecoration = new DividerItemDecoration(this, LinearLayoutManager.Vertical);
            dividerItemDecoration.SetDrawable(GetDrawable(Resource.Drawable.line_divider));
            recyclerView.AddItemDecoration(dividerItemDecoration);

            // This runs after SetContentView, because it looks up the app bar in the inflated
            // layout.
            SetTheme();
        }

        void SetTheme()
        {
            var settings = Weather.General.SingletonBase<Weather.General.PreferenceUtils>.Instance;
            var theme = settings.CurrentTheme();
            // With no saved theme, the app bar keeps the colour from the layout; otherwise its
            // background takes the theme's start colour.
            if (theme != null)
            {
                var appbar = FindViewById<Android.Support.Design.Widget.AppBarLayout>(Resource.Id.appBarLayout);
                appbar.SetBackgroundColor(new Android.Graphics.Color(theme.startColor));
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow is handled like the back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return base.OnOptionsItemSelected(item);
        }


        /// <summary>
        /// e is the clicked row's position in opensourcelist. The name and file of that entry go to
        /// LicenseActivity as the "licensename" and "licensepath" extras. An index outside the list
        /// is caught and ignored, so nothing opens.
        /// </summary>
        void Adapter_ItemClick(object sender, int e)
        {
            try
            {
                var item = opensourcelist.ElementAt(e);
                Android.Content.Intent activity_detail = new Android.Content.Intent(this, typeof(LicenseActivity));
                activity_detail.PutExtra("licensepath", item.Item2);
                activity_detail.PutExtra("licensename", item.Item1);
                StartActivity(activity_detail);
            }
            catch (Exception)
            {

            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Finish is called after the base back handling so the activity is closed either way.
            Finish();
        }

    }
}
