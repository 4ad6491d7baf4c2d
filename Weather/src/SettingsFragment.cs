/*
 * Runs the app's settings screen. It inflates the preference hierarchy from an XML resource and
 * wires click handlers that open the legal, about, open-source and purchase screens or start a
 * support email. It also fills the notification-location list from the device option, the current
 * city and saved favourites. While resumed, it listens to the default shared preferences and
 * rewrites the changed preference's summary from PreferenceUtils, so summaries follow stored
 * values. The three custom dialog preference types get their own dialog fragments, targeted back
 * at this fragment; every other dialog preference falls through to the base class.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.V7.Preferences;
using Weather.General;
using WeatherPortableLibrary.Services;

namespace Weather
{
    [Android.App.Activity(Label = "SettingsFragment")]
    public class SettingsFragment : PreferenceFragmentCompat,ISharedPreferencesOnSharedPreferenceChangeListener
    {
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // Must run before the FindPreference calls below, because they look up keys in the
            // hierarchy it inflates. Each of these keys has to exist there, since the result is
            // dereferenced without a null check.
            SetPreferencesFromResource(Resource.Xml.preferences, rootKey);
            FindPreference("terms").PreferenceClick += Terms_PreferenceClick;
            FindPreference("privacy").PreferenceClick += Privacy_PreferenceClick;
            FindPreference("suggestions").PreferenceClick += Suggestions_PreferenceClick;
            FindPreference("about").PreferenceClick += About_PreferenceClick;
            FindPreference("opensource").PreferenceClick += Opensource_PreferenceClick;
            FindPreference("buyapp").PreferenceClick += Buyapp_PreferenceClick;

            // The notification follows the device ("-1"), the current city or a favourite.
            var names = new List<string> { GetString(Resource.String.Trackbyuser) };
            var ids = new List<string> { "-1" };
            // Only the city of each favourite is kept. The current city is then put first, so it
            // wins over a favourite that has the same Id.
            var cities = FavoUtils.Instance.GetFavoCityIDList().ConvertAll(favorite => favorite.city);
            cities.Insert(0, PreferenceUtils.Instance.GetCurrentCity());
            foreach (var city in cities)
            {
                // Skips a missing current city and any repeated Id. This keeps names and ids the
                // same length, so entry i pairs with value i. Example: a current city with Id "5"
                // and favourites "5" and "7" give ids "-1", "5", "7".
                if (city != null && !ids.Contains(city.Id))
                {
                    names.Add(city.name);
                    ids.Add(city.Id);
                }
            }
            // Entries are the display labels and entry values are the stored strings. Both are
            // replaced each time the screen is created, so the list reflects the favourites at
            // that moment.
            var locations = (ListPreference)FindPreference("locations_key");
            locations.SetEntries(names.ToArray());
            locations.SetEntryValues(ids.ToArray());
        }

        private void Terms_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            Intent intent = new Intent(Activity, typeof(LicenseActivity));
            // The same LicenseActivity shows the terms. The extra named for a license carries the
            // terms document's address, and the localized title is passed as its name.
            intent.PutExtra("licensepath", "https://www.termsfeed.com/terms-service/f19b17e9ea272c6069ffc0698628eeeb");
            intent.PutExtra("licensename", GetString(Resource.String.terms));
            StartActivity(intent);
        }

        private void Privacy_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            Intent intent = new Intent(Activity, typeof(LicenseActivity));
            // Same pattern as the terms handler, only with the privacy document's address and
            // title.
            intent.PutExtra("licensepath", "https://www.iubenda.com/privacy-policy/36610512");
            intent.PutExtra("licensename", GetString(Resource.String.privacy));
            StartActivity(intent);
        }

        private void Suggestions_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            // Composing the message is left to Utils, which receives the host Activity, the
            // support recipient and a text prefix.
            Utils.Instance.SendEmail(Activity, "support@mailhost.example", "Support: ");
        }



        private void About_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            // The about, open-source and purchase screens are started with no extras, so they need
            // nothing from this screen.
            Intent intent = new Intent(Context, typeof(AboutActivity));
            StartActivity(intent);
        }

        private void Opensource_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            Intent intent = new Intent(Context, typeof(OpenSourceActivity));
            StartActivity(intent);
        }

        private void Buyapp_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            Intent intent = new Intent(Context, typeof(BuyActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// FindPreference returns null for a key that is not on this screen. All the is tests then
        /// fail and the change is ignored. A ListPreference whose key matches none of the five unit
        /// keys, such as locations_key, keeps its current summary.
        /// </summary>
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            // Custom dialog preferences are tested before ListPreference, so each keeps its own
            // summary text.
            if (FindPreference(key) is ThemePrefDialog)
            {
                ((ThemePrefDialog)FindPreference(key)).Summary = PreferenceUtils.Instance.CurrentThemePrefString();
            }
            else if(FindPreference(key) is IconStylePrefDialog)
            {
                ((IconStylePrefDialog)FindPreference(key)).Summary = PreferenceUtils.Instance.CurrentIconStylePrefString();

            }
            else if(FindPreference(key) is MapBackgroundStylePrefDialog)
            {
                ((MapBackgroundStylePrefDialog)FindPreference(key)).Summary = GetString(PreferenceUtils.Instance.CurrentMapBackgroundStylePrefResource());

            }
            else if (FindPreference(key) is ListPreference)
            {
                var pref=(ListPreference)FindPreference(key);
                // Summaries are refreshed from stored values, so each new unit key needs its own
                // branch or its summary stays stale.
                if (key == "rain_key")
                {
                    pref.SetSummary(PreferenceUtils.Instance.CurrentRainUnitResource());
                }
                else if (key == "temperature_key")
                {
                    pref.SetSummary(PreferenceUtils.Instance.CurrentTempUnitResource());
                }
                else if (key == "wind_key")
                {
                    pref.SetSummary(PreferenceUtils.Instance.CurrentWindUnitResource());
                }
                else if (key == "pressure_key")
                {
                    pref.SetSummary(PreferenceUtils.Instance.CurrentPressureUnitResource());
                }
                else if (key == "time_key")
                {
                    pref.SetSummary(PreferenceUtils.Instance.CurrentTimeUnitResource());
                }
            }
        }

        public override void OnResume()
        {
            // Listener is on only while the fragment is visible, paired with the unregister in
            // OnPause, so no callbacks reach a paused fragment.
            Android.Support.V7.Preferences.PreferenceManager.GetDefaultSharedPreferences(this.Context).RegisterOnSharedPreferenceChangeListener(this);
            base.OnResume();
        }

        public override void OnPause()
        {
            base.OnPause();
            // Must use the same default preferences and the same listener object as OnResume, or
            // the registration made there would stay active.
            Android.Support.V7.Preferences.PreferenceManager.GetDefaultSharedPreferences(this.Context).UnregisterOnSharedPreferenceChangeListener(this);
        }

        public override void OnDisplayPreferenceDialog(Preference preference)
        {
            // Custom preference types open their own dialog fragments; the base class only knows
            // the standard dialogs and fails on unknown types.
            if (preference is ThemePrefDialog)
            {
                // The dialog is built from the preference's key, which ties it to the preference
                // being edited.
                var dialogFragment = ThemePrefCompat.newInstance(preference.Key);
                // The target fragment lets the dialog hand the chosen value back to this
                // fragment's preference.
                dialogFragment.SetTargetFragment(this, 0);
                dialogFragment.Show(FragmentManager, null);
            }
            else if(preference is IconStylePrefDialog)
            {
                var dialogFragment = IconStylePrefCompat.newInstance(preference.Key);
                // Same target-fragment pattern as the theme dialog, using request code 0, so the
                // icon style dialog can report its value back here.
                dialogFragment.SetTargetFragment(this, 0);
                dialogFragment.Show(FragmentManager, null);
            }
            else if (preference is MapBackgroundStylePrefDialog)
            {
                // Map background style follows the same pattern with its own dialog fragment type.
                var dialogFragment = MapbackgroundStylePrefCompat.newInstance(preference.Key);
                dialogFragment.SetTargetFragment(this, 0);
                dialogFragment.Show(FragmentManager, null);
            }
            else
                base.OnDisplayPreferenceDialog(preference);
        }
    }
}
