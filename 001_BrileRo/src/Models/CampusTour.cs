using System.Collections.Generic;

namespace BrileRo.Models
{
    /// <summary>
    /// A campus tour: its stops in order, and how the overview map, photo and info text are shown.
    /// </summary>
    public class CampusTourOverview
    {
        public string Title { get; set; }
        public IList<CampusTourStop> TourStops { get; set; }
        public bool IsMapVisible { get; set; }
        public string ImageUrl { get; set; }
        public string MapTypeCode { get; set; }
        public bool ShowMarkerPath { get; set; }
        public int ZoomValue { get; set; }
        public double CenterLatitude { get; set; }
        public double CenterLongitude { get; set; }
        public string InfoText { get; set; }
    }

    /// <summary>
    /// One stop. TourStopNum is its 1-based place in the tour, numbered by the app.
    /// </summary>
    public class CampusTourStop
    {
        public int TourStopNum { get; set; }
        public string TourStopTitle { get; set; }
        public string LocationTitle { get; set; }
        public string StreetAddress { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string ImageUrl { get; set; }
        public string InfoText { get; set; }
        public string MapTypeCode { get; set; }
        public int ZoomValue { get; set; }
    }

    /// <summary>
    /// Built by the app for the stop pages: the stop to open first, the number of stops, and the
    /// stop picker's entries ("N. LocationTitle" to stop number).
    /// </summary>
    public class CampusTourInfo
    {
        public int LaunchTourStopNum { get; set; }
        public int TourStopCount { get; set; }
        public Dictionary<string, int> TourStopDictionary { get; set; }
    }
}
