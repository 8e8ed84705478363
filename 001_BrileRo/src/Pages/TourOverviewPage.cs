/*
 * Loads a campus tour overview for a menu id and builds a page that shows the tour's stops as a
 * map, a list or a photo, plus info text, a stop count and a start button. The constructor starts
 * the asynchronous load. DisplayOverviewMap fetches the data, numbers the stops from 1, calls
 * LoadTourOverviewMap to build every control, then adds only the visible sections to the page. Map
 * pins, list rows and the start button all lead to LoadTourCarousel, which pushes a carousel with
 * one TourStopPage per stop, opened at the chosen stop number. MessagingCenter messages trigger
 * unsubscribing the page's handlers when the user navigates away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mobile.Models;
using BrileRo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using BrileRo.Utilities;
using BrileRo.Renderers;
using BrileRo.Helpers;
using BrileRo.ContentViews;
using BrileRo.Classes;

namespace BrileRo.Pages
{
    /// <summary>
    /// Page for one tour, whose content is built after the fetched tour data arrives, not when the
    /// page is created.
    /// </summary>
    public class TourOverviewPage : HeaderPage
    {
        #region Private Properties

        /// <summary>
        /// Fallback map type name. When the tour gives an empty map type code, this name is looked
        /// up as a code, fails, and so falls back to itself; "" ends as MapType.Street.
        /// </summary>
        private const string MapTypeDefault = "Street";

        /// <summary>
        /// Tour data returned by the API. It is read by the layout builder, the carousel loader and
        /// the cleanup paths.
        /// </summary>
        private CampusTourOverview _cTour;
        /// <summary>
        /// Same list instance as _cTour.TourStops. It is set only when the tour has at least one
        /// stop, and it feeds the list view.
        /// </summary>
        private IList<CampusTourStop> _oTourStopList;
        /// <summary>
        /// Shared with every TourStopPage the carousel creates. It carries the launch stop number,
        /// the stop count and the title-to-number dictionary.
        /// </summary>
        private CampusTourInfo _cTourInfo;

        /// <summary>
        /// Last carousel pushed. OnPageCleanup checks it for null to decide whether the carousel
        /// also needs its cleanup message.
        /// </summary>
        private CarouselPage _carPage;

        private OverviewMap _oMap;
        /// <summary>
        /// Standard map pins added to the map's Pins collection and used, in order, as polyline
        /// points.
        /// </summary>
        private IList<Pin> _tsPins;
        /// <summary>
        /// Numbered pins handed to OverviewMap. PinNumber starts at 1 and matches the position of
        /// the stop in _oPinTourStopList.
        /// </summary>
        private IList<OverviewPin> _oPins;
        /// <summary>
        /// Stops in pin order, so a selected pin number n maps to index n - 1.
        /// </summary>
        private IList<CampusTourStop> _oPinTourStopList;

        /// <summary>
        /// Copied from the tour's IsMapVisible. When false, the button grid is hidden and no button
        /// click handlers are attached.
        /// </summary>
        private bool _useOverviewMap;

        private ListView _tsListView;
        private Button _mapOverviewButton;
        private Button _tsListViewButton;
        private Button _tourPhotoButton;
        private Button _tourStartButton;

        private Grid _mapButtonGrid;

        private Image _tourPhoto;
        /// <summary>
        /// Set when the tour has a non-empty image URL. The map and list handlers use it so the
        /// photo button is re-enabled only if there is a photo to show.
        /// </summary>
        private bool _isTourPhotoAvailable;

        private HtmlLabel _tourInfoText;

        private StackLayout _startLayout;
        private StackLayout _mapListPhotoLayout;
        private StackLayout _tsCountLayout;

        #region Map Type Properties and Methods

        /// <summary>
        /// Translates the tour's one-letter map type code into a type name. An unknown code falls
        /// back to MapTypeDefault.
        /// </summary>
        private readonly Dictionary<string, string> _mapTypeCodes = new Dictionary<string, string>
        {
            {"h", "Hybrid"}, 
            {"k", "Satellite"},
            {"m", "Street"},
            {"p", "Satellite"},
            {"r", "Street"},
            {"s", "Satellite"}
        };

        /// <summary>
        /// Translates a map type name into the Xamarin.Forms.Maps enum. A missing name falls back
        /// to MapType.Street.
        /// </summary>
        private readonly Dictionary<string, MapType> _mapTypes = new Dictionary<string, MapType>
        {
            {"Street", MapType.Street},
            {"Hybrid", MapType.Hybrid},
            {"Satellite", MapType.Satellite}
        };

        #endregion

        #endregion

        #region Constructor

        public TourOverviewPage(string menuId)
        {
            // The constructor does not await the load, so the page is shown empty and busy until
            // DisplayOverviewMap finishes and assigns content.
            DisplayOverviewMap(menuId);
        }

        #endregion

        #region Overview Map Loading Methods

        /// <summary>
        /// Async void, so exceptions are not returned to a caller. IsBusy is raised for the whole
        /// fetch-and-build sequence and cleared on both the error and the success paths.
        /// </summary>
        public async void DisplayOverviewMap(string menuId)
        {
            IsBusy = true;

            var apiResponse = await TourUtilities.GetTourOverviewAsync(menuId);

            // Only a network failure shows the error view. Other status codes continue with
            // whatever Data holds, and a null tour falls through to the "no stops" label.
            if (apiResponse.StatusCode == ApiStatusCode.NetworkFailure)
            {
                HeaderPageContent = new ErrorView(null, "Network Error", apiResponse.StatusText);
                IsBusy = false;
                return;
            }

            _cTour = apiResponse.Data;

            // Keeps the existing header text when the tour has no title.
            if (!string.IsNullOrEmpty(_cTour?.Title))
            {
                HeaderLabel = _cTour?.Title;
            }

            var mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = AppInfo.PageBackground,
                Spacing = 10,
                Padding = new Thickness(10, 20)
            };

            // Defaults the launch stop to 1, the first stop, until a pin, a list row or the start
            // button picks another.
            _cTourInfo = new CampusTourInfo {LaunchTourStopNum = 1};

            // A null tour, a null stop list or an empty one reaches the else branch.
            if (_cTour?.TourStops != null && _cTour.TourStops.Any())
            {
                _oTourStopList = _cTour.TourStops;

                _cTourInfo.TourStopCount = _cTour.TourStops.Count;

                var tsIdx = 0;
                // Numbers the stops 1, 2, 3… in list order. List rows pass TourStopNum to
                // LoadTourCarousel, which uses it as a 1-based page index.
                foreach (var tourStop in _cTour.TourStops)
                {
                    tsIdx++;
                    tourStop.TourStopNum = tsIdx;
                }

                // Must run before the checks below, because it creates _mapButtonGrid,
                // _mapListPhotoLayout, _tourInfoText, _tsCountLayout and _startLayout. Those
                // checks read IsVisible, so hidden sections are never added to mainLayout.
                LoadTourOverviewMap();

                if (_mapButtonGrid.IsVisible) mainLayout.Children.Add(_mapButtonGrid);

                if (_mapListPhotoLayout.IsVisible) mainLayout.Children.Add(_mapListPhotoLayout);

                if (_tourInfoText.IsVisible) mainLayout.Children.Add(_tourInfoText);

                if (_tsCountLayout.IsVisible) mainLayout.Children.Add(_tsCountLayout);

                if (_startLayout.IsVisible) mainLayout.Children.Add(_startLayout);
            }
            else
            {
                _cTourInfo.TourStopCount = 0;

                var tourStopLabel = new Label
                {
                    Text = Globalization.TXT_NO_TOUR_STOPS_AVAILABLE,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = 16
                };
                mainLayout.Children.Add(tourStopLabel);
            }

            // On iOS the layout goes into the HeaderPage content area. Other platforms replace the
            // whole page Content with it.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    HeaderPageContent = mainLayout;
                    break;
                default:
                    Content = mainLayout;
                    break;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Builds every section control from _cTour and wires its events. It assumes _cTour is
        /// non-null and has stops, which DisplayOverviewMap checks before calling it.
        /// </summary>
        private void LoadTourOverviewMap()
        {
            _useOverviewMap = _cTour.IsMapVisible;

            // Map/List/Photo Selection Buttons
            _mapOverviewButton = new Button {Text = Globalization.TXT_MAP, IsEnabled = false};
            // The three buttons act as tabs: the one for the view now shown is disabled. The map
            // starts active, the list is selectable, and the photo button stays disabled unless an
            // image URL exists.
            _tsListViewButton = new Button {Text = Globalization.TXT_MAP_LIST, IsEnabled = true};
            _tourPhotoButton = new Button {Text = Globalization.TXT_PHOTO, IsEnabled = false};

            _mapButtonGrid = new Grid();
            _mapButtonGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            _mapButtonGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            _mapButtonGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            _mapButtonGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});

            _mapButtonGrid.Children.Add(_mapOverviewButton, 0, 0);
            _mapButtonGrid.Children.Add(_tsListViewButton, 1, 0);
            _mapButtonGrid.Children.Add(_tourPhotoButton, 2, 0);

            // Tour Start Message
            _tourStartButton = new Button {IsEnabled = true, Text = Globalization.TXT_START_TOUR};

            var tourStartLabel = new Label
            {
                FontSize = 14,
                Text = Globalization.TXT_SWIPE_TO_CHANGE
            };

            _startLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = AppInfo.PageBackground,
                Padding = 0
            };
            _startLayout.Children.Add(_tourStartButton);
            _startLayout.Children.Add(tourStartLabel);

            // Tour Stop List
            _tsListView = new ListView
            {
                ItemsSource = _oTourStopList,
                ItemTemplate = new DataTemplate(typeof(TourStopListItemCell)),
                HasUnevenRows = true
            };

            // Any row tap opens the carousel at that stop. The handler clears the selection
            // afterwards so the same row can be tapped again.
            _tsListView.ItemSelected += OnTourStopListClicked;

            // Tour Overview Photo
            _tourPhoto = new Image
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 400,
                Aspect = Aspect.AspectFit
            };

            _isTourPhotoAvailable = false;
            // A non-empty URL enables the photo button and loads the image. Here new Uri throws if
            // the string is not an absolute URI.
            if (_cTour.ImageUrl != "")
            {
                _tourPhotoButton.IsEnabled = true;

                _isTourPhotoAvailable = true;
                // Cached images stay valid for five days (TimeSpan of 5 days, 0 hours).
                _tourPhoto.Source = new UriImageSource
                {
                    Uri = new Uri(_cTour.ImageUrl),
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(5, 0, 0, 0)
                };
            }

            if (_useOverviewMap)
            {
                // Start with overview map visible
                // Assemble pin lists based on tour overview info
                _tsPins = new List<Pin>();
                _oPins = new List<OverviewPin>();
                _oPinTourStopList = new List<CampusTourStop>();

                // Two lookups resolve the map type: code to name, then name to MapType. Each
                // lookup has its own fallback, so any unknown code yields Street.
                var mapTypeCode = _cTour.MapTypeCode == "" ? MapTypeDefault : _cTour.MapTypeCode;
                string mapTypeKey;
                var mapTypeString = _mapTypeCodes.TryGetValue(mapTypeCode, out mapTypeKey) ? mapTypeKey : MapTypeDefault;

                MapType mapType;
                var mapTypeValue = _mapTypes.TryGetValue(mapTypeString, out mapType) ? mapType : MapType.Street;

                // i is 1-based and becomes each overview pin's PinId and PinNumber. For example,
                // the third stop gets PinNumber 3, and OnMapPinInfoClicked reads index 2 for it.
                var i = 0;
                foreach (var ts in _oTourStopList)
                {
                    i++;

                    // When a stop has no street address, a text built from its latitude and
                    // longitude is used as the pin address.
                    var address = string.IsNullOrEmpty(ts.StreetAddress)
                        ? string.Format(Globalization.FMT_MAP_LAT_LONG_FOR_ADDRESS, ts.Latitude, ts.Longitude)
                        : ts.StreetAddress;

                    _tsPins.Add(new Pin
                    {
                        Address = address,
                        Position = new Position(ts.Latitude, ts.Longitude),
                        Label = ts.TourStopTitle,
                        Type = PinType.Place
                    });

                    _oPins.Add(new OverviewPin
                    {
                        Address = address,
                        Position = new Position(ts.Latitude, ts.Longitude),
                        Label = ts.TourStopTitle,
                        Type = PinType.Place,
                        PinId = i.ToString(),
                        PinNumber = i
                    });

                    _oPinTourStopList.Add(ts);
                }

                // The map gets the numbered overview pins as a property, and below the standard
                // pins through Pins.
                _oMap = new OverviewMap
                {
                    IsShowingUser = false,
                    MapType = mapTypeValue,
                    WidthRequest = 320,
                    HeightRequest = 200,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    OverviewPins = _oPins
                };

                foreach (var pin in _tsPins)
                {
                    _oMap.Pins.Add(pin);
                }

                // A route line needs at least two points. It joins the stops in list order.
                if (_cTour.ShowMarkerPath && _cTour.TourStops.Count > 1)
                {
                    _oMap.UsePolyline = true;
                    foreach (Pin pin in _tsPins)
                    {
                        _oMap.RouteCoordinates.Add(pin.Position);
                    }
                }

                // Work Around to fit overview map to tour stops
                var maxZoomValue = HelperUtilities.OnPlatform<double>(17.5, 20);
                // The tour zoom is capped at a platform-dependent maximum before being turned into
                // a span.
                var zoomValue = (_cTour.ZoomValue > maxZoomValue) ? maxZoomValue : _cTour.ZoomValue;
                // Converts a zoom level to a span in degrees by halving 360 per level. For
                // example, zoom 16 gives 360 / 65536 ≈ 0.0055°, and a cap of 17.5 gives 360 /
                // 2^17.5 ≈ 0.0019°. The span is used for both latitude and longitude around the
                // tour's centre.
                var degrees = 360 / Math.Pow(2, zoomValue);
                var tsCenter = new Position(_cTour.CenterLatitude, _cTour.CenterLongitude);

                _oMap.MoveToRegion(new MapSpan(tsCenter, degrees, degrees));

                // The map starts as the visible view, so the list is hidden until its button is
                // tapped.
                _tsListView.IsVisible = false;

                // Tab and pin handlers are attached only on this branch. OnPageCleanup detaches
                // them again.
                _mapOverviewButton.Clicked += OnMapOverviewButtonClicked;
                _tsListViewButton.Clicked += OnTourStopListViewButtonClicked;
                _tourPhotoButton.Clicked += OnPhotoButtonClicked;
                _oMap.ClickedPinInfo += OnMapPinInfoClicked;
            }
            else
            {
                // Without the map, the tabs are hidden and the list stays hidden. Only the photo
                // can appear in the shared layout, and only if one exists.
                _mapButtonGrid.IsVisible = false;

                _oMap = new OverviewMap {IsVisible = false}; // Can't be null

                _tsListView.IsVisible = false;

                if (_isTourPhotoAvailable)
                {
                    _tourPhoto.IsVisible = true;
                }
            }

            _mapListPhotoLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = 0
            };
            _mapListPhotoLayout.Children.Add(_oMap);
            _mapListPhotoLayout.Children.Add(_tsListView);
            _mapListPhotoLayout.Children.Add(_tourPhoto);

            // Hides the whole map/list/photo section when none of its three children is visible,
            // for example with no map and no photo.
            if (!_oMap.IsVisible && !_tsListView.IsVisible && !_tourPhoto.IsVisible)
                _mapListPhotoLayout.IsVisible = false;

            // Tour Info Text
            _tourInfoText = new HtmlLabel
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Start
            };

            // Info text is shown as HTML only when the tour supplies some.
            if (_cTour.InfoText != "")
            {
                _tourInfoText.Text = _cTour.InfoText;
                _tourInfoText.IsVisible = true;
            }
            else
            {
                _tourInfoText.IsVisible = false;
            }

            var tsCountLabel = new Label {FontSize = 14};

            // tsCount is int?. A null stop list makes the lifted comparison "tsCount > 0" false,
            // which hides the start controls and shows the "none" count text.
            var tsCount = _cTour.TourStops?.Count;
            if (tsCount > 0)
            {
                tsCountLabel.Text = Globalization.TXT_TOUR_STOP_COUNT + tsCount;
            }
            else
            {
                _tourStartButton.IsVisible = false;
                tourStartLabel.IsVisible = false;
                tsCountLabel.Text = Globalization.TXT_TOUR_STOP_COUNT + Globalization.TXT_TOUR_STOP_COUNT_NONE;
            }

            _tsCountLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = 0
            };
            _tsCountLayout.Children.Add(tsCountLabel);

            _tourStartButton.Clicked += OnTourStartClicked;

            // Assemble Tour Stop Dictionary
            _cTourInfo.TourStopDictionary = new Dictionary<string, int>();
            // Keys are "1. Title", "2. Title" and so on, mapped to the stop number. The numeric
            // prefix keeps keys unique even when two stops share a LocationTitle, so Add does not
            // throw on duplicate keys.
            var tourStopCounter = 0;

            if (tsCount > 0)
            {
                foreach (var tourStop in _cTour.TourStops)
                {
                    tourStopCounter++;
                    var tourStopKey = tourStopCounter + ". " + tourStop.LocationTitle;
                    _cTourInfo.TourStopDictionary.Add(tourStopKey, tourStopCounter);
                }
            }

            // Cleanup after navigating to another page in menu
            MessagingCenter.Subscribe<MsgCenterMessage>(this, "NewMenuItemRequested", sender =>
            {
                // Choosing another menu item tears down this page's handlers and subscriptions.
                OnPageCleanup(sender, null);
            });

            // Cleanup after going back to another page in menu
            MessagingCenter.Subscribe<MsgCenterMessage, string>(this, "BackTapped", (sender, arg) =>
            {
                // The argument is matched by substring for this page and by exact type name for
                // the carousel. A back tap from the carousel only broadcasts its cleanup message,
                // while a back tap naming this page runs the full cleanup.
                if (arg.IndexOf("TourOverviewPage", StringComparison.Ordinal) != -1) OnPageCleanup(sender, null);
                if (arg == "Xamarin.Forms.CarouselPage") OnCarouselPageCleanup(sender, null);
            });
        }

        #endregion

        #region Overview Map Event Handlers

        /// <summary>
        /// ItemSelected also fires with null when the selection is cleared below, so null is
        /// ignored to avoid a second launch.
        /// </summary>
        private void OnTourStopListClicked(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return;

            var tsSelected = (CampusTourStop) e.SelectedItem;
            LoadTourCarousel(tsSelected.TourStopNum);

            // Clearing the selection removes the highlight and lets the same row fire again on its
            // next tap.
            _tsListView.SelectedItem = null; // de-selects selected item row color
        }

        /// <summary>
        /// Shows the map and disables its own button so it reads as the active tab. The photo
        /// button is re-enabled only when a photo exists.
        /// </summary>
        private void OnMapOverviewButtonClicked(object sender, EventArgs e)
        {
            _oMap.IsVisible = true;
            _tsListView.IsVisible = false;
            _tourPhoto.IsVisible = false;

            _mapOverviewButton.IsEnabled = false;
            _tsListViewButton.IsEnabled = true;
            if (_isTourPhotoAvailable) _tourPhotoButton.IsEnabled = true;
        }

        /// <summary>
        /// Reachable only when a photo exists, because the photo button stays disabled otherwise.
        /// </summary>
        private void OnPhotoButtonClicked(object sender, EventArgs e)
        {
            _tourPhoto.IsVisible = true;
            _oMap.IsVisible = false;
            _tsListView.IsVisible = false;

            _tourPhotoButton.IsEnabled = false;
            _mapOverviewButton.IsEnabled = true;
            _tsListViewButton.IsEnabled = true;
        }

        private void OnTourStopListViewButtonClicked(object sender, EventArgs e)
        {
            _tsListView.IsVisible = true;
            _oMap.IsVisible = false;
            _tourPhoto.IsVisible = false;

            _tsListViewButton.IsEnabled = false;
            _mapOverviewButton.IsEnabled = true;
            if (_isTourPhotoAvailable) _tourPhotoButton.IsEnabled = true;
        }

        /// <summary>
        /// The map reports the tapped pin through SelectedPinNumber. Resetting IsPinInfoSelected
        /// clears that selection state on the map before the carousel opens.
        /// </summary>
        private void OnMapPinInfoClicked(object sender, EventArgs e)
        {
            var oMapPinNumber = _oMap.SelectedPinNumber;
            // Pin numbers are 1-based and _oPinTourStopList is in pin order, so pin n is element n
            // - 1.
            var pinInfoTourStop = _oPinTourStopList[oMapPinNumber - 1];
            _oMap.IsPinInfoSelected = false;

            LoadTourCarousel(pinInfoTourStop.TourStopNum);
        }

        /// <summary>
        /// The button is disabled and the page marked busy around the launch, which always opens at
        /// stop 1.
        /// </summary>
        private void OnTourStartClicked(object sender, EventArgs e)
        {
            _tourStartButton.IsEnabled = false;
            IsBusy = true;

            LoadTourCarousel(1);

            _tourStartButton.IsEnabled = true;
            IsBusy = false;
        }

        /// <summary>
        /// Broadcasts to the tour stop pages so they can release their own resources.
        /// </summary>
        private void OnCarouselPageCleanup(object sender, EventArgs e)
        {
            MessagingCenter.Send(new MsgCenterMessage(), "TourStopPageCleanup");
        }

        /// <summary>
        /// Detaches every handler attached in LoadTourOverviewMap and ends both MessagingCenter
        /// subscriptions. It also runs carousel cleanup when a carousel was pushed.
        /// </summary>
        private void OnPageCleanup(object sender, EventArgs e)
        {
            _mapOverviewButton.Clicked -= OnMapOverviewButtonClicked;
            _tsListViewButton.Clicked -= OnTourStopListViewButtonClicked;
            _tourPhotoButton.Clicked -= OnPhotoButtonClicked;
            _tourStartButton.Clicked -= OnTourStartClicked;
            _oMap.ClickedPinInfo -= OnMapPinInfoClicked;
            _tsListView.ItemSelected -= OnTourStopListClicked;

            if (_carPage != null) OnCarouselPageCleanup(sender, null);

            MessagingCenter.Unsubscribe<MsgCenterMessage>(this, "NewMenuItemRequested");
            MessagingCenter.Unsubscribe<MsgCenterMessage, string>(this, "BackTapped");
        }

        #endregion

        #region Tour Carousel Loading

        /// <summary>
        /// Builds a new carousel each time, with one TourStopPage per stop. All pages share
        /// _cTourInfo, and the carousel opens at the 1-based launchTourStopNum.
        /// </summary>
        private void LoadTourCarousel(int launchTourStopNum)
        {
            IsBusy = true;

            _cTourInfo.LaunchTourStopNum = launchTourStopNum;
            var stopCounter = 0;
            var tourStopPages = new CarouselPage {Title = _cTour.Title};

            foreach (var tourStop in _cTour.TourStops)
            {
                stopCounter++;
                // Renumbers the stops 1..n again, so stop numbers match carousel page positions.
                tourStop.TourStopNum = stopCounter;
                var tourstopPage = new TourStopPage(tourStop, _cTourInfo) {BindingContext = tourStop};
                tourStopPages.Children.Add(tourstopPage);
            }

            // Stop 1 is already the carousel's first page. Any larger number selects Children[n -
            // 1], so stop 3 opens page index 2.
            if (launchTourStopNum > 1)
            {
                var launchStopIndex = launchTourStopNum - 1;
                tourStopPages.CurrentPage = tourStopPages.Children[launchStopIndex];
            }

            _carPage = tourStopPages;
            // Parent must be a NavigationPage, or the cast throws. The push is not awaited, so
            // IsBusy is cleared right after it starts.
            PageUtilities.PushPageNoBackAsync((NavigationPage) Parent, tourStopPages);
            IsBusy = false;
        }

        #endregion
    }

    /// <summary>
    /// List row for one tour stop, showing its title with a right-hand caret image.
    /// </summary>
    class TourStopListItemCell : ViewCell
    {
        #region Private Fields

        private readonly StackLayout _nameLayout;
        private Label _nameLabel;
        private Image _caret;

        #endregion

        #region Constructor

        public TourStopListItemCell()
        {
            _nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16
            };
            // Binds to the stop's TourStopTitle, the same title the map pins use as their label.
            _nameLabel.SetBinding(Label.TextProperty, "TourStopTitle");
            _caret = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 20,
                Aspect = Aspect.AspectFit,
                IsVisible = false,
                Source = ImageSource.FromFile("carat_r.png")
            };

            _nameLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = 10
            };
            _nameLayout.Children.Add(_nameLabel);
            _nameLayout.Children.Add(_caret);

            View = _nameLayout;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The caret starts hidden and is shown once a binding context is assigned, so it appears
        /// only on rows bound to data.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _caret.IsVisible = true;
        }

        #endregion

    }
}
