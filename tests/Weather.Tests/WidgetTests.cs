/*
 * UI tests for home-screen widgets. Place puts a widget of the named provider on the host and
 * confirms its configuration with okbutton. PlaceOffline does the same while weather/current
 * requests fail, so the widget starts with no weather. Shows renders the widget's current views to
 * text, and the tests check that text for units, city names and layout ids. Service.Requests
 * records every request sent, and the tests count those carrying widget=1 to tell a widget's own
 * fetch from the app's.
 */
using System;
using System.Linq;
using Android.App;
using Weather.Widgets;
using Xamarin.Essentials;
using Xunit;

namespace Weather.Tests
{
    public class WidgetTests : AppTest
    {
        /// <summary>
        /// A provider name not found in the app's widget assembly falls back to AppWidget.
        /// </summary>
        static Type Provider(string name) => typeof(AppWidget).Assembly.GetType("Weather.Widgets." + name) ?? typeof(AppWidget);

        /// <summary>
        /// Returns an empty string when the widget is gone or has no views yet, so the checks can
        /// poll it without a null check.
        /// </summary>
        static string Shows(int id) => Host.Widgets.TryGetValue(id, out var w) && w.Views != null ? Host.Dump(w.Views.Apply(Host.App)) : "";

        static int Place(string provider)
        {
            int id = Host.PlaceWidget(Provider(provider));
            Assert.True(Host.Tap("okbutton"));
            return id;
        }

        // Placed while the weather service fails: the widget has no weather yet.
        static int PlaceOffline(string provider)
        {
            // The failure is set only around the placement, and the finally block makes the second
            // FailWith call run even when Place fails an assertion.
            Service.FailWith("weather/current", 500);
            try
            {
                return Place(provider);
            }
            finally
            {
                Service.FailWith("weather/current", 0);
            }
        }

        [Theory]
        [InlineData("AppWidget", "topLayout")]
        [InlineData("AppWidget4x1", "topLayout")]
        [InlineData("AppWidget4x1Forecast24", "topLayout")]
        [InlineData("AppWidget4x1ForecastDays", "topLayout")]
        [InlineData("AppWidget4x1ForecastHours", "topLayout")]
        [InlineData("AppWidget2x2Rain", "rainlayout")]
        [InlineData("AppWidget4x3Clock", "refreshlayout")]
        public void WidgetPlacedOfflineGetsItsWeatherAtItsAlarmAndOpensItsCity(string provider, string openArea)
        {
            FirstRun("Berlin");
            int id = PlaceOffline(provider);
            // Placed offline, the widget shows no temperature until its alarm fires.
            Assert.DoesNotContain("°C", Shows(id));

            Host.FireAlarms(true);
            Assert.True(WaitFor(() => Shows(id).Contains("°C")), Shows(id));
            Assert.Contains(Service.Requests, r => r.Contains("?id=2950159&widget=1"));

            // The app's own city is switched to Tokyo first. Tapping the widget must then still
            // open Berlin, which proves the widget keeps its own city.
            NotificationTests.Search("Tokyo");
            Assert.True(Host.Tap(Host.Widgets[id].Views.Apply(Host.App), openArea));
            Assert.True(WaitFor(() => NotificationTests.City() == "Berlin"));
        }

        [Fact]
        public void WidgetTakesTheWeatherTheAppLoadsForItsCity()
        {
            FirstRun("Berlin");
            int id = PlaceOffline("AppWidget4x1ForecastDays");
            // Only requests sent after the pull are searched, so a widget=1 request from before
            // doesn't count.
            int before = Service.Requests.Count;
            Assert.True(Host.Pull("pullToRefresh"));
            Assert.True(WaitFor(() => Shows(id).Contains("°C")), Shows(id));
            Assert.DoesNotContain(Service.Requests.Skip(before), r => r.Contains("widget=1"));
        }

        // Berlin's home screen, and a clock widget that follows the device, which is in Potsdam.
        static int PlaceTrackingClock()
        {
            Host.DeviceLocation = new Location(52.40, 13.06);
            FirstRun("Berlin");
            int id = Host.PlaceWidget(typeof(AppWidget4x3Clock));
            Assert.True(Host.Tap("Location"));
            Assert.True(Host.Tap("My location (GPS)"));
            Assert.True(Host.Tap("okbutton"));
            return id;
        }

        [Fact]
        public void TrackingWidgetFollowsTheDeviceWhenItsRefreshAreaIsTapped()
        {
            int id = PlaceTrackingClock();
            // The clock follows the device, so it names Potsdam even though the app shows Berlin.
            Assert.True(WaitFor(() => Shows(id).Contains("Potsdam [widget_4x3clock_city]")), Shows(id));

            Host.DeviceLocation = new Location(52.68, 13.59);
            Host.FireAlarms(true);
            // After the device moves, an alarm alone leaves the city unchanged. Only the tap on
            // refresharea looks the location up again.
            Assert.Contains("Potsdam [widget_4x3clock_city]", Shows(id));
            Assert.True(Host.Tap(Host.Widgets[id].Views.Apply(Host.App), "refresharea"));
            Assert.True(WaitFor(() => Shows(id).Contains("Bernau bei Berlin [widget_4x3clock_city]")), Shows(id));
        }

        [Fact]
        public void RefreshAreaForcesTheTappedOneOfTwoClockWidgets()
        {
            int tracking = PlaceTrackingClock();
            int berlin = Place("AppWidget4x3Clock");
            Assert.True(WaitFor(() => Shows(tracking).Contains("Potsdam") && Shows(berlin).Contains("Berlin [widget_4x3clock_city]")));

            Host.DeviceLocation = new Location(52.68, 13.59);
            // The count before the tap is taken first. The tap on the Berlin clock must add
            // exactly one widget request, while the tracking clock keeps Potsdam although the
            // device has moved.
            int asked = HomeTests.Asked("?id=2950159&widget=1");
            Assert.True(Host.Tap(Host.Widgets[berlin].Views.Apply(Host.App), "refresharea"));
            Assert.True(WaitFor(() => HomeTests.Asked("?id=2950159&widget=1") == asked + 1));
            Assert.Contains("Potsdam [widget_4x3clock_city]", Shows(tracking));
        }

        [Fact]
        public void SimpleTimeWidgetShowsTheTimeOnATwelveHourClock()
        {
            // A place where it is afternoon or evening now, which a 24-hour clock shows as 13 to 23.
            var place = new[] { ("Berlin", "Europe/Berlin"), ("Tokyo", "Asia/Tokyo"), ("New York", "America/New_York") }
                .First(p => TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, p.Item2).Hour >= 13);
            // First throws when none of the three places has reached hour 13.
            FirstRun(place.Item1);
            Preferences.Set("time_key", "12");
            int id = Place("AppWidget4x1");
            Assert.True(WaitFor(() => Shows(id).Contains("°C")), Shows(id));
            var now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, place.Item2);
            // Both the current minute and the next one are accepted, because the clock may turn
            // over while the widget is rendered. For example, at 15:07 the pattern accepts 03:07
            // or 03:08 followed by PM.
            Assert.Matches("(" + now.ToString("hh:mm") + "|" + now.AddMinutes(1).ToString("hh:mm") + @") \[widget_simpletimelayout_time\]\s+PM \[widget_simpletimelayout_am\]", Shows(id));
        }

        [Fact]
        public void RainWidgetSaysNoRainUntilItsRefreshAreaFetchesTheRadarImage()
        {
            FirstRun("Berlin");
            int id = Place("AppWidget2x2Rain");
            Assert.True(WaitFor(() => Shows(id).Contains("°C")), Shows(id));
            Assert.Contains("No rain expected [widget_imagelayout_infotext]", Shows(id));

            // Tapping refresharea requests the latest radar image, and the test waits until the
            // no-rain text has gone.
            Assert.True(Host.Tap(Host.Widgets[id].Views.Apply(Host.App), "refresharea"));
            Assert.Contains(Service.Requests, r => r.Contains("map/radarlatestimage/2950159"));
            Assert.True(WaitFor(() => !Shows(id).Contains("No rain expected")), Shows(id));
            Assert.Contains("2950159_", Shows(id));
            Assert.Matches(@"_radar.png \[widget_rain_imageview\]\s+\[refresharea\]\s+\d\d:\d\d \[widget_rain_time\]", Shows(id));
        }

        [Fact]
        public void UnpaidWidgetsHideTheForecastAfterFourDaysAway()
        {
            FirstRun("Berlin");
            Host.Back();
            // 97 hours is just over four days, or 96 hours.
            Preferences.Set("LAST_STARTED", DateTime.Now.AddHours(-97));
            int days = Place("AppWidget4x1ForecastDays"), clock = Place("AppWidget4x3Clock"), rain = Place("AppWidget2x2Rain");
            foreach (int id in new[] { days, clock, rain })
            {
                Assert.True(WaitFor(() => Shows(id).Contains("°C")));
                Assert.Contains("Tap to see the forecast [widget_imagelayout_infotext]", Shows(id));
                // Each widget type hides its own forecast part, so all three checks run on each
                // widget.
                Assert.DoesNotContain("[widget_forecast_day1_text]", Shows(id));
                Assert.DoesNotContain("[widget_rain_imageview]", Shows(id));
            }
            // The test purchase is cleared in finally, so no other test sees the app as paid even
            // if an assertion here fails.
            Plugin.InAppBilling.CrossInAppBilling.AddPurchaseForTest("nl.norrenex.weather.unlimited", DateTime.UtcNow);
            try
            {
                Restart();
                WaitForScreen("°");
                Host.Back();
                Preferences.Set("LAST_STARTED", DateTime.Now.AddHours(-97));
                days = Place("AppWidget4x1ForecastDays");
                Assert.True(WaitFor(() => Shows(days).Contains("[widget_forecast_day1_text]")));
                Assert.DoesNotContain("Tap to see the forecast", Shows(days));
            }
            finally
            {
                Plugin.InAppBilling.CrossInAppBilling.ClearPurchasesForTest();
            }
        }

        [Fact]
        public void ConfigurationStoresTheChosenPlaceStyleThemeAndInterval()
        {
            FirstRun("Berlin");
            int cancelled = Host.PlaceWidget(typeof(AppWidget));
            Host.Back();
            // Leaving the configuration with Back discards the widget.
            Assert.False(Host.Widgets.ContainsKey(cancelled));
            // OK alone gives the widget the app's theme as its background.
            Assert.StartsWith("bitmap [widget_background_image]", Shows(Place("AppWidget")));

            int id = Host.PlaceWidget(typeof(AppWidget));
            Assert.True(Host.Tap("Location"));
            Assert.True(Host.Tap("Berlin"));
            Assert.True(Host.Tap("Widget style"));
            Assert.True(Host.TapItem("recyclerview", 5));
            Assert.True(Host.Tap("Themes"));
            Assert.True(Host.Tap("Black"));
            Assert.IsType<WidgetSelectActivity>(Host.CurrentActivity);
            // The paid-only Black theme opens a dialog and leaves the screen on
            // WidgetSelectActivity, so Sea Blue can still be chosen.
            Assert.Contains(Host.Shown, s => s.Showing && s.ScreenText.Contains("This option is only available in the paid version"));
            Assert.True(Host.Tap("Sea Blue"));
            Assert.True(Host.Tap("Update interval"));
            Assert.True(Host.Tap("30 minutes"));
            var screen = Host.Screen();
            // The summary must show the chosen theme and interval and the transparency at 165 of
            // 255, with no 1x1 widget style listed.
            Assert.DoesNotContain("Widget_1x1_", screen);
            Assert.Contains("Sea Blue [subtitleTextView]", screen);
            Assert.Contains("30 min [subtitleTextView]", screen);
            Assert.Contains("seek 165/255 [seekbarTransBackground]", screen);

            Assert.True(Host.Tap("okbutton"));
            // The rendered widget lists the temperature, a weather drawable and Berlin in that
            // order, each in its own view.
            Assert.Matches(@"°C \[widget_imagetextlayout_textview\]\s+drawable/\S+ \[image\]\s+Berlin \[widget_imagetextlayout_textview\]", Shows(id));
        }
    }
}
