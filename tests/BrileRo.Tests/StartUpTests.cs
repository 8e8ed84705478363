/*
 * Launches the app against the local portal and waits for alerts: with the portal up, start-up
 * ends at the licensing alert, and with it down, the network alert comes first.
 */
using Android;
using Xamarin.Forms;
using Xunit;

namespace BrileRo.Tests
{
    [Collection("Phone")]
    public class StartUpTests
    {
        [Fact]
        public void StartUpAsksTheVersionAndShowsTheLicensingMessage()
        {
            Phone.StartPortal();
            Phone.Launch();

            DeviceScreen.WaitFor("[Alert] Licensing Problem: BrileRo App is not currently licensed.");
        }

        [Fact]
        public void WithoutThePortalTryAgainAsksAgain()
        {
            Phone.StopPortal();
            Phone.Launch();
            DeviceScreen.WaitFor("[Alert] Server Network Problem");
            DeviceScreen.Answer("OK");

            // The Try Again button is found before the portal restarts, so the licensing alert
            // comes from the retry and not from a fresh launch.
            var retry = Phone.Find<Button>(b => b.Text == "Try Again" && b.IsVisible);
            Phone.StartPortal();
            Phone.Tap(retry);

            DeviceScreen.WaitFor("[Alert] Licensing Problem");
        }
    }
}
