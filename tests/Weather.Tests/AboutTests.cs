/*
 * Drives the about and settings screens through the test host and checks what they show and which
 * intents they send out of the app. Host.Screen gives the shown text with each string followed by
 * its view id in brackets. Host.External collects the outgoing intents in the order they are
 * raised, so links are compared as a sequence.
 */
using System.Linq;
using Android.App;
using Android.Views;
using Xunit;

namespace Weather.Tests
{
    public class AboutTests : AppTest
    {
        [Fact]
        public void AboutShowsVersionAndFreeEditionRechecksAndOpensMailAndBrowser()
        {
            FirstRun("Berlin");
            PurchaseTests.OpenAbout();
            Assert.Contains("Version 1.0 b1 [versiontext]", Host.Screen());
            // The billing count is noted before OK, so only the requests made by the recheck are
            // searched below.
            int asked = PurchaseTests.Billing.Count;
            SettingsTests.Choose("okbutton");
            var progress = Host.CurrentActivity.FindViewById(Resource.Id.progressBar);
            // The progress bar hides when the recheck ends, and the edition text is read only
            // after that.
            Assert.True(WaitFor(() => progress.Visibility == ViewStates.Gone));
            Assert.Contains("history", PurchaseTests.Billing.Skip(asked));
            Assert.Contains("Free edition [edition]", Host.Screen());

            // Contact rows 0 and 2 and the first credits row each raise one intent. The wait needs
            // all three before their addresses are compared in tap order.
            Assert.True(Host.TapItem("contactlist", 0));
            Assert.True(Host.TapItem("contactlist", 2));
            Assert.True(Host.TapItem("creditslist", 0));
            Assert.True(WaitFor(() => Host.External.Count == 3));
            Assert.Equal(new[] { "mailto:support@forecast-vendor.example", "https://twitter.com/ExampleForecastFeed", "https://www.rainviewer.com/" },
                Host.External.Select(i => i.Data.ToString()));
        }

        [Fact]
        public void OpenSourceShowsALicenceFromTheAssetsAndTermsAndPrivacyTheirPages()
        {
            FirstRun("Berlin");
            SettingsTests.OpenSettings();
            SettingsTests.Choose("opensource");
            // Row 1 of the open-source list opens a licence page whose text is the library name, a
            // newline and the licence.
            Assert.True(Host.TapItem("recyclerView", 1));
            Assert.Contains("Glide (Glide.Xamarin binding)\nBSD", Host.Screen());
            // Two backs leave the licence page and then the list, returning to settings for the
            // next entries.
            Host.Back();
            Host.Back();
            SettingsTests.Choose("terms");
            Assert.Contains("web: https://www.termsfeed.com/terms-service/", Host.Screen());
            Host.Back();
            SettingsTests.Choose("privacy");
            Assert.Contains("web: https://www.iubenda.com/privacy-policy/", Host.Screen());
            Host.Back();
            SettingsTests.Choose("suggestions");
            // None of the earlier pages sent an intent out, so the mail intent is the only one
            // collected.
            Assert.True(WaitFor(() => Host.External.Count == 1));
            Assert.Equal("mailto:support@mailhost.example", Host.External[0].Data.ToString());
        }
    }
}
