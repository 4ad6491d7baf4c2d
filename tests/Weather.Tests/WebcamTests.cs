/*
 * UI tests for the webcam view. Page reads the web view's address and returns null when there is
 * no web view, so the tests can tell whether a camera page opened at all.
 */
using System.Linq;
using Android.App;
using Android.Webkit;
using Xunit;

namespace Weather.Tests
{
    public class WebcamTests : WeatherViewTest
    {
        static string Page() => ((WebView)Host.Find("webview"))?.Url;

        [Fact]
        public void WebcamsNearTheCityOpenTheNearestThenTheTappedOne()
        {
            FirstRun("Berlin");
            Assert.True(Host.Tap("Webcams"));
            // Waits until a page has loaded and all three rows are listed, because the two arrive
            // separately.
            Assert.True(WaitFor(() => Page() != null && Rows("recyclerview").Count == 3));
            Assert.Equal("/weather/apiv1/weather/webcams/52.52437/13.41053", Asked("weather/webcams/").Single());
            var cams = Rows("recyclerview");
            Assert.Equal(new[] { "Berlin 0.4 km", "Berlin 2.4 km", "Potsdam 28.5 km" }, cams.Select(c => Text(c, "cityText") + " " + Text(c, "distanceText")));
            // The nearest camera, the first row, opens by itself.
            Assert.EndsWith("/webcams/berlin-alexanderplatz.html", Page());
            // The index counts from zero, so 2 is the third row, the one at 28.5 km.
            Assert.True(Host.TapItem("recyclerview", 2));
            Assert.EndsWith("/webcams/potsdam-sanssouci.html", Page());
        }

        [Fact]
        public void NoWebcamsNearTheCityShowsNoDataFound()
        {
            FirstRun("Tokyo");
            Assert.True(Host.Tap("Webcams"));
            WaitForScreen("No webcams found");
            Assert.Null(Page());
        }
    }
}
