/*
 * Shows the campus map entries fetched for a menu id. When the service marks the overview visible,
 * it also shows an OverviewMap with one numbered pin per non-header entry and two buttons that
 * switch between map and list. DisplayOverviewMap loads the data; LoadOverviewMap then numbers the
 * entries, builds the list, buttons and map, and wires the handlers. Tapping a list row that has a
 * Url, or a pin's info, pushes a MapPage for that entry. Entries whose Category equals Description
 * act as headers: no number, no pin, header-styled cell. OnPageCleanup detaches everything when
 * either subscribed MessagingCenter message arrives.
 */
using BrileRo.Classes;
using BrileRo.ContentViews;
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Renderers;
using BrileRo.Utilities;
using mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace BrileRo.Pages
{
    public class MapOverviewPage : HeaderPage
    {
        private OverviewMap _oMap;
        /// <summary>
        /// _mapPins, _oPins and _oPinDetails are filled in the same loop, so index n-1 in each
        /// refers to the entry with pin number n.
        /// </summary>
        private IList<Pin> _mapPins;
        private IList<OverviewPin> _oPins;
        private IList<CampusMapDetail> _oPinDetails;
        private CampusMapOverview _oMapInfo;
        /// <summary>
        /// Same list as _oMapInfo.Maps; NumberedDesc is written into its entries in place, and the
        /// list cells bind to it.
        /// </summary>
        private IList<CampusMapDetail> _oMapList;
        /// <summary>
        /// Copied from _oMapInfo.IsVisible; chooses between map-plus-list mode and list-only mode.
        /// </summary>
        private bool _useOverviewMap;
        private ListView _mapListView;
        private Button _mapOverviewButton;
        private Button _mapListViewButton;
        private Grid _mapButtonGrid;
        private const string MapTypeDefault = "Street";

        /// <summary>
        /// Turns the service's short MapTypeCode into a type name; unknown codes fall back to
        /// MapTypeDefault.
        /// </summary>
        private readonly Dictionary<string, string> _mapTypeCodes = new Dictionary<string, string> {
            {"h", "Hybrid"},
            {"k", "Satellite"},
            {"m", "Street"},
            {"p", "Satellite"},
            {"r", "Street"},
            {"s", "Satellite"}
        };

        /// <summary>
        /// Turns a type name into a Xamarin.Forms.Maps MapType; a missing name falls back to
        /// Street.
        /// </summary>
        private readonly Dictionary<string, MapType> _mapTypes = new Dictionary<string, MapType> {
            {"Street", MapType.Street},
            {"Hybrid", MapType.Hybrid},
            {"Satellite", MapType.Satellite}
        };

        public MapOverviewPage(string menuId)
        {
            DisplayOverviewMap(menuId);
        }

        /// <summary>
        /// Runs from the constructor without being awaited, so the page exists before the response
        /// arrives; IsBusy is true while loading.
        /// </summary>
        public async void DisplayOverviewMap(string menuId)
        {
            IsBusy = true;

            // get the overview information provided by the service
            var mapResponse = await MapUtilities.GetMapOverviewAsync(menuId);
            // A network failure replaces the content with an ErrorView and stops; any other status
            // goes on to use mapResponse.Data.
            if (mapResponse.StatusCode == ApiStatusCode.NetworkFailure)
            {
                HeaderPageContent = new ErrorView(null, "Network Error", mapResponse.StatusText);
                IsBusy = false;
                return;
            }

            _oMapInfo = mapResponse.Data;

            var viewLayout = new StackLayout
            {
                Spacing = 5,
                Padding = 10,
                BackgroundColor = AppInfo.PageBackground,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // LoadOverviewMap must run before these Children.Add calls because it creates
            // _mapButtonGrid, _oMap and _mapListView; in list-only mode the grid and map are
            // invisible and left out.
            if (_oMapInfo.Maps.Any())
            {
                _oMapList = _oMapInfo.Maps;
                LoadOverviewMap();
                if (_mapButtonGrid.IsVisible) viewLayout.Children.Add(_mapButtonGrid);
                if (_oMap.IsVisible) viewLayout.Children.Add(_oMap);
                viewLayout.Children.Add(_mapListView);
            }
            else
            {
                var label = new Label { Text = Globalization.TXT_NO_MAPS_AVAILABLE, HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 16};
                viewLayout.Children.Add(label);
            }

            // On iOS the layout goes into HeaderPageContent; on other platforms it replaces the
            // page Content directly.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    HeaderPageContent = viewLayout;
                    break;
                default:
                    Content = viewLayout;
                    break;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Builds all views from _oMapList and _oMapInfo, so both must already be set, as
        /// DisplayOverviewMap does just before calling it.
        /// </summary>
        private void LoadOverviewMap()
        {
            // check to see if we need to display the overview map (otherwise, we'll just use the list)
            _useOverviewMap = _oMapInfo.IsVisible;

            // need an initial sorting number for the map list view
            var pinNumber = 0;

            foreach (var campusMapDetail in _oMapList)
            {
                // largely, category and description will be the same; however, if the LOCATION service returns a primary
                // campus map, the map will have a description different from its category
                if (_useOverviewMap && campusMapDetail.Category != campusMapDetail.Description)
                {
                    pinNumber++;
                    campusMapDetail.NumberedDesc = pinNumber + ". " + campusMapDetail.Description;
                }
                else
                {
                    campusMapDetail.NumberedDesc = campusMapDetail.Description;
                }
            }

            // The list is created in both modes; its cells bind to the NumberedDesc set above.
            _mapListView = new ListView { ItemsSource = _oMapList, ItemTemplate = new DataTemplate(typeof(MapListItemCell)), HasUnevenRows = true };
            _mapListView.ItemSelected += OnMapListClicked;
            // The overview button starts disabled because in map mode the map is shown first; the
            // buttons are only given handlers in map mode.
            _mapOverviewButton = new Button { Text = Globalization.TXT_MAP_OVERVIEW, IsEnabled = false };
            _mapListViewButton = new Button { Text = Globalization.TXT_MAP_LIST, IsEnabled = true };

            _mapButtonGrid = new Grid ()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };
            _mapButtonGrid.Children.Add(_mapOverviewButton, 0, 0);
            _mapButtonGrid.Children.Add(_mapListViewButton, 1, 0);

            if (_useOverviewMap)
            {
                // instantiate variables required to determine map 
                _mapPins = new List<Pin>();
                _oPins = new List<OverviewPin>();
                _oPinDetails = new List<CampusMapDetail>();

                // determine the map type to use
                string shortType = _oMapInfo.MapTypeCode == "" ? MapTypeDefault : _oMapInfo.MapTypeCode;

                string mapType;
                if (!(_mapTypeCodes.TryGetValue(shortType, out mapType))) mapType = MapTypeDefault;

                MapType type;
                if (!(_mapTypes.TryGetValue(mapType, out type))) type = MapType.Street;

                // begin the pin numbering as 1
                pinNumber = 0;

                // loop through the menu map overview item
                foreach (var campusMapDetail in _oMapList)
                {
                    // leave out the secondary campus maps, because they duplicate the primary campus map in these cases:
                    // the overview map is same as the primary campus map with no pin; the service response were to include
                    // a primary campus map with a pin, and then this if-statement does not hide the secondary map pin
                    if (campusMapDetail.Category == campusMapDetail.Description) continue;

                    pinNumber++;
                    // When an entry has no street address, its latitude and longitude, formatted
                    // with FMT_MAP_LAT_LONG_FOR_ADDRESS, serve as the pin address.
                    var address = string.IsNullOrEmpty(campusMapDetail.StreetAddress) ? string.Format(Globalization.FMT_MAP_LAT_LONG_FOR_ADDRESS, campusMapDetail.Latitude, campusMapDetail.Longitude) : campusMapDetail.StreetAddress;

                    // Each entry yields a standard Pin for the map's Pins collection and an
                    // OverviewPin that carries its number, both with the same address, position
                    // and label.
                    _mapPins.Add( new Pin {
                        Address = address,
                        Position = new Position(campusMapDetail.Latitude, campusMapDetail.Longitude),
                        Label = campusMapDetail.NumberedDesc,
                        Type = PinType.Place
                    });

                    _oPins.Add(new OverviewPin
                    {
                        Address = address,
                        Position = new Position(campusMapDetail.Latitude, campusMapDetail.Longitude),
                        Label = campusMapDetail.NumberedDesc,
                        Type = PinType.Place,
                        PinId = pinNumber.ToString(),
                        PinNumber = pinNumber
                    });

                    // Stored in pin order so OnMapPinInfoClicked can look the entry up by pin
                    // number minus one.
                    _oPinDetails.Add(campusMapDetail);
                }

                // create the custom map
                _oMap = new OverviewMap
                {
                    IsShowingUser = false,
                    MapType = type,
                    WidthRequest = 320,
                    HeightRequest = 200,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    OverviewPins = _oPins
                };

                // add the pins to the map
                foreach (Pin t in _mapPins)
                {
                    _oMap.Pins.Add(t);
                }

                // Caps the service zoom at a platform-dependent maximum from
                // HelperUtilities.OnPlatform.
                var maxZoomAllowed = HelperUtilities.OnPlatform(17.5, 20);
                var zoomVal = _oMapInfo.ZoomValue > maxZoomAllowed ? maxZoomAllowed : _oMapInfo.ZoomValue;
                // Turns the zoom level into a span in degrees by halving 360 per level and uses it
                // for both latitude and longitude: zoom 10 gives 360/1024 ≈ 0.35 degrees, zoom 15
                // about 0.011.
                var lngProj = 360 / Math.Pow(2, zoomVal);
                var position = new Position(_oMapInfo.CenterLatitude, _oMapInfo.CenterLongitude);
                _oMap.MoveToRegion(new MapSpan(position, lngProj, lngProj));

                // hide the list to show the custom map instead
                _mapListView.IsVisible = false;

                // The toggle buttons and pin-info clicks are wired only in map mode; OnPageCleanup
                // removes them.
                _mapOverviewButton.Clicked += OnMapOverviewButtonClicked;
                _mapListViewButton.Clicked += OnMapListViewButtonClicked;

                _oMap.ClickedPinInfo += OnMapPinInfoClicked;
            }
            else
            {
                // A hidden placeholder OverviewMap keeps _oMap non-null, so the visibility check
                // in DisplayOverviewMap and the unsubscribe in OnPageCleanup still work in
                // list-only mode.
                _mapButtonGrid.IsVisible = false;
                _oMap = new OverviewMap { IsVisible = false };
                // show the list because a custom map was not required
                _mapListView.IsVisible = true;
            }

            // MessagingCenter Subscribers
            MessagingCenter.Subscribe<MsgCenterMessage>(this, "NewMenuItemRequested", sender => { OnPageCleanup(sender, null); });
            // Cleanup runs when a new menu item is requested, or when BackTapped carries a string
            // containing "MapOverviewPage". These subscriptions exist only once at least one map
            // entry has loaded.
            MessagingCenter.Subscribe<MsgCenterMessage, string>(this, "BackTapped", (sender, arg) => { if (arg.IndexOf("MapOverviewPage", StringComparison.Ordinal) != -1) { OnPageCleanup(sender, null); } });
        }

        private void OnMapListClicked(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end raises ItemSelected again with null, which this
            // check ignores.
            if (e.SelectedItem == null) return;

            var item = (CampusMapDetail)e.SelectedItem;
            // Entries with no Url do not navigate, and their row stays selected.
            if (String.IsNullOrEmpty(item.Url)) return;

            // The cast needs this page's Parent to be a NavigationPage; the push is not awaited.
            PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, new MapPage(item));
            _mapListView.SelectedItem = null;
        }

        /// <summary>
        /// Switches to the list; each button is disabled while its own view is showing.
        /// </summary>
        private void OnMapListViewButtonClicked(object sender, EventArgs e)
        {
            _oMap.IsVisible = false;
            _mapListView.IsVisible = true;
            _mapOverviewButton.IsEnabled = true;
            _mapListViewButton.IsEnabled = false;
        }

        private void OnMapOverviewButtonClicked(object sender, EventArgs e)
        {
            _oMap.IsVisible = true;
            _mapListView.IsVisible = false;
            _mapOverviewButton.IsEnabled = false;
            _mapListViewButton.IsEnabled = true;
        }

        /// <summary>
        /// SelectedPinNumber counts from 1, like PinNumber, so pin 3 maps to _oPinDetails[2].
        /// </summary>
        private void OnMapPinInfoClicked(object sender, EventArgs e)
        {
            var number = _oMap.SelectedPinNumber;
            var item = _oPinDetails[(number - 1)];

            // Clears the map's selection flag before navigating to the MapPage.
            _oMap.IsPinInfoSelected = false;
            PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, new MapPage(item));
        }

        /// <summary>
        /// Detaches every handler and both MessagingCenter subscriptions; it relies on
        /// LoadOverviewMap having created the buttons, list and map.
        /// </summary>
        private void OnPageCleanup(object sender, EventArgs e)
        {
            _mapOverviewButton.Clicked -= OnMapOverviewButtonClicked;
            _mapListViewButton.Clicked -= OnMapListViewButtonClicked;
            _mapListView.ItemSelected -= OnMapListClicked;
            _oMap.ClickedPinInfo -= OnMapPinInfoClicked;
            MessagingCenter.Unsubscribe<MsgCenterMessage>(this, "NewMenuItemRequested");
            MessagingCenter.Unsubscribe<MsgCenterMessage, string>(this, "BackTapped");
        }
    }

    /// <summary>
    /// List row for a CampusMapDetail: a label bound to NumberedDesc and a right-caret image shown
    /// only on non-header rows.
    /// </summary>
    internal class MapListItemCell : ViewCell
    {
        readonly StackLayout _nameLayout;
        Label _nameLabel;
        Image _caret;

        public MapListItemCell()
        {
            _nameLabel = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 16 };
            _nameLabel.SetBinding(Label.TextProperty, "NumberedDesc");
            _caret = new Image { HorizontalOptions = LayoutOptions.End, Source = ImageSource.FromFile("carat_r.png") };
            _caret.HeightRequest = 20;
            _caret.Aspect = Aspect.AspectFit;
            _caret.IsVisible = false;

            _nameLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children = { _nameLabel, _caret }
            };

            View = _nameLayout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The cast relies on every row being a CampusMapDetail, since the ListView's
            // ItemsSource is _oMapList.
            var item = (CampusMapDetail)BindingContext;

            // Header rows get the MenuHeading color, smaller text and a fixed height from
            // HelperUtilities.OnPlatform.
            if (item.Category == item.Description)
            {
                // this is a header cell
                _nameLayout.Padding = new Thickness(8, 2, 0, 2);
                _nameLayout.BackgroundColor = AppInfo.MenuHeading;
                _nameLayout.Padding = new Thickness(8, 2, 0, 2);
                _nameLabel.FontSize = 14;
                Height = HelperUtilities.OnPlatform(24, 26);
            }
            else
            {
                // this is a body cell of a category
                _caret.IsVisible = true;
            }
        }
    }
}
