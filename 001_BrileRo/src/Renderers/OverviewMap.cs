using System;
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace BrileRo.Renderers
{
    /// <summary>
    /// A map of numbered pins, optionally joined by a route line, that reports which pin's info
    /// window was tapped.
    /// </summary>
    public class OverviewMap : Map
    {
        /// <summary>
        /// The numbered pins a platform renderer draws and matches info-window taps against.
        /// </summary>
        public IList<OverviewPin> OverviewPins { get; set; } = new List<OverviewPin>();

        /// <summary>
        /// When true, RouteCoordinates are drawn as a line in their order.
        /// </summary>
        public bool UsePolyline { get; set; }

        public List<Position> RouteCoordinates { get; set; } = new List<Position>();

        /// <summary>
        /// The PinNumber of the pin whose info window was tapped last.
        /// </summary>
        public int SelectedPinNumber { get; set; }

        /// <summary>
        /// Set when a pin's info window is tapped; the handler of ClickedPinInfo clears it, and
        /// until then further taps are ignored.
        /// </summary>
        public bool IsPinInfoSelected { get; set; }

        public event EventHandler ClickedPinInfo;

        /// <summary>
        /// Called by a platform renderer when the info window of the pin with this PinNumber is
        /// tapped.
        /// </summary>
        public void OnPinInfoClicked(int pinNumber)
        {
            if (IsPinInfoSelected)
            {
                return;
            }

            SelectedPinNumber = pinNumber;
            IsPinInfoSelected = true;
            ClickedPinInfo?.Invoke(this, EventArgs.Empty);
        }
    }
}
