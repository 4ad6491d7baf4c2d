/*
 * Checks the home page's charts, rain radar, alerts and share buttons against the service data and
 * the forecast list. Glide.Loads records each image load with its address, headers and result. The
 * count taken when the test object is built lets Loaded see only this test's successful loads, as
 * Asked does for requests. Service.FailWith makes requests whose address holds the given part fail
 * with a status code, and a code of 0 lets them succeed again. Shares are checked through the
 * intents collected in Host.External.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Support.V4.View;
using Android.Widget;
using Bumptech.Glide;
using MikePhil.Charting.Charts;
using Xamarin.Essentials;
using Xunit;

namespace Weather.Tests
{
    public class HomeRadarTests : WeatherViewTest
    {
        readonly int loads = Glide.Loads.Count;

        /// <summary>
        /// Only loads with Succeeded true are counted, and a null Url is skipped before Contains is
        /// called.
        /// </summary>
        List<GlideLoad> Loaded(string part) => Glide.Loads.Skip(loads).Where(l => l.Url != null && l.Url.Contains(part) && l.Succeeded == true).ToList();

        /// <summary>
        /// The pager shows one chart per page, in this order: temperature, precipitation, wind. The
        /// chart is looked up after swiping to the wanted page.
        /// </summary>
        static Chart HomeChart(int page)
        {
            Host.Swipe("viewpager", page);
            return (Chart)Host.Find("chart");
        }

        /// <summary>
        /// Null when the view is absent, because the null-conditional access passes null on.
        /// </summary>
        static string Image(string id) => ((ImageView)Host.Find(id))?.ImageSource;

        /// <summary>
        /// Reads the y values of one data set. The wind chart has a second set at index 1.
        /// </summary>
        static List<float> Values(Chart chart, int set = 0) => chart.Data.DataSets[set].Entries.Select(e => e.GetY()).ToList();

        /// <summary>
        /// Drops the remainder of the ticks past a whole number of minutes. With 5 minutes,
        /// 10:07:30 becomes 10:05:00. The result has Unspecified kind, which ConvertTimeFromUtc
        /// treats as UTC.
        /// </summary>
        static DateTime Floor(DateTime t, int minutes) => new DateTime(t.Ticks - t.Ticks % TimeSpan.FromMinutes(minutes).Ticks);

        /// <summary>
        /// Parses the number before the first space with dot decimals, so "3.5 mm" gives 3.5 in any
        /// culture.
        /// </summary>
        static float Number(string text) => float.Parse(text.Split(' ')[0], CultureInfo.InvariantCulture);

        [Fact]
        public void ChartsShowTheFirstTenHoursInTheChosenUnits()
        {
            FirstRun("London");
            // The units are changed after the first run and take effect through the restart.
            Preferences.Set("temperature_key", "f");
            Preferences.Set("rain_key", "in");
            Preferences.Set("wind_key", "m");
            Restart();
            Assert.True(Host.Tap("Forecast"));
            // The forecast list is read first, because its first ten rows hold the values the
            // charts must plot.
            Assert.True(WaitFor(() => Host.Find("list") is Android.Views.ViewGroup g && g.ChildCount == 48));
            var hours = Rows("list").Take(10).ToList();
            Assert.True(Host.Tap("Weather"));

            var temp = HomeChart(0);
            WaitForScreen("Temperature ( °F )");
            // Chart labels are the row titles without their first five characters, the day name,
            // comma and space, which leaves the hour.
            Assert.Equal(hours.Select(h => Text(h, "forecastTitle").Substring(5)), temp.XLabels());
            Assert.Equal(hours.Select(h => Number(Text(h, "forecastTemp"))), Values(temp));
            Assert.InRange(Values(temp).Min(), 32, 90);

            var rain = HomeChart(1);
            WaitForScreen("Precipitation ( in )");
            Assert.Equal(hours.Select(h => Number(Text(h, "forecastRain"))), Values(rain));
            // At least one hour must have rain, so the precipitation chart is not all zeros.
            Assert.Contains(Values(rain), v => v > 0);

            var wind = HomeChart(2);
            WaitForScreen("Wind ( mph )");
            Assert.Equal(2, wind.Data.DataSets.Count);
            // The list shows speeds to one decimal, so the plotted speed may differ from it by
            // rounding; 0.6 is the allowed gap.
            Assert.All(hours.Zip(Values(wind)), p => Assert.InRange(p.Second - Number(Text(p.First, "forecastWindSpeed")), -0.6, 0.6));
            // At each hour, the value in the second wind set must be at least the value in the
            // first.
            Assert.All(Values(wind).Zip(Values(wind, 1)), p => Assert.True(p.Second >= p.First));
        }

        [Fact]
        public void ChartsPlotAStoredForecastOfExactlyTenHours()
        {
            FirstRun("London");
            // The stored current weather is cut to ten forecast entries and saved back. The
            // restart then shows charts built from that shortened forecast.
            var weather = Newtonsoft.Json.JsonConvert.DeserializeObject<WeatherPortableLibrary.Data.WeatherInfo>(Preferences.Get("CURRENT_WEATHER", ""));
            weather.forecast = weather.forecast.Take(10).ToList();
            Preferences.Set("CURRENT_WEATHER", Newtonsoft.Json.JsonConvert.SerializeObject(weather));
            Restart();
            foreach (int page in new[] { 0, 1, 2 })
            {
                // Each chart must reach exactly ten points, and the failure message names the
                // page.
                Assert.True(WaitFor(() => Values(HomeChart(page)).Count == 10), "chart " + page);
            }
        }

        [Fact]
        public void RadarAddressesKeepDotDecimalsWhereTheDeviceWritesCommas()
        {
            var culture = CultureInfo.CurrentCulture;
            // Both the default for new threads and the current thread get German culture, so work
            // on background threads also formats decimals with commas.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                FirstRun("London");
                // The coordinates in the address must still use dots.
                Assert.True(WaitFor(() => Asked("map/radaravailable/2643743?lat=51.50853&lon=-0.12574&").Count == 1));
                // Sharing downloads the radar again, so its request count must rise after the
                // share.
                int loaded = Asked("map/radar/2643743?lat=51.50853&lon=-0.12574&").Count;
                Assert.True(Host.Tap("rainradarshare"));
                Assert.True(WaitFor(() => Host.External.Count == 1));
                Assert.True(Asked("map/radar/2643743?lat=51.50853&lon=-0.12574&").Count > loaded);
            }
            finally
            {
                // Both culture settings are restored so that later tests run as before.
                CultureInfo.DefaultThreadCurrentCulture = null;
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RainRadarLoadsTheAnimationWithTheBearerKeyAndAddsTheForecastPage()
        {
            var london = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            // The current UTC time rounded down to five minutes, shown as London wall time.
            string Step() => TimeZoneInfo.ConvertTimeFromUtc(Floor(DateTime.UtcNow, 5), london).ToString("HH:mm");
            // Taken before the first run, so the first chart label can match either this step or a
            // later one if a five-minute boundary passes in between.
            var from = Step();
            FirstRun("London");
            // The live and forecast animations must each load once, after a single availability
            // request for each.
            Assert.True(WaitFor(() => Loaded("map/radar/2643743").Count == 1 && Loaded("map/radarforecast/2643743").Count == 1));
            Assert.Single(Asked("map/radaravailable/2643743"));
            Assert.Single(Asked("map/radarforecastavailable/2643743"));
            // Every radar image load must send an Authorization header holding a bearer key.
            Assert.All(Loaded("map/radar"), l => Assert.Matches("^Bearer .+", l.Headers["Authorization"]));
            Assert.Contains("map/radar/2643743", Image("rainradar"));
            Assert.Null(Host.Find("alertImage"));

            var live = (LineChart)Host.Find("rainchart1");
            var times = live.XLabels().Select(t => DateTime.ParseExact(t, "HH:mm", CultureInfo.InvariantCulture)).ToList();
            // The live rain chart has 13 labels, each five minutes after the one before.
            Assert.Equal(13, times.Count);
            Assert.Contains(times[0].ToString("HH:mm"), new[] { from, Step() });
            // Adding 1440 before the remainder lets a step across midnight pass. From 23:55 to
            // 00:00 the difference is -1435, and adding 1440 gives 5.
            Assert.All(times.Skip(1).Zip(times), p => Assert.Equal(5, ((p.First - p.Second).TotalMinutes + 1440) % 1440));
            Assert.Contains(Values(live), v => v > 0);

            // The second radar page shows the forecast animation and no live chart.
            Assert.True(Host.Swipe("viewpager2", 1));
            Assert.Contains("map/radarforecast/2643743", Image("rainradar"));
            Assert.Null(Host.Find("rainchart1"));
        }

        [Fact]
        public void DryPlaceGetsOnlyTheLiveRadar()
        {
            FirstRun("Madrid");
            Assert.True(WaitFor(() => Loaded("map/radar/").Count == 1));
            // Only the live radar page exists, and the forecast radar is never requested.
            Assert.Equal(1, ((ViewPager)Host.Find("viewpager2")).Adapter.Count);
            Assert.Empty(Asked("map/radarforecast"));
        }

        [Fact]
        public void FailedRadarLoadShowsTheLatestImageAndRetries()
        {
            // Availability fails from the start, so the radar must fall back to the file from the
            // latest-image request and keep asking.
            Service.FailWith("map/radaravailable", 503);
            FirstRun("London");
            Assert.True(WaitFor(() => File.Exists(Image("rainradar") ?? "")));
            // Two or more availability requests show that a retry happened.
            Assert.True(WaitFor(() => Asked("map/radaravailable").Count >= 2));
            Assert.Single(Asked("map/radarlatestimage/2643743"));
            // Once the failure is cleared, a retry succeeds and the live animation replaces the
            // fallback image.
            Service.FailWith("map/radaravailable", 0);
            Assert.True(WaitFor(() => Loaded("map/radar/2643743").Count == 1));
            Assert.Contains("map/radar/2643743", Image("rainradar"));
        }

        [Fact]
        public void SharingTheRadarDownloadsTheAnimationAndSharesTheFile()
        {
            FirstRun("London");
            Assert.True(Host.Tap("rainradarshare"));
            Assert.True(WaitFor(() => Host.External.Count == 1));
            var share = Host.External[0];
            Assert.Equal(Intent.ActionSend, share.Action);
            // The share title is the place name followed by the radar page name.
            Assert.Equal("London, GB Live radar", share.GetStringExtra(Intent.ExtraTitle));
            Assert.EndsWith(".gif", share.GetStringExtra(Intent.ExtraStream));
            // The shared file must begin with the three GIF signature bytes.
            Assert.Equal("GIF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(share.GetStringExtra(Intent.ExtraStream)), 0, 3));
        }

        [Fact]
        public void FailedRadarDownloadShowsFailedToSave()
        {
            FirstRun("London");
            // The failure is set after the first run, so only the share's download fails.
            Service.FailWith("map/radar/", 500);
            Assert.True(Host.Tap("rainradarshare"));
            WaitForScreen("Could not save the image");
            // A failed save sends no intent.
            Assert.Empty(Host.External);
        }

        [Fact]
        public void AlertIconOpensTheAlertsInThePlacesTime()
        {
            var ny = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
            // Builds the expected alert period in New York time, running from one hour before the
            // current UTC hour to twelve hours after it.
            string Span(DateTime now)
            {
                var hour = Floor(now, 60);
                return "From " + TimeZoneInfo.ConvertTimeFromUtc(hour.AddHours(-1), ny).ToString("dd-MM HH:mm") + " until " + TimeZoneInfo.ConvertTimeFromUtc(hour.AddHours(12), ny).ToString("dd-MM HH:mm");
            }
            // The period is computed both before the run and at the check, so the assertion holds
            // if the hour turns during the test.
            var before = Span(DateTime.UtcNow);
            FirstRun("New York");
            Assert.True(WaitFor(() => Host.Find("alertImage") != null));
            Assert.StartsWith("drawable/", Image("alertImage"));
            // All requests are counted before the tap. Opening the alerts must make no new
            // request, so the list comes from data already loaded.
            int asked = Asked("").Count;
            Assert.True(Host.Tap("alertImage"));
            Assert.IsType<AlertActivity>(Host.CurrentActivity);
            // The alert list must show exactly one row.
            Assert.True(WaitFor(() => Host.Find("rv") is Android.Views.ViewGroup g && g.ChildCount == 1));
            var alert = Rows("rv")[0];
            Assert.Equal("Severe thunderstorm warning", Text(alert, "alertTitle"));
            Assert.StartsWith("Thunderstorms with gusts", Text(alert, "alertDescription"));
            Assert.Contains(Text(alert, "startTime"), new[] { before, Span(DateTime.UtcNow) });
            Assert.Equal(asked, Asked("").Count);
        }

        [Fact]
        public void ShareIconsRenderTheCardsAndTheForecastPageToImagesAndShareThem()
        {
            FirstRun("London");
            Assert.True(Host.Tap("share24s"));
            Assert.True(WaitFor(() => Host.External.Count == 1));
            Assert.True(Host.Tap("share5days"));
            Assert.True(WaitFor(() => Host.External.Count == 2));
            Assert.True(Host.Tap("Forecast"));
            Assert.True(Host.Tap("image_share"));
            Assert.True(WaitFor(() => Host.External.Count == 3));
            // The intents arrive in tap order, each titled with the place name and the kind of
            // card shared.
            Assert.Equal(new[] { "London, GB forecast for the next 24 hours", "London, GB 5-day forecast", "London, GB current conditions" }, Host.External.Select(i => i.GetStringExtra(Intent.ExtraTitle)));
            // Each share must be a send intent with a non-empty file ending in .jpg.
            Assert.All(Host.External, i => Assert.True(i.Action == Intent.ActionSend && new FileInfo(i.GetStringExtra(Intent.ExtraStream)).Length > 0 && i.GetStringExtra(Intent.ExtraStream).EndsWith(".jpg")));
        }

        [Fact]
        public void FiveDayPageIsSharedAsAnImageToo()
        {
            FirstRun("London");
            Assert.True(Host.Tap("Forecast"));
            Assert.True(Host.Tap("5 days"));
            Assert.True(Host.Tap("image_share"));
            Assert.True(WaitFor(() => Host.External.Count == 1));
            Assert.EndsWith(".jpg", Host.External[0].GetStringExtra(Intent.ExtraStream));
            // Rendering the five-day page must not show the image-creation failure message.
            Assert.DoesNotContain("Could not create the image", Host.Screen());
        }
    }
}
