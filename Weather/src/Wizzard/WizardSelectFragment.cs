/*
 * Wizard page that lets the user pick either a color theme or an icon set from a vertical
 * RecyclerView, depending on the select type stored in its arguments. The constructor puts the
 * type into the argument bundle and OnCreate reads it back, so a page the system re-creates
 * through the parameterless constructor keeps its type. OnCreateView builds the matching adapter.
 * SaveSelection, which needs OnCreateView to have run first, writes the adapter's current choice
 * to Xamarin.Essentials preferences.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Weather.Adapter;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather.Wizzard
{
    public class WizardSelectFragment : Android.Support.V4.App.Fragment
    {
        private View view;
        WizardSelectType wizardselectype;
        ThemePrefAdapter themeadapter;
        IconStyleThemePrefAdapter iconadapter;

        /// <summary>
        /// The system re-creates the page with this constructor; the select type comes back from
        /// the arguments in OnCreate.
        /// </summary>
        public WizardSelectFragment() : base()
        {
        }

        public WizardSelectFragment(WizardSelectType selecttype) : base()
        {
            wizardselectype = selecttype;
            Bundle bundle = new Bundle(1);
            // The type is stored as the enum's int, so COLOR_SELECT is 0 and ICON_SELECT is 1.
            // Reordering the enum would change what a restored page shows.
            bundle.PutInt("selecttype", (int)selecttype);
            Arguments = bundle;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Arguments must already be set, which the one-argument constructor guarantees. A page
            // built with the empty constructor and given no arguments would throw here.
            wizardselectype = (WizardSelectType)Arguments.GetInt("selecttype");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.WizardPage, container, false);

            view.FindViewById<ImageView>(Resource.Id.app_icon).Visibility = ViewStates.Gone;
            RecyclerView themesview = view.FindViewById<RecyclerView>(Resource.Id.color_recycler);
            themesview.Visibility = ViewStates.Visible;
            LinearLayoutManager layoutmanager = new LinearLayoutManager(base.Context, LinearLayoutManager.Vertical, false);
            themesview.SetLayoutManager(layoutmanager);

            view.FindViewById<TextView>(Resource.Id.welcome_text).Text = "";
            TextView titleview = view.FindViewById<TextView>(Resource.Id.next_dialog_title);

            if(wizardselectype == WizardSelectType.COLOR_SELECT)
            {
                List<ThemeItem> themes = ThemeUtils.Instance.GetAvailableThemes();
                // Only the first five themes are offered, and GetRange throws if fewer than five
                // are available.
                themes = themes.GetRange(0, 5);
                themeadapter = new ThemePrefAdapter(Activity, themes, true, false);
                themesview.SetAdapter(themeadapter);
                titleview.Text = GetString(Resource.String.color_theme);
            }
            else
            {
                // The four icon styles are listed in this fixed order, and that order is the order
                // the adapter receives them in.
                List<PreferenceUtils.IconStyle> icons = new List<PreferenceUtils.IconStyle>();
                icons.Add(PreferenceUtils.IconStyle.DEFAULT);
                icons.Add(PreferenceUtils.IconStyle.FLATICON);
                icons.Add(PreferenceUtils.IconStyle.ICON3D);
                icons.Add(PreferenceUtils.IconStyle.ICONSTYLE4);

                iconadapter = new IconStyleThemePrefAdapter(Glide.With(Activity.ApplicationContext), icons, false);
                themesview.SetAdapter(iconadapter);
                titleview.Text = GetString(Resource.String.icon_set);
            }

            return view;
        }


        public WizardSelectType SelectType => wizardselectype;

        /// <summary>
        /// Keeps the selected theme or icon set the way the settings dialogs keep them.
        /// </summary>
        public void SaveSelection()
        {
            if (wizardselectype == WizardSelectType.COLOR_SELECT)
            {
                // Stores the adapter position. Because the range starts at 0, it equals the index
                // in GetAvailableThemes, so position 2 is the third available theme.
                Xamarin.Essentials.Preferences.Set("theme_key", themeadapter.GetSelectedPosition());
            }
            else
            {
                // Stores the chosen IconStyle as its int value.
                Xamarin.Essentials.Preferences.Set("iconstyle_key", (int)iconadapter.GetSelectedIconStyle());
            }
        }

        public enum WizardSelectType
        {
            COLOR_SELECT,
            ICON_SELECT
        }


    }
}
