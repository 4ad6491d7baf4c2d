/*
 * Checks the forecast pages against the service data: the hourly list and its title for free and
 * paid users, the five-day list grouped by day, and the sixteen-day list. WeatherViewTest holds
 * the shared helpers. Rows and Text read the list rows on screen, and Asked sees only the service
 * requests made after the test object was built. Expected dates come from the current UTC time
 * converted to London's zone, so the checks do not depend on the machine's own zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Plugin.InAppBilling;
using Xunit;

namespace Weather.Tests
{
    /// <summary>
    /// Helpers of the forecast, home, map and webcam tests: the list rows on screen, a row's
    /// text by id, and the service requests made since the test began.
    /// </summary>
    public abstract class WeatherViewTest : AppTest
    {
        /// <summary>
        /// xUnit builds a new test object for each test, so this count excludes requests made by
        /// earlier tests.
        /// </summary>
        readonly int seen = Service.Requests.Count;

        /// <summary>
        /// Requests are matched by substring, so a path prefix also matches any query that follows
        /// it.
        /// </summary>
        protected List<string> Asked(string part) => Service.Requests.Skip(seen).Where(r => r.Contains(part)).ToList();

        /// <summary>
        /// Casts the view found by id to a group, so an id that is not a group throws.
        /// </summary>
        protected static List<View> Rows(string list)
        {
            var g = (ViewGroup)Host.Find(list);
            return Enumerable.Range(0, g.ChildCount).Select(g.GetChildAt).ToList();
        }

        protected static string Text(View row, string id) => ((TextView)Host.Find(row, id)).Text;
    }

    public class ForecastTests : WeatherViewTest
    {
        /// <summary>
        /// London's local time the given number of hours from now. London(47) is the hour of the
        /// last of the 48 hourly rows.
        /// </summary>
        static DateTime London(int hours) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow.AddHours(hours), TimeZoneInfo.FindSystemTimeZoneById("Europe/London"));

        int ForecastCalls() => Asked("weather/forecast/").Count;

        [Fact]
        public void HourlyListShowsTheWeathersHoursUnderTheFreeTitle()
        {
            FirstRun("London");
            Assert.True(Host.Tap("Forecast"));
            WaitForScreen("* Free today");
            var rows = Rows("list");
            Assert.Equal(48, rows.Count);
            // Titles show the day and the hour with minutes fixed at 00, so row 0 is the current
            // hour and row 47 is 47 hours later.
            Assert.Equal(London(0).ToString("ddd, HH:00"), Text(rows[0], "forecastTitle"));
            Assert.Equal(London(47).ToString("ddd, HH:00"), Text(rows[47], "forecastTitle"));
            Assert.All(rows, r =>
            {
                Assert.Matches(@"^\d+ %$", Text(r, "forecastRainProp"));
                Assert.Matches(@"^\d+\.\d mm$", Text(r, "forecastRain"));
                // Direction and speed are joined so that one pattern checks both: compass letters,
                // then a speed with one decimal and km/h.
                Assert.Matches(@"^[NESW]+ \d+\.\d km/h$", Text(r, "forecastWindDirection") + " " + Text(r, "forecastWindSpeed"));
                Assert.Matches(@"^\d+$", Text(r, "uvview"));
                Assert.NotEmpty(Text(r, "weathercon"));
                Assert.StartsWith("drawable/", ((ImageView)Host.Find(r, "forecastweather")).ImageSource);
            });
            // At least one rainy row must show an amount other than 0.0 mm.
            Assert.Contains(rows, r => Text(r, "weathercon").Contains("rain") && Text(r, "forecastRain") != "0.0 mm");
        }

        [Fact]
        public void PaidVersionTitlesTheHourlyPageToday()
        {
            // The purchase is added before the first run and cleared in finally, so later tests
            // start unpaid even when an assertion here fails.
            CrossInAppBilling.AddPurchaseForTest("nl.norrenex.weather.12months", DateTime.UtcNow);
            try
            {
                FirstRun("London");
                Assert.True(Host.Tap("Forecast"));
                WaitForScreen("* Today");
                // Exactly one current-weather request was made, and it carried the paid flag.
                Assert.Contains("payed=true", Asked("weather/current/").Single());
            }
            finally
            {
                CrossInAppBilling.ClearPurchasesForTest();
            }
        }

        [Fact]
        public void FiveDayForecastGroupsThreeHourEntriesByDayAndIsStoredForAnHour()
        {
            FirstRun("London");
            Assert.True(Host.Tap("Forecast"));
            Assert.True(Host.Tap("5 days"));
            // The list fills only after the data arrives, so its rows are read once it has
            // children.
            Assert.True(WaitFor(() => Host.Find("expandableListView") is ViewGroup g && g.ChildCount > 0));
            var days = Rows("expandableListView");
            Assert.InRange(days.Count, 4, 5);
            Assert.Equal(London(0).ToString("ddd, dd/MM"), Text(days[0], "dagofuur"));
            var list = (ExpandableListView)Host.Find("expandableListView");
            // Expanding group 1, tomorrow, puts its eight three-hour rows after its header. The
            // nine labels after tomorrow's header must be those hours followed by the next day's
            // header.
            list.ExpandGroup(1);
            var labels = Rows("expandableListView").Select(r => Text(r, "dagofuur")).ToList();
            int day = labels.IndexOf(London(24).ToString("ddd, dd/MM"));
            Assert.Equal(new[] { "00:00", "03:00", "06:00", "09:00", "12:00", "15:00", "18:00", "21:00", London(48).ToString("ddd, dd/MM") }, labels.Skip(day + 1).Take(9));
            // The whole five-day page came from a single forecast request.
            Assert.Equal(1, ForecastCalls());

            // Leaving the page and opening it again must reuse the stored forecast, so the request
            // count stays at one.
            Assert.True(Host.Tap("Weather"));
            Assert.True(Host.Tap("Forecast"));
            Assert.True(Host.Tap("5 days"));
            WaitForScreen(London(0).ToString("ddd, dd/MM"));
            Assert.Equal(1, ForecastCalls());
        }

        [Fact]
        public void HomeMoreDaysLinkOpensTheSixteenDayForecast()
        {
            FirstRun("London");
            Assert.True(Host.Tap("more5daytext"));
            WaitForScreen("* 16 days");
            // The list must hold sixteen rows: the first for today and the last 15 days later.
            Assert.True(WaitFor(() => Host.Find("recycleview") is ViewGroup g && g.ChildCount == 16));
            var days = Rows("recycleview");
            Assert.Equal(London(0).ToString("ddd, dd/MM"), Text(days[0], "forecastTitle"));
            Assert.Equal(London(15 * 24).ToString("ddd, dd/MM"), Text(days[15], "forecastTitle"));
            // In each row, the integer in forecastWeather must not exceed the integer in
            // forecastTemp.
            Assert.All(days, d => Assert.True(int.Parse(Text(d, "forecastWeather")) <= int.Parse(Text(d, "forecastTemp"))));
            Assert.Equal(1, ForecastCalls());
        }
    }
}
