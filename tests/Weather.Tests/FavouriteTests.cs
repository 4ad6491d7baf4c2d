/*
 * Checks the favourites star, the favourites limit for unpaid users and the favourites tab.
 * Current-weather requests are counted to tell when a city's or the list's weather has loaded.
 * Show switches the home page to another city and waits for both its name and a new weather
 * request, so the next star tap acts on that city.
 */
using System.Linq;
using System.Threading;
using Android.App;
using Xunit;

namespace Weather.Tests
{
    public class FavouriteTests : AppTest
    {
        /// <summary>
        /// Counts the service requests whose address holds the current-weather path. Callers
        /// compare this count with one taken earlier.
        /// </summary>
        static int Loads() => HomeTests.Asked("weather/current/");

        // The city's weather is asked for after its name shows: the count waits for that ask.
        static void Show(string city)
        {
            int loads = Loads();
            Assert.True(Host.Tap("weathertext"));
            Assert.True(Host.Tap(city));
            WaitForScreen(city + " [weathertext]");
            Assert.True(WaitFor(() => Loads() > loads));
        }

        [Fact]
        public void StarAddsTheCurrentCityAndASecondTapRemovesIt()
        {
            FirstRun("Berlin");
            Assert.True(Host.Tap("image_favoclick"));
            WaitForScreen("Berlin added to favourites");
            Assert.Contains("drawable/star [image_favoclick]", Host.Screen());
            Assert.True(Host.Tap("image_favoclick"));
            WaitForScreen("Berlin removed from favourites");
            Assert.Contains("drawable/starbutton [image_favoclick]", Host.Screen());
        }

        [Fact]
        public void ASixthFavouriteWhileUnpaidOffersToBuyAndOnlyBuyOpensTheShop()
        {
            FirstRun("Berlin");
            // Berlin becomes the first favourite, and the loop tries five more. The fifth city,
            // Paris, is the sixth favourite and is refused.
            Host.Tap("image_favoclick");
            foreach (var city in new[] { "London", "New York", "Tokyo", "Sydney", "Paris" })
            {
                Show(city);
                Host.Tap("image_favoclick");
            }
            WaitForScreen("Favourites limit");
            // The refused city keeps the empty star.
            Assert.Contains("drawable/starbutton [image_favoclick]", Host.Screen());
            Assert.True(Host.Tap("Cancel"));
            Assert.IsType<MainActivity>(Host.CurrentActivity);
            Assert.DoesNotContain("Favourites limit", Host.Screen());
            // Tapping the star again brings the limit dialog back, and Buy then opens the shop
            // screen.
            Host.Tap("image_favoclick");
            Assert.True(Host.Tap("Buy"));
            Assert.IsType<BuyActivity>(Host.CurrentActivity);
        }

        [Fact]
        public void FavouritesTabListsEachWithItsWeatherTapShowsItAndStarRemovesIt()
        {
            FirstRun("Berlin");
            Host.Tap("image_favoclick");
            Show("Tokyo");
            Host.Tap("image_favoclick");
            int loads = Loads();
            Assert.True(Host.Tap("navigation_favorites"));
            // Opening the tab requests the weather of both favourites, Berlin and Tokyo, hence
            // exactly two more requests.
            Assert.True(WaitFor(() => Loads() == loads + 2));
            WaitForScreen("Tokyo [favcityname]");
            // Tokyo's local time is formatted only up to the hour, and the minutes are left to the
            // pattern below.
            string tokyo = System.TimeZoneInfo.ConvertTime(System.DateTime.Now, System.TimeZoneInfo.FindSystemTimeZoneById("Asia/Tokyo")).ToString("ddd HH:");
            // The pattern needs each row's fields in this order: flag, name, local time, weather
            // icon, weather text and a temperature that may be negative.
            HomeTests.See(@"flags/de.png \[favitemimg\]\s+Berlin \[favcityname\]\s+\w+ \d\d:\d\d \[currentlocaltime\]\s+drawable/\w+ \[favweatherimg\]\s+\w.* \[favweathertext\]\s+-?\d+ \[favtemp\]");
            HomeTests.See(@"Tokyo \[favcityname\]\s+" + tokyo + @"\d\d \[currentlocaltime\][\s\S]+ \[favweathertext\]\s+-?\d+ \[favtemp\]");
            // The first row is Berlin, and tapping it returns to the weather page for that city.
            Assert.True(Host.TapItem("recyclerView", 0));
            WaitForScreen("Berlin [weathertext]");
            loads = Loads();
            Assert.True(Host.Tap("navigation_favorites"));
            // Back within 10 seconds, the tab loads the favourites' weather again; the star is tapped
            // once that list is shown.
            Assert.True(WaitFor(() => Loads() == loads + 2));
            Thread.Sleep(500);
            // The star inside the list is tapped. The final check shows that this removed Berlin's
            // row and kept Tokyo's.
            Assert.True(Host.Tap(Host.Find("recyclerView"), "favimage"));
            WaitForScreen("Remove this location from your favourites?");
            Assert.True(Host.Tap("OK"));
            // The removal reloads the list in the background.
            Assert.True(WaitFor(() => !Host.Screen().Contains("Berlin [favcityname]") && Host.Screen().Contains("Tokyo [favcityname]")), Host.Screen());
        }
    }
}
