/*
 * Holds one announcement: its author, title fields, body text, an anonymity flag and the start and
 * end dates that bound it.
 */
using System;

namespace BrileRo.Models
{
    public class Announcement
    {
        public Guid AnnId { get; set; }
        public Person Author { get; set; }
        public string Title { get; set; }
        public string TitleText { get; set; }
        public string Details { get; set; }
        public bool IsAnonymous { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
