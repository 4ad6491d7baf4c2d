/*
 * Fragment that shows a city list for choosing a location and reports choices to the
 * CitySearchListener given to its constructor. When the view is created it builds the list: cities
 * used before come first, then the bundled defaults from the cities.json asset minus any city
 * already in the used list, all behind a "random city" entry with Id "-1". If the fragment was
 * created with needcity and fine location permission is granted, the list is emptied right away
 * and the listener is asked to search by GPS instead. GetDefaultCity returns the first listed
 * city, or a random bundled default when that first entry is the random one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Preferences;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Com.Wang.Avi;
using Newtonsoft.Json;
using Weather.General;
using WeatherPortableLibrary.Data;
using static Android.Support.V7.Widget.RecyclerView;

namespace Weather
{
    class SearchFragment : Android.Support.V4.App.Fragment
    {

        private RecyclerView.LayoutManager layoutManager;
        Weather.Adapter.CityAdapter adapter;

        AVLoadingIndicatorView progressBar;
        List<City> defaultcities;
        List<City> cityList = new List<City>();
        View theView;
        bool needcity;
        LinearLayout root;
        Weather.Interfaces.CitySearchListener callback;
        Android.Gms.Ads.AdView adview;

        /// <summary>
        /// Leaves callback unset and needcity false, so OnCreateView takes the plain default-list
        /// path.
        /// </summary>
        public SearchFragment()
        {

        }
        public SearchFragment(bool needcity,Weather.Interfaces.CitySearchListener callb)
        {
            this.callback = callb;
            this.needcity = needcity;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }
        /// <summary>
        /// Example: used cities [A, B] and bundled defaults [B, C, D] produce [random, A, B, C, D].
        /// A failure to read or parse the asset is swallowed, and defaultcities then keeps the
        /// empty list set in OnCreateView.
        /// </summary>
        public void SetDefaultCities()
        {

            try
            {
                string defcities = "";
                
                using (StreamReader sr = new StreamReader(this.Activity.Assets.Open("cities.json")))
                {
                    defcities = sr.ReadToEnd();
                }
                // An empty asset skips parsing, which leaves the defaults empty.
                if (defcities.Length > 0)
                {
                    CityResponse responsePojo = JsonConvert.DeserializeObject<CityResponse>(defcities);
                    defaultcities = responsePojo.cities;
                }
            }
            catch (System.Exception)
            {
            }

            List<City> lastusedcities = PreferenceUtils.Instance.GetLastUsedCities();
            // Drops every default whose Id matches a used city, so no city appears twice in the
            // combined list.
            for (int i = 0; i < lastusedcities.Count; i++)
            {
                defaultcities.RemoveAll(obj => obj.Id == lastusedcities.ElementAt(i).Id);
            }

            List<City> cities = new List<City>(lastusedcities);
            cities.AddRange(defaultcities);

            City randomCity = new City();
            randomCity.name = Context.GetString(Resource.String.random_city);
            randomCity.flagUrl = "";
            randomCity.tracklocation = true;
            randomCity.Id = "-1";

            // The random entry always goes first, and its Id "-1" is the value GetDefaultCity
            // checks for.
            cities.Insert(0, randomCity);

            updateData(cities);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            theView = inflater.Inflate(Resource.Layout.CitySearchList, container, false);
            // Reset before SetDefaultCities runs, so a new view starts from empty defaults rather
            // than an earlier list.
            defaultcities = new List<City>();
            root = theView.FindViewById<LinearLayout>(Resource.Id.root);
     
            RecyclerView recyclerView = theView.FindViewById<RecyclerView>(Resource.Id.cityrecycilerview);
            layoutManager = new LinearLayoutManager(Activity, (int)Orientation.Vertical, false);
            recyclerView.SetLayoutManager(layoutManager);
            // The adapter starts on the empty cityList, and updateData fills it.
            adapter = new Weather.Adapter.CityAdapter(Glide.With(Activity.ApplicationContext), cityList);
            adapter.ItemClick += Adapter_ItemClick;
            recyclerView.SetAdapter(adapter);
            progressBar = theView.FindViewById<AVLoadingIndicatorView>(Resource.Id.progressBar);
            progressBar.Hide();
            adview = theView.FindViewById<Android.Gms.Ads.AdView>(Resource.Id.adView);
            if (!PreferenceUtils.Instance.IsPayedVersion())
            {
                Android.Gms.Ads.AdRequest.Builder builder = new Android.Gms.Ads.AdRequest.Builder();
                adview.LoadAd(builder.Build());
            }
            else
            {
                adview.Visibility = ViewStates.Gone;
            }

            // With needcity and permission granted, the defaults are still loaded so
            // GetDefaultCity has cities to pick from, but the shown list is cleared before the GPS
            // search starts. Without permission, or without needcity, the full list stays.
            if (needcity)
            {
                if (ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted)
                {
                    SetDefaultCities();
                    updateData(new List<City>());
                    callback.OnSearchByGPS();
                }
                else
                {
                    SetDefaultCities();
                }
            }
            else
            {
                SetDefaultCities();
            }
            
            return theView;
        }
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (adview != null)
            {
                adview.Destroy();
            }
        }
        /// <summary>
        /// e is the adapter position. Any exception from the lookup or from the callback is
        /// swallowed.
        /// </summary>
        private void Adapter_ItemClick(object sender, int e)
        {
            try
            {
                City city = adapter.GetItem(e);
                callback.OnCityTouched(city);
            }
            catch
            {
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void updateData(List<City> cities)
        {
            try
            {
                adapter.updateData(cities);
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// With a list built by SetDefaultCities the first entry is the random one, so a random
        /// bundled default is returned. The same happens after the GPS path has emptied the list.
        /// </summary>
        public City GetDefaultCity()
        {
            List<City> cities=adapter.GetCities();

            // True only when updateData was last given a non-empty list that does not start with
            // the random entry.
            if (cities != null &&cities.Count>0 && cities[0].Id!="-1")
            {
                return cities[0];
                
            }
            // Next(n) returns an index from 0 to n - 1; with 10 defaults that is one of indexes 0
            // to 9.
            var random = new Random();
            return defaultcities[random.Next(defaultcities.Count)];
        }
    }
}
