/*
 * Describes one campus map entry: category and text fields, a link and an image link, map type and
 * zoom settings, latitude and longitude, a street address and pin label text.
 */
using System;

namespace BrileRo.Models
{
    public class CampusMapDetail
    {
        public Guid MapEntryId { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string PlaceText { get; set; }
        public string InfoText { get; set; }
        public string ImageUrl { get; set; }
        public string MapTypeCode { get; set; }
        public int ZoomValue { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string StreetAddress { get; set; }
        public string PinLabel { get; set; }
        public string NumberedDesc { get; set; }
    }
}
