using BrileRo.ContentViews;
using BrileRo.Models;

namespace BrileRo.Pages
{
    public class CalendarPage : HeaderPage
    {
        // The events of the calendar menu item
        public CalendarPage(MobileMenu menuItem) : base(new HeaderPageParms { ScrollEnabled = false })
        {
            HeaderPageContent = new CalendarView(menuItem);
        }

        // Display a single event
        public CalendarPage(CalendarEvent calEvent)
        {
            HeaderPageContent = new CalendarView(calEvent);
        }
    }
}
