using System.Collections.Generic;

namespace BrileRo.Models
{
    /// <summary>
    /// The map entries of a campus map menu item and how the overview map shows them. The map
    /// appears only when IsVisible is set; otherwise only the list is shown.
    /// </summary>
    public class CampusMapOverview
    {
        public IList<CampusMapDetail> Maps { get; set; }
        public bool IsVisible { get; set; }
        public string MapTypeCode { get; set; }
        public int ZoomValue { get; set; }
        public double CenterLatitude { get; set; }
        public double CenterLongitude { get; set; }
    }
}
