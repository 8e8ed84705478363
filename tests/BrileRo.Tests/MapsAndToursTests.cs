/*
 * Drives the app through its fly-out menu to check the campus map and the campus tour. Each test
 * starts the phone, opens a menu entry and waits for the screen trail that DeviceScreen logs. It
 * then finds Xamarin.Forms controls and reads their state, mostly inside Phone.Run, while taps and
 * waits happen outside it. The cases cover pins, category lists, pin info taps that open detail
 * pages, a stop picker, entries with nothing in them, and a stopped portal that gives a network
 * error.
 */
using System;
using System.Collections;
using System.Linq;
using Android;
using BrileRo.Models;
using BrileRo.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace BrileRo.Tests
{
    /// <summary>Jobs 14 and 15: the campus map and the campus tour, from the fly-out menu of the main site.</summary>
    [Collection("Phone")]
    public class MapsAndToursTests
    {
        /// <summary>
        /// Expected LatitudeDegrees of a visible region at a zoom level, halving 360 per level:
        /// Span(16) = 360 / 65536 ≈ 0.0055 and Span(20) = 360 / 1048576 ≈ 0.00034.
        /// </summary>
        private static double Span(double zoom) => 360 / Math.Pow(2, zoom);

        [Fact]
        public void CampusMapShowsNumberedPinsAndTheListByCategoryAndOpensMapPages()
        {
            Phone.StartOn();
            Phone.Menu("Campus Map");
            // The awaited line lists the page stack as menu then overview, so the wait passes only
            // once the overview page sits behind the menu.
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | MapOverviewPage \"Campus Map\"");

            var map = Phone.Find<OverviewMap>();
            Phone.Run(() =>
            {
                Assert.Equal(MapType.Hybrid, map.MapType);
                // Center and span are compared as one tuple, so a failure reports all three
                // numbers; exact equality means the map must derive its span the same way Span
                // does.
                Assert.Equal((41.8268, -71.4025, Span(16)), (map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude, map.VisibleRegion.LatitudeDegrees));
                Assert.Equal(new[] { "1. Science Hall", "2. Library", "3. Athletics Center" }, map.Pins.Select(p => p.Label));
                Assert.Equal("Lat: 41.8262, Long: -71.4019", map.Pins[1].Address);
                // The argument is the pin's number rather than its list index: 3 opens the third
                // pin, as the page awaited next shows.
                map.OnPinInfoClicked(3);
            });
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | MapPage \"Athletics Center\"");
            Assert.EndsWith("/m/d/m/00000000-0000-0000-0001-000000000008/CampusMap/Athletics", ((UrlWebViewSource)Phone.Find<WebView>().Source).Url);

            Phone.Back();
            // Matching on IsEnabled as well as the text skips a List button that is currently
            // disabled.
            Phone.Tap(Phone.Find<Button>(b => b.Text == "List" && b.IsEnabled));
            // Of the visible list views, the one holding CampusMapDetail items is the category
            // list.
            var list = Phone.Find<ListView>(l => l.IsVisible && l.ItemsSource is IEnumerable e && e.OfType<CampusMapDetail>().Any());
            Phone.Run(() =>
            {
                Assert.False(map.IsVisible);
                // Each row is reduced to its first label and whether its background is the heading
                // colour, which tells category headings apart from numbered entries.
                var rows = list.TemplatedItems.Select(c => (((Label)((StackLayout)((ViewCell)c).View).Children[0]).Text, ((ViewCell)c).View.BackgroundColor == AppInfo.MenuHeading));
                Assert.Equal(new[] { ("Main Campus", true), ("1. Science Hall", false), ("2. Library", false), ("North Campus", true), ("3. Athletics Center", false) }, rows);
            });
            // Two rows are tapped one after the other; the test expects only the second to open a
            // page, and it checks afterwards that no Library page was ever logged.
            Phone.TapRow<CampusMapDetail>(d => d.Description == "Library");
            Phone.TapRow<CampusMapDetail>(d => d.Description == "Science Hall");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | MapPage \"Science Hall\"");
            Assert.DoesNotContain(DeviceScreen.Lines, l => l.Contains("MapPage \"Library\""));
        }

        [Fact]
        public void CampusTourShowsItsOverviewAndWalksTheStops()
        {
            Phone.StartOn();
            Phone.Menu("Campus Tour");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | TourOverviewPage \"Welcome Tour\"");

            // The found label is discarded; the call only checks that a visible label with exactly
            // this HTML exists.
            Phone.Find<HtmlLabel>(l => l.IsVisible && l.Text == "<p>A fifteen-minute walk around campus.</p>");
            Phone.Find<Label>(l => l.IsVisible && l.Text == "Tour Stops: 3");
            var map = Phone.Find<OverviewMap>();
            Phone.Run(() =>
            {
                Assert.Equal(new[] { "Admissions", "Science Hall", "The Quad" }, map.Pins.Select(p => p.Label));
                Assert.True(map.UsePolyline);
                // The route runs through the pin positions in pin order, so the polyline joins the
                // stops in sequence.
                Assert.Equal(map.Pins.Select(p => p.Position), map.RouteCoordinates);
            });
            // The Photo button replaces the map with the tour image, which is why the map is
            // expected to be hidden afterwards.
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Photo" && b.IsEnabled));
            Phone.Find<Image>(i => i.IsVisible && i.Source is UriImageSource u && u.Uri.AbsolutePath == "/m/img/tour.jpg");
            Assert.False(map.IsVisible);

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Start Tour"));
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | TourStopPage \"Admissions\"");
            var picker = Phone.Find<Picker>();
            // The picker shows numbered stop descriptions, which can differ from the page titles
            // (the third item opens "The Quad").
            Assert.Equal(new[] { "1. Admin Building", "2. Science Hall", "3. Main Quad" }, picker.Items);
            // Setting SelectedIndex on the UI thread is enough to move to the third stop without
            // tapping.
            Phone.Run(() => picker.SelectedIndex = 2);
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | TourStopPage \"The Quad\"");

            var stopMap = Phone.Find<Map>(m => m.IsVisible);
            Phone.Run(() =>
            {
                Assert.Equal("Main Quad", stopMap.Pins.Single().Label);
                // The stop map is zoomed much closer than the overview, Span(20) against Span(16).
                Assert.Equal((41.8269, -71.4022, Span(20)), (stopMap.VisibleRegion.Center.Latitude, stopMap.VisibleRegion.Center.Longitude, stopMap.VisibleRegion.LatitudeDegrees));
            });
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Details"));
            Phone.Find<HtmlLabel>(l => l.IsVisible && l.Text == "<p>The heart of campus.</p>");
            Assert.False(stopMap.IsVisible);
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Navigate"));
            // Navigate hands the stop's latitude, longitude and pin label to the external maps
            // app.
            DeviceScreen.WaitFor("[Maps] open 41.8269,-71.4022 Main Quad");
        }

        /// <summary>
        /// A null pin reaches the stop through the List view; a number reaches it through that
        /// pin's info tap.
        /// </summary>
        [Theory]
        [InlineData(null, "Science Hall")]
        [InlineData(3, "The Quad")]
        public void AStopFromTheListOrAPinsInfoOpensTheCarouselAtThatStop(int? pin, string stop)
        {
            Phone.StartOn();
            Phone.Menu("Campus Tour");
            var map = Phone.Find<OverviewMap>();
            if (pin.HasValue)
                Phone.Run(() => map.OnPinInfoClicked(pin.Value));
            else
            {
                Phone.Tap(Phone.Find<Button>(b => b.Text == "List" && b.IsEnabled));
                Phone.TapRow<CampusTourStop>(s => s.TourStopTitle == stop);
            }
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | TourStopPage \"" + stop + "\"");
        }

        [Theory]
        [InlineData("Parking Map", "MapOverviewPage", "No maps available for display")]
        [InlineData("Evening Tour", "TourOverviewPage", "Tour is currently unavailable")]
        public void AMapOrTourWithNothingInItSaysSo(string title, string page, string text)
        {
            Phone.StartOn();
            // The title is opened from the "More" submenu.
            Phone.Menu("More", title);
            // Only the last page and its title are matched, not the whole page stack.
            DeviceScreen.WaitFor($"{page} \"{title}\"");
            Phone.Find<Label>(l => l.IsVisible && l.Text == text);
        }

        [Theory]
        [InlineData("Campus Map")]
        [InlineData("Campus Tour")]
        public void WithoutThePortalTheMapAndTheTourShowANetworkError(string title)
        {
            Phone.StartOn();
            // The menu list holding the entry is found before StopPortal, so the menu itself loads
            // normally and only opening the entry meets the stopped portal.
            Phone.Find<ListView>(l => l.ItemsSource is IEnumerable e && e.OfType<MobileMenu>().Any(m => m.Title == title));
            Phone.StopPortal();
            Phone.Menu(title);
            Phone.Find<Label>(l => l.IsVisible && l.Text == "Network Error");
        }
    }
}
