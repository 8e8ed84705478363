/*
 * Models a calendar event with its timing, recurrence rule and owning Calendar, and derives
 * display strings from it. StrippedTitle removes HTML from the title. The start and end labels
 * compare the local dates of StartTime and EndTime with today to pick a time, a word or nothing.
 */
using System;
using BrileRo.Utilities;

namespace BrileRo.Models
{
    public class CalendarEvent
    {
        public CalendarEvent() //constructor
        {
            // A new event recurs at an interval of one unless a caller sets another value.
            this.RecurrenceInterval = 1;
        }
        
        public Guid? Id { get; set; }
        public Guid? CwkPortletId { get; set; }
        public Guid? AssignmentId { get; set; }
        public CalendarEventType? EventType { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Recomputed from Title on every read, so it always follows the current Title.
        /// </summary>
        public string StrippedTitle => HelperUtilities.StripHTML(Title);

        public string Description { get; set; }
        public string Location { get; set; }
        public DateTime DisplayDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime StartTime { get; set; }

        public string StartTimeString
        {
            get
            {
                var startString = "";
                var endString = "";
                // MinValue stands for no start time and yields an empty string, and ToLocalTime
                // treats Unspecified kinds as UTC. For example, an event that started yesterday
                // and ends tomorrow gives "ongoing", one that started yesterday and ends today
                // gives "until", and one starting today at 09:00 gives the culture's short time,
                // such as "9:00 AM".
                if (StartTime != DateTime.MinValue)
                {
                    if (StartTime.ToLocalTime().Date < DateTime.Today)
                    {
                        if (EndTime.ToLocalTime().Date > DateTime.Today)
                        {
                            endString = "ongoing";
                        }
                        else
                        {
                            endString = "until";
                        }
                    }
                    else
                    {
                        startString = StartTime.ToLocalTime().ToString("t");
                    }
                }

                return startString + endString;
            }
        }

        public DateTime EndDate { get; set; }
        public DateTime EndTime { get; set; }

        public string EndTimeString
        {
            get
            {
                var startString = "";
                var endString = "";
                // Empty when there is no end time or when it equals StartTime. For example, an
                // event that starts today and ends tomorrow gives "continuing", one that started
                // yesterday and ends tomorrow gives "" while StartTimeString shows "ongoing", and
                // one ending today gives the short time.
                if (EndTime != DateTime.MinValue && EndTime != StartTime)
                {
                    if (EndTime.ToLocalTime().Date > DateTime.Today)
                    {
                        if (StartTime.ToLocalTime().Date < DateTime.Today)
                        {
                            endString = "";
                        }
                        else
                        {
                            endString = "continuing";
                        }
                    }
                    else
                    {
                        endString = EndTime.ToLocalTime().ToString("t");
                    }
                }

                return startString + endString;
            }
        }

        public bool IsAllDay { get; set; }
        public bool? IsRecurring { get; set; }
        public virtual Guid? RecurrenceParentId { get; set; }
        public virtual DateTime RecurrenceEndDate { get; set; }
        public virtual string RecurrenceFrequency { get; set; }
        public virtual int RecurrenceInterval { get; set; }
        public virtual string RecurrenceOffsets { get; set; }
        public virtual string RecurrenceWeekdays { get; set; }
        public virtual string RecurrenceMonths { get; set; }
        public virtual int RecurrenceOccurrenceLimit { get; set; }
        public Calendar Calendar { get; set; }
        public bool EditSeries { get; set; }

    }

    public class Calendar
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
