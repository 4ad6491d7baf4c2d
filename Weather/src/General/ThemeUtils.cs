using System.Collections.Generic;
using Android.Content;
using Android.Preferences;
using Android.Support.V4.Content;
using WeatherPortableLibrary.Data;

namespace Weather.General
{
    /// <summary>
    /// Supplies the gradient colour themes; the extra themes are listed for everyone but only
    /// flagged usable for the paid version.
    /// </summary>
    class ThemeUtils : SingletonBase<ThemeUtils>
    {
        private ThemeUtils()
        {
        }

        /// <summary>
        /// Builds a new list on every call, reading colours from resources through the application
        /// context, so the result reflects the current paid state and is never cached.
        /// </summary>
        public List<ThemeItem> GetAvailableThemes()
        {
            List<ThemeItem> rlist = new List<ThemeItem>();

            // The first five themes are always usable regardless of licence.
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_sea_blue_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_sea_blue_end), "Sea Blue", true));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_new_leaf_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_new_leaf_end), "New Leaf", true));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_purple_love_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_purple_love_end), "Purple love", true));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_royal_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_royal_end), "Royal", true));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_scooter_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_scooter_end), "Scooter", true));

            // Read once here, so every theme from this point on shares the same paid flag for this
            // call.
            bool isPayed = SingletonBase<PreferenceUtils>.Instance.IsPayedVersion();

            // Themes from here on are usable only when the paid flag is true; adding one below
            // this line ties it to the licence.
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_black_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_black_end), "Black", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_tranquil_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_tranquil_end), "Tranquil", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_mauve_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_mauve_end), "Mauve", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_victoria_purple_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_victoria_purple_end), "Victoria Purple", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_frost_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_frost_end), "Frost", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_ocean_blue_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_ocean_blue_end), "Ocean Blue", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_wrought_iron_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_wrought_iron_end), "Wrought Iron", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_endless_river_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_endless_river_end), "Endless River", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_feel_love_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_feel_love_end), "Feel love", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_celestial_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_celestial_end), "Celestial", isPayed));
            rlist.Add(new ThemeItem(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_firebrick_start), ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.color_theme_firebrick_end), "Firebrick", isPayed));

            return rlist;
        }

        /// <summary>
        /// Returns the start colour of the theme stored in preferences, not a resource id.
        /// </summary>
        public int GetTitleColor()
        {
            return SingletonBase<PreferenceUtils>.Instance.CurrentTheme().startColor;
        }
    }
}
