/*
 * UI tests for sharing, feedback, the rate dialog and the spotlight tour. DaysPass fakes the
 * passing of time by moving the app's stored dates into the past, and this decides when the rate
 * dialog is offered again. Intents that leave the app are recorded in Host.External, and the tests
 * check their action, text or data.
 */
using System;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Spotlight.Utils;
using Xamarin.Essentials;
using Xunit;

namespace Weather.Tests
{
    public class ShareRateTourTests : AppTest
    {
        /// <summary>
        /// Moves the app's stored dates back, as if the days had passed.
        /// </summary>
        internal static void DaysPass(int days)
        {
            foreach (var key in new[] { "FIRST_USED", "LAST_RATE_APP_MESSAGE_DATE", "LASTTIMESHOWBUYAPP" })
            {
                Preferences.Set(key, Preferences.Get(key, DateTime.Now).AddDays(-days));
            }
            Preferences.Set("EXPIREMESSAGE", DateTime.Now.AddDays(-days).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// True only when a dialog is showing whose content holds a starLayout view. Other dialogs,
        /// and dialogs already closed, don't count.
        /// </summary>
        static bool RateDialogShowing => Host.Shown.OfType<Android.App.AlertDialog>().Any(d => d.IsShowing && Host.Find(d.ContentView, "starLayout") != null);

        [Fact]
        public void MenuSharesTheStoreLinkAndAsksForFeedbackAndFourStarsOpenTheStore()
        {
            FirstRun("Berlin");
            SettingsTests.Choose("image_settings", "Share app", "image_settings", "Send feedback");
            // One intent is recorded for Share and one for feedback, so the test waits until both
            // are there before taking them apart.
            Assert.True(WaitFor(() => Host.External.Count == 2));
            var share = Host.External.Single(i => i.Action == Intent.ActionSend);
            Assert.StartsWith("https://play.google.com/store/apps/details?id=nl.norrenex.Weather", share.GetStringExtra(Intent.ExtraText));
            Assert.Contains(Host.External, i => i.Data?.ToString() == "mailto:feedback@appsupport.example");

            // Before the days are moved back, the forecast tab shows no dialog. After 8 days the
            // tap on imageView4 offers the store button.
            DaysPass(8);
            SettingsTests.Choose("navigation_forecast", "imageView4");
            Assert.Contains("<Rate on Google Play> [rate_ok]", Host.Shown.Last().ScreenText);
            SettingsTests.Choose("rate_ok");
            Assert.Equal("market://details?id=nl.norrenex.Weather", Host.External.Last().Data.ToString());
        }

        [Fact]
        public void FewerStarsAskForFeedbackAndClosingPostponesTheRateDialogThreeDays()
        {
            FirstRun("Berlin");
            SettingsTests.Choose("navigation_forecast");
            // On the first day no rate dialog appears.
            Assert.False(RateDialogShowing);
            DaysPass(8);
            // Three stars followed by rate_ok lead to a feedback mail intent instead of the store.
            SettingsTests.Choose("navigation_map", "imageView3", "rate_ok");
            Assert.True(WaitFor(() => Host.External.Any(i => i.Data?.ToString() == "mailto:feedback@appsupport.example")));

            DaysPass(7);
            // image_cancel closes the dialog offered after 7 more days, and the next checks time
            // the delay: 2 days later there is still no dialog, and at 3 days in all it shows
            // again.
            SettingsTests.Choose("navigation_home", "image_cancel");
            Assert.False(RateDialogShowing);
            DaysPass(2);
            SettingsTests.Choose("navigation_forecast");
            Assert.False(RateDialogShowing);
            DaysPass(1);
            SettingsTests.Choose("navigation_map");
            Assert.True(RateDialogShowing);
        }

        [Fact]
        public void TheFirstCityAndTheInfoIconRunTheTourOverToolbarAndNavigation()
        {
            FirstRun("Berlin");
            var tours = Host.Shown.OfType<SpotlightSequence>().ToList();
            // The first tour covers only the sv and gps views. The last tour walks six targets,
            // matched by their resource id names.
            Assert.Equal(new[] { "sv", "gps" }, tours[0].Items.Select(i => Host.ResourceName("id", i.Target.Id)));
            var tour = tours.Last();
            Assert.Equal(new[] { "image_favoclick", "image_search", "image_settings", "share24s", "infoImage", "navigation" }, tour.Items.Select(i => Host.ResourceName("id", i.Target.Id)));
            // Tapping each step's title moves the tour on, and after the sixth step it is no
            // longer showing.
            SettingsTests.Choose("Favourites", "Search", "Settings", "Share", "Info", "Navigation");
            Assert.False(tour.Showing);

            SettingsTests.Choose("infoImage");
            // The info icon starts a new sequence object that begins at the Favourites step.
            var replay = Host.Shown.OfType<SpotlightSequence>().Last();
            Assert.NotSame(tour, replay);
            Assert.Equal("Favourites", replay.Current.Title);
        }
    }
}
