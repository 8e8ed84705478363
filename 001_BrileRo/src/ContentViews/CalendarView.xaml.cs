/*
 * Shows calendar events in a Xamarin.Forms view, either fetched from the API for a menu item or
 * passed in directly as one event or a list. Fetched data flows from DisplayView to DisplayList,
 * which chooses one of three layouts: the empty message (NoCalLayout), the single-event detail
 * (OneCalScroll/OneCalLayout, filled by DisplayEvent) or CalListView. It chooses by switching
 * their visibility. Dashboard mode drops events that have already ended and caps the list at four
 * rows plus a "more" row. Tapping the detail layout or a list row pushes a CalendarPage or, for
 * assignments, a WebViewPage onto the enclosing NavigationPage.
 */
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Pages;
using BrileRo.Utilities;
using mobile.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRo.ContentViews
{
    /// <summary>
    /// Displays a single calendar event or a list of calendar events, optionally limited for the dashboard.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarView : ContentView
    {
        /// <summary>
        /// Set only by the two-argument constructor. When true, DisplayList drops past events and
        /// trims the list, and DisplayEvent skips the started/ending notes.
        /// </summary>
        private bool _isDashboard;
        /// <summary>
        /// Null when the view is built from an event or a list. Otherwise it supplies the content
        /// location to fetch, the menu ID for coursework URLs and the fallback CalendarPage.
        /// </summary>
        private MobileMenu _menuItem;

        public CalendarView(MobileMenu menuItem)
        {
            InitializeComponent();
            _menuItem = menuItem;
            DisplayView(_menuItem.ContentLocation);
        }

        public CalendarView(MobileMenu menuItem, bool isDashboard)
        {
            InitializeComponent();
            _menuItem = menuItem;
            // Assigned before DisplayView is called so that DisplayList sees dashboard mode when
            // the fetched list arrives.
            _isDashboard = isDashboard;
            DisplayView(_menuItem.ContentLocation);
        }

        /// <summary>
        /// Leaves _menuItem null and _isDashboard false, so the event is shown with its
        /// started/ending notes and no fetch happens.
        /// </summary>
        public CalendarView(CalendarEvent calEvent)
        {
            InitializeComponent();
            DisplayEvent(calEvent);
        }

        /// <summary>
        /// The list is shown unfiltered and uncapped, because _isDashboard stays false here.
        /// </summary>
        public CalendarView(List<CalendarEvent> calEventList)
        {
            InitializeComponent();
            DisplayList(calEventList);
        }

        /// <summary>
        /// Being async void, this returns to the constructor at the first await; the layout fills
        /// in later when the response arrives, and callers cannot observe failures.
        /// </summary>
        public async void DisplayView(string contentLocation)
        {
            var calResponse = await APIUtilities.GetCalendarEventsListAsync(contentLocation);
            switch (calResponse.StatusCode)
            {
                // NoDataReturned is handled like Success, so DisplayList decides from the returned
                // list whether to show the empty layout.
                case ApiStatusCode.Success:
                case ApiStatusCode.NoDataReturned:
                    DisplayList((List<CalendarEvent>)calResponse.Data);
                    break;
                case ApiStatusCode.NetworkFailure:
                    // A network failure replaces the whole Content with an ErrorView, so the XAML
                    // layout is no longer shown.
                    Content = new ErrorView(null, "Network Error", calResponse.StatusText);
                    break;
                default:
                    // Any other status reuses the empty layout, but with an error message in place
                    // of its normal text.
                    CalMsg.Text = "Error retrieving calendar events";
                    NoCalLayout.IsVisible = true;
                    OneCalScroll.IsVisible = false;
                    OneCalLayout.IsVisible = false;
                    CalListView.IsVisible = false;
                    break;
            }
        }

        public void DisplayList(List<CalendarEvent> calEventList)
        {
            DateString.Text = DateTime.Today.ToString("D");
            var calEvents = calEventList;
            if (_isDashboard)
            {
                // Keeps only events whose end, in local time, is still ahead. An event ending at
                // 09:00 is dropped when viewed at 10:00, while one ending at 11:00 stays.
                calEvents = calEventList.Where(c => c.EndTime.ToLocalTime() > DateTime.Now).ToList();
            }
            if (!calEvents.Any())
            {
                NoCalLayout.IsVisible = true;
                OneCalScroll.IsVisible = false;
                OneCalLayout.IsVisible = false;
                CalListView.IsVisible = false;
                return;
            }
            // Exactly one remaining event skips the list and goes straight to the detail layout.
            if (calEvents.Count == 1)
            {
                DisplayEvent(calEvents.FirstOrDefault());
                return;
            }
            NoCalLayout.IsVisible = false;
            OneCalScroll.IsVisible = false;
            OneCalLayout.IsVisible = false;
            CalListView.IsVisible = true;
            // With six upcoming events on the dashboard, the first four are kept and a placeholder
            // titled with the "more" text is appended, giving five rows. Its Guid.Empty Id later
            // routes a tap to the full calendar for the menu item.
            if (_isDashboard && calEvents.Count() > 4) {
                calEvents = calEvents.Take(4).ToList();
                calEvents.Add(new CalendarEvent
                {
                    Title = Globalization.TXT_DISPLAY_MORE,
                    Id = Guid.Empty
                });
                CalListView.ItemsSource = calEvents;
            }
            else {
                CalListView.ItemsSource = calEvents;
            }
            // List taps are handled by OnCalendarListClicked, which navigates and then clears the
            // selection.
            CalListView.ItemSelected += OnCalendarListClicked;
        }

        /// <summary>
        /// Fills the single-event layout and hides the others. Any exception in the try block is
        /// posted through APIUtilities.PostError rather than thrown, leaving any later fields
        /// unset.
        /// </summary>
        public void DisplayEvent(CalendarEvent calEvent)
        {
            NoCalLayout.IsVisible = false;
            OneCalScroll.IsVisible = true;
            OneCalLayout.IsVisible = true;
            CalListView.IsVisible = false;
            try
            {
                DateString.Text = DateTime.Today.ToString("D");
                StartTimeString.Text = calEvent.StartTimeString;
                EndTimeString.Text = calEvent.EndTimeString;
                // The title is rendered as HTML wrapped in a strong tag, so it appears bold.
                TitleWebview.Text = "<strong>" + calEvent.Title + "</strong>";
                if (string.IsNullOrEmpty(calEvent.Location))
                {
                    Location.IsVisible = false;
                }
                else
                {
                    Location.Text = calEvent.Location;
                }
                // IsRecurring is nullable, and null is treated as not recurring.
                if (calEvent.IsRecurring != null && (bool)calEvent.IsRecurring)
                {
                    Recurrs.Text = GetRecurrenceMessage(calEvent);
                }
                else
                {
                    Recurrs.IsVisible = false;
                }
                if (calEvent.Calendar != null)
                {
                    CalName.Text = calEvent.Calendar.Name;
                    CalName.IsVisible = true;
                }
                else
                {
                    CalName.IsVisible = false;
                }
                HtmlContent.Text = calEvent.Description;
                if (!_isDashboard)
                {
                    // Adds a gray "started" note when the event began before today. The MinValue
                    // check skips events with no start time set.
                    if (calEvent.StartTime != DateTime.MinValue && calEvent.StartTime.ToLocalTime().Date < DateTime.Today.Date)
                    {
                        DetailColumn.Children.Add(new Label
                        {
                            Text = string.Format(Globalization.TXT_STARTED_STRING, calEvent.StartDate.ToString("d"), calEvent.StartTime.ToLocalTime().ToString("t")),
                            FontSize = 12,
                            TextColor = Color.Gray
                        });
                    }
                    // Adds an "ending" note for events that run past today. The requirement that
                    // EndTime differ from StartTime keeps zero-length events from getting this
                    // note.
                    if (calEvent.EndTime != DateTime.MinValue && calEvent.EndTime.ToLocalTime().Date > DateTime.Today.Date && calEvent.EndTime != calEvent.StartTime)
                    {
                        DetailColumn.Children.Add(new Label
                        {
                            Text = string.Format(Globalization.TXT_ENDING_STRING, calEvent.EndDate.ToString("d"), calEvent.EndTime.ToLocalTime().ToString("t")),
                            FontSize = 12,
                            TextColor = Color.Gray
                        });
                    }
                }
                // Tapping the detail opens a CalendarPage for this event. Nothing happens if no
                // NavigationPage ancestor is found.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (sender, e) => {
                    var navPage = this.GetPage<NavigationPage>();
                    if (navPage == null)
                    {
                        return;
                    }
                    navPage.PushPageNoBackAsync(new CalendarPage(calEvent)
                    {
                        HeaderLabel = "Calendar"
                    });
                };
                OneCalLayout.GestureRecognizers.Add(tapGestureRecognizer);
            }
            catch (Exception e)
            {
                APIUtilities.PostError(e);
            }
        }

        private void OnCalendarListClicked(Object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection arrives when this handler clears SelectedItem at its end, and it is
            // ignored here.
            if (e.SelectedItem == null)
            {
                return;
            }
            var selectedEvent = (CalendarEvent)e.SelectedItem;
            var navPage = this.GetPage<NavigationPage>();
            if (navPage == null)
            {
                return;
            }
            ContentPage nextPage;
            if (selectedEvent.EventType == CalendarEventType.Assignment && _menuItem != null)
            {
                // Assignments open their coursework page in a web view instead of the calendar
                // page; this needs the MobileMenu, which only the menu-item constructors set, so
                // without one an assignment opens its calendar page.
                nextPage = new WebViewPage(AppInfo.APP_BASE + "m/" + _menuItem.MenuID + "/Coursework/Show?portletId=" + selectedEvent.CwkPortletId + "&aId=" + selectedEvent.Id);
            }
            else
            {
                // Rows with a real Id open that event. The dashboard "more" placeholder, whose Id
                // is Guid.Empty, opens the calendar for the whole menu item instead.
                nextPage = (selectedEvent.Id != null && selectedEvent.Id != Guid.Empty) ? new CalendarPage(selectedEvent) : new CalendarPage(_menuItem);
                ((CalendarPage)nextPage).HeaderLabel = Globalization.TXT_CALENDAR;
            }
            navPage.PushPageNoBackAsync(nextPage);
            // Clearing the selection lets the same row be tapped again.
            CalListView.SelectedItem = null;
        }

        /// <summary>
        /// Builds "Recurrs " plus an interval phrase plus a frequency phrase. For example, interval
        /// 2, frequency "W" and weekdays "MO,WE" give "Recurrs Every Other Week on Monday and
        /// Wednesday". An unknown frequency leaves only the interval phrase.
        /// </summary>
        private string GetRecurrenceMessage(CalendarEvent calEvent)
        {
            // Index 0 is blank so that DateTime.Month (1–12) can index the array directly.
            var monthNames = new string[] { "", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
            var returnString = "Recurrs ";
            if (calEvent.RecurrenceInterval == 1)
            {
                returnString += "Every ";
            }
            else if (calEvent.RecurrenceInterval == 2)
            {
                returnString += "Every Other ";
            }
            else
            {
                returnString += "Every " + calEvent.RecurrenceInterval + " ";
            }
            // The exact weekday list is checked before the frequency, so a daily or weekly rule on
            // all five weekdays reads "Every Weekday". The codes must appear in exactly this
            // order.
            if (calEvent.RecurrenceWeekdays == "MO,TU,WE,TH,FR")
            {
                returnString += "Weekday";
            }
            else if (calEvent.RecurrenceFrequency == "D")
            {
                returnString += "Day";
            }
            else if (calEvent.RecurrenceFrequency == "W")
            {
                returnString += "Week on " + convertWeekdayString(calEvent.RecurrenceWeekdays);
            }
            else if (calEvent.RecurrenceFrequency == "M")
            {
                returnString += "Month";
                if (string.IsNullOrEmpty(calEvent.RecurrenceWeekdays))
                {
                    // With no weekdays, the day of the month comes from the start date. A start on
                    // the 3rd gives "Month on the 3rd ".
                    returnString += " on the " + addSuffixToNumber(calEvent.StartDate.Day.ToString());
                }
                else
                {
                    // Offsets "-1" with weekdays "FR" give "Month on the last Friday".
                    returnString += " on the " + addSuffixToNumber(calEvent.RecurrenceOffsets) + convertWeekdayString(calEvent.RecurrenceWeekdays);
                }
            }
            else if (calEvent.RecurrenceFrequency == "Y")
            {
                returnString += "Year";
                if (string.IsNullOrEmpty(calEvent.RecurrenceWeekdays))
                {
                    returnString += " on " + monthNames[calEvent.StartDate.Month] + " " + addSuffixToNumber(calEvent.StartDate.Day.ToString());
                }
                else
                {
                    // Offsets "2" with weekdays "TU" and a start date in November give "Year on
                    // the 2nd Tuesday in November".
                    returnString += " on the " + addSuffixToNumber(calEvent.RecurrenceOffsets) + convertWeekdayString(calEvent.RecurrenceWeekdays) + " in " + monthNames[calEvent.StartDate.Month];
                }
            }
            return returnString;
        }

        /// <summary>
        /// The suffix is chosen from the string's last digits. "-1" becomes "last ", and the teens
        /// 11–13 take "th", so "22" gives "22nd " while "113" gives "113th ". Every result ends in
        /// a space so that a weekday can follow directly.
        /// </summary>
        private string addSuffixToNumber(string number)
        {
            if (number == "-1")
            {
                return "last ";
            }
            if (number.EndsWith("1") && !number.EndsWith("11"))
            {
                return number + "st ";
            }
            if (number.EndsWith("2") && !number.EndsWith("12"))
            {
                return number + "nd ";
            }
            if (number.EndsWith("3") && !number.EndsWith("13"))
            {
                return number + "rd ";
            }
            return number + "th ";
        }

        /// <summary>
        /// Turns comma-separated two-letter codes into day names joined by " and ". For example,
        /// "SA,SU" gives "Saturday and Sunday", and null or empty input gives an empty string.
        /// </summary>
        private string convertWeekdayString(string weekdays)
        {
            if (string.IsNullOrEmpty(weekdays))
            {
                return string.Empty;
            }
            var returnWeekdays = string.Empty;
            foreach (var weekday in weekdays.Split(','))
            {
                if (returnWeekdays != string.Empty)
                {
                    returnWeekdays += " and ";
                }
                switch (weekday)
                {
                    case "SU":
                        returnWeekdays += "Sunday";
                        break;
                    case "MO":
                        returnWeekdays += "Monday";
                        break;
                    case "TU":
                        returnWeekdays += "Tuesday";
                        break;
                    case "WE":
                        returnWeekdays += "Wednesday";
                        break;
                    case "TH":
                        returnWeekdays += "Thursday";
                        break;
                    case "FR":
                        returnWeekdays += "Friday";
                        break;
                    case "SA":
                        returnWeekdays += "Saturday";
                        break;
                }
            }
            return returnWeekdays;
        }
    }
}
