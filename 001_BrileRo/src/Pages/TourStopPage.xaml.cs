/*
 * Shows one campus tour stop as either a map with a pin or a photo with info text, and lets the
 * user jump to another stop or open the device maps app for directions. The constructor fills the
 * stop picker from the tour's stop dictionary, loads the photo and text, centres the map through
 * DisplayTourStop, and then wires up the button and picker handlers. The map and details buttons
 * switch which view is visible, and each disables itself while its view is showing. A
 * "TourStopPageCleanup" message runs OnPageCleanup, which detaches the four handlers the
 * constructor attached and then drops the subscription itself.
 */
using BrileRo.Classes;
using BrileRo.Models;
using BrileRo.Utilities;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MapSpan = Xamarin.Forms.Maps.MapSpan;
using MapType = Xamarin.Forms.Maps.MapType;
using Pin = Xamarin.Forms.Maps.Pin;
using PinType = Xamarin.Forms.Maps.PinType;
using Position = Xamarin.Forms.Maps.Position;

namespace BrileRo.Pages
{
    public partial class TourStopPage : HeaderPage
    {
        #region Instance Variables
        private readonly CampusTourStop _tourStop;
        private const string MapTypeDefault = "Street";
        /// <summary>
        /// Two-step lookup from stop data to map type: a code maps to a name, and the name maps to
        /// a MapType.
        /// </summary>
        private readonly Dictionary<string, string> _mapTypeCodes = new Dictionary<string, string> { { "r", "Street" }, { "s", "Satellite" } };
        private readonly Dictionary<string, MapType> _mapTypes = new Dictionary<string, MapType> { { "Street", MapType.Street }, { "Satellite", MapType.Satellite } };
        /// <summary>
        /// Latitude and longitude span of the map region, in degrees, derived from the zoom level
        /// in DisplayTourStop.
        /// </summary>
        private double _lldegrees;
        #endregion

        public TourStopPage(CampusTourStop ts, CampusTourInfo cTourInfo)
        {
            InitializeComponent();
            IsBusy = true;
            _tourStop = ts;

            // create the tourStop page picker
            var tourStopDictionary = cTourInfo.TourStopDictionary;
            HeaderLabel = _tourStop.TourStopTitle;
            foreach (var item in tourStopDictionary)
            {
                // Items follow the dictionary's enumeration order, and OnSelectedIndexChanged uses
                // the chosen index directly on the parent carousel's children, so the two orders
                // must match.
                TourStopPicker.Items.Add(item.Key);
            }
            // Starting with no selection lets a choice of any stop, including the first one, raise
            // SelectedIndexChanged.
            TourStopPicker.SelectedIndex = -1;
            // On iOS the selection is reported only when the user finishes with the picker, not
            // while scrolling.
            TourStopPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            TourStopPicker.SelectedIndexChanged += OnSelectedIndexChanged;

            // Load the img data
            if (_tourStop.ImageUrl != "") { TourStopPhoto.Source = new UriImageSource { Uri = new Uri(_tourStop.ImageUrl), CachingEnabled = true, CacheValidity = new TimeSpan(5, 0, 0, 0) }; }

            // Load the info text
            TourStopInfoText.IsVisible = false;
            // Text is loaded while hidden; OnDetailsClicked shows it only if it is non-empty.
            if (_tourStop.InfoText != "") { TourStopInfoText.Text = _tourStop.InfoText; }

            DisplayTourStop();

            // subscribes to Xamarin Forms button clicked event
            TourStopDetailsButton.Clicked += OnDetailsClicked;
            TourStopMapButton.Clicked += OnMapClicked;
            TourStopNavButton.Clicked += OnNavClicked;

            // subscribes to msgcenter event
            MessagingCenter.Subscribe<MsgCenterMessage>(this, "TourStopPageCleanup", (sender) => OnPageCleanup(sender, null));
            IsBusy = false;
        }

        #region Page Methods
        /// <summary>
        /// Display the Tour Stop Map and info
        /// </summary>
        public void DisplayTourStop()
        {
            var pos = new Position(_tourStop.Latitude, _tourStop.Longitude);
            var mapTypeCode = _tourStop.MapTypeCode == "" ? MapTypeDefault : _tourStop.MapTypeCode;
            // Unknown or empty codes fall back to "Street", so the _mapTypes lookup below always
            // finds its key: "s" gives Satellite, while "" or "x" gives Street.
            var mapTypeString = _mapTypeCodes.ContainsKey(mapTypeCode) ? _mapTypeCodes[mapTypeCode] : MapTypeDefault;
            var mapType = _mapTypes[mapTypeString];
            TourStopMap.MapType = mapType;

            var pin = new Pin
            {
                Type = PinType.Place,
                Position = pos,
                Label = _tourStop.LocationTitle,
                Address = _tourStop.StreetAddress
            };
            TourStopMap.Pins.Add(pin);

            const double maxZoom = 17.5;

            // The zoom cap is 17.5 or 20.0, as chosen per platform by HelperUtilities.OnPlatform;
            // a larger stop zoom is clamped to it.
            var zoom = HelperUtilities.OnPlatform(maxZoom, 20.0);
            var zoomValue = _tourStop.ZoomValue > zoom ? zoom : _tourStop.ZoomValue;
            // Each zoom level halves the span: zoom 16 gives 360/65536, about 0.0055 degrees, and
            // 17.5 gives about 0.0019.
            _lldegrees = 360 / Math.Pow(2, zoomValue);
            // When called from the constructor, Pins[0] is the pin added just above.
            TourStopMap.MoveToRegion(new MapSpan(TourStopMap.Pins[0].Position, _lldegrees, _lldegrees));
        }

        /// <summary>
        /// Display the photo and info text on the page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDetailsClicked(object sender, EventArgs e)
        {
            TourStopMapButton.IsEnabled = true;
            TourStopDetailsButton.IsEnabled = false;
            TourStopMap.IsVisible = false;
            TourStopPhoto.IsVisible = _tourStop.ImageUrl != "";
            TourStopInfoText.IsVisible = !string.IsNullOrEmpty(TourStopInfoText.Text);
        }

        /// <summary>
        /// Display the map on the page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMapClicked(object sender, EventArgs e)
        {
            TourStopMapButton.IsEnabled = false;
            TourStopDetailsButton.IsEnabled = true;
            TourStopPhoto.IsVisible = false;
            TourStopMap.IsVisible = true;
            TourStopInfoText.IsVisible = false;
        }

        /// <summary>
        /// Launch the maps app and provide guidance to this location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnNavClicked(object sender, EventArgs e)
        {
            var location = new Location(_tourStop.Latitude, _tourStop.Longitude);
            var options = new MapsLaunchOptions { Name = _tourStop.LocationTitle };

            // Hands off to the platform maps app, with the stop's location labelled by its title.
            await Maps.OpenAsync(location, options);
        }

        /// <summary>
        /// go directly to the item on the carousel page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            var ndx = TourStopPicker.SelectedIndex;
            // Resetting the index to -1 below raises this event again, and this return ignores
            // that second call.
            if (ndx == -1) { return; }
            // Requires the page to sit directly inside a CarouselPage; its child at the same index
            // becomes current.
            var carouselPage = (CarouselPage)Parent;
            carouselPage.CurrentPage = carouselPage.Children[ndx];
            TourStopPicker.SelectedIndex = -1;
        }

        /// <summary>
        /// General resource cleanup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageCleanup(object sender, EventArgs e)
        {
            TourStopDetailsButton.Clicked -= OnDetailsClicked;
            TourStopMapButton.Clicked -= OnMapClicked;
            TourStopNavButton.Clicked -= OnNavClicked;
            TourStopPicker.SelectedIndexChanged -= OnSelectedIndexChanged;

            // Uses the same message key as the constructor's subscription.
            MessagingCenter.Unsubscribe<MsgCenterMessage>(this, "TourStopPageCleanup");
        }
        #endregion
    }
}
