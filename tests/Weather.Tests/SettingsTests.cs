/*
 * UI tests that change settings through the Settings screen and check where each choice shows up.
 * OpenSettings and Choose are the shared tap helpers, and the other test classes call Choose as
 * well. Each test starts with FirstRun, changes one or more settings, then returns with Up or
 * Restart before checking the home screen, the notification, the widget or the tab that opens.
 */
using System.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Xunit;

namespace Weather.Tests
{
    public class SettingsTests : AppTest
    {
        /// <summary>
        /// Reaches the Settings screen through the menu behind image_settings, and fails the test
        /// if either tap misses or another activity ends up on top.
        /// </summary>
        internal static void OpenSettings()
        {
            Assert.True(Host.Tap("image_settings"));
            Assert.True(Host.Tap("Settings"));
            Assert.IsType<SettingsActivity>(Host.CurrentActivity);
        }

        /// <summary>
        /// Taps each label in order and stops at the first tap that fails. The failure message
        /// holds the missing label and a dump of the current screen, so a test that broke can be
        /// read from its output alone.
        /// </summary>
        internal static void Choose(params string[] taps)
        {
            foreach (var label in taps)
            {
                Assert.True(Host.Tap(label), label + "\n" + Host.Screen());
            }
        }

        /// <summary>
        /// Returns an empty string while no notification is posted under id 11123, so a WaitFor on
        /// Contains keeps polling instead of throwing.
        /// </summary>
        static string WeatherNotification() => Host.Notifications.TryGetValue(11123, out var n) ? Host.Dump(n.ContentView.Apply(Host.App)) : "";

        [Fact]
        public void ChosenUnitsThemeAndIconsShowOnHomeNotificationAndWidgetAfterReturning()
        {
            FirstRun("Berlin");
            // The widget is placed before the units change, and okbutton confirms its
            // configuration screen, so the test shows that an existing widget picks up the new
            // units.
            int widget = Host.PlaceWidget(typeof(Widgets.AppWidget4x1));
            Choose("okbutton");
            OpenSettings();
            Choose("temperature_key", "Fahrenheit (°F)", "wind_key", "mph", "rain_key", "Inches (in)", "pressure_key", "inHg", "time_key", "12-hour");
            Choose("theme_key", "Scooter", "OK", "iconstyle_key", "Style 1", "OK");
            Assert.Contains("Scooter", Host.Screen());
            Host.Up();

            string home = Host.Screen();
            Assert.Contains("°F [tempunit]", home);
            Assert.Contains(" mph [windV]", home);
            Assert.Contains(" in [rain]", home);
            Assert.Contains(" inHg [pressureV]", home);
            Assert.Matches(@"\d:\d\d [AP]M \[hourV\]", home);
            Assert.Matches(@"drawable/MM_\d+ \[weather\]", home);
            var background = (GradientDrawable)Host.Find("mainLayout").Background;
            // The home background is a gradient whose first colour must be the start colour of the
            // chosen theme.
            Assert.Equal(ContextCompat.GetColor(Host.App, Resource.Color.color_theme_scooter_start), background.Colors[0]);
            Assert.True(WaitFor(() => WeatherNotification().Contains("°F")));
            // The notification changes without help, but the widget is checked only after the
            // alarms fire.
            Host.FireAlarms(true);
            Assert.True(WaitFor(() => Host.Dump(Host.Widgets[widget].Views.Apply(Host.App)).Contains("°F")));
        }

        [Fact]
        public void LockedThemeAndSatelliteMapOfferTheBuyScreenAndStayUnchosen()
        {
            FirstRun("Berlin");
            OpenSettings();
            Choose("theme_key", "Black");
            // A paid-only theme opens a dialog instead of being selected, and the last shown
            // dialog carries the message.
            Assert.Contains("only available in the paid version", Host.Shown.Last().ScreenText);
            Choose("Not now", "OK");
            Choose("mapstyle_key", "Satellite");
            Assert.Contains("only in the paid version", Host.Shown.Last().ScreenText);
            Choose("Close", "OK");
            // After both dialogs close, the screen still shows the previous theme and map style,
            // which proves that neither locked choice was stored.
            Assert.Contains("Royal", Host.Screen());
            Assert.Contains("Default map", Host.Screen());

            Choose("theme_key", "Firebrick", "Buy");
            Assert.IsType<BuyActivity>(Host.CurrentActivity);
        }

        [Fact]
        public void TurningTheWeatherNotificationOffCancelsIt()
        {
            FirstRun("Berlin");
            Assert.True(WaitFor(() => WeatherNotification().Contains("Berlin")));
            OpenSettings();
            Choose("defaultweather_notification");
            Host.Up();
            // The check runs right after Up, with no waiting, so the notification must already be
            // cancelled when the Settings screen is left.
            Assert.False(Host.Notifications.ContainsKey(11123));
        }

        [Fact]
        public void StartScreenSettingOpensThatTabAtTheNextStart()
        {
            FirstRun("Berlin");
            OpenSettings();
            Choose("hometab", "Favourites");
            Host.Up();
            Restart();
            Assert.Contains("* Favourites [navigation_favorites]", Host.Screen());
        }
    }
}
