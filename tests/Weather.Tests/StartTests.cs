/*
 * UI tests for the first start. The wizard stores the chosen theme and icon style, then hands over
 * to city search, and choosing a city opens the home screen. The tests also cover leaving the
 * wizard or the search with Back, and a later start that goes straight to the saved city.
 */
using Android.App;
using Weather.Wizzard;
using Xunit;

namespace Weather.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstRunGoesThroughWizardAndSearchToTheChosenCitysWeather()
        {
            StartApp();
            Assert.IsType<StartWizard>(Host.CurrentActivity);
            Assert.True(Host.Tap("Scooter"));
            Assert.True(Host.Tap("wizard_next"));
            Assert.True(Host.Tap("Style 2"));
            Assert.True(Host.Tap("wizard_next"));
            // Scooter is stored as 4 under theme_key and Style 2 as 3 under iconstyle_key.
            Assert.Equal(4, Xamarin.Essentials.Preferences.Get("theme_key", 0));
            Assert.Equal(3, Xamarin.Essentials.Preferences.Get("iconstyle_key", 0));

            Assert.IsType<SearchCityActivty>(Host.CurrentActivity);
            WaitForScreen("Random city [cityName]");   // location not asked for yet: the default list
            Assert.True(Host.Type("sv", "Madr"));
            WaitForScreen("Madrid");
            Assert.True(Host.Tap("Madrid"));

            Assert.IsType<MainActivity>(Host.CurrentActivity);
            WaitForScreen("°");
            Assert.Contains("Madrid", Host.Screen());
        }

        [Fact]
        public void BackOnTheFirstRunSearchGivesABundledCityAlsoWhenLocationWasGrantedWithoutAFix()
        {
            StartApp();
            Assert.True(Host.Tap("wizard_next"));
            Assert.True(Host.Tap("wizard_next"));
            // Tapping gps without a location fix shows an error. Restart then runs the wizard
            // again, and this time Back on the search screen must still yield a city.
            Assert.True(Host.Tap("gps"));
            WaitForScreen("Could not get a location fix");
            Restart();
            Assert.True(Host.Tap("wizard_next"));
            Assert.True(Host.Tap("wizard_next"));
            Host.Back();

            Assert.IsType<MainActivity>(Host.CurrentActivity);
            WaitForScreen("°");
            // The city is not fixed, so any of the listed names is accepted.
            Assert.Matches("Berlin|London|New York|Tokyo|Sydney|Paris|Madrid|Rome", ((Android.Widget.TextView)Host.Find("weathertext")).Text);
        }

        [Fact]
        public void LeavingTheWizardLeavesTheHomeScreenWithoutACityWhoseStarDoesNothing()
        {
            StartApp();
            Host.Back();
            Assert.IsType<MainActivity>(Host.CurrentActivity);
            Assert.True(Host.Tap("image_favoclick"));
            // With no city chosen, tapping the star adds nothing to the favourites.
            Assert.DoesNotContain("favourites", Host.Screen());
        }

        [Fact]
        public void NextStartShowsTheSavedCityStraightAway()
        {
            FirstRun("Tokyo");
            Assert.IsType<MainActivity>(Restart());
            WaitForScreen("°");
            Assert.Contains("Tokyo", Host.Screen());
        }
    }
}
