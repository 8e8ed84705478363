/*
 * Calendar entry kinds: event, course or assignment, numbered from 0.
 */
namespace BrileRo.Models
{
    public enum CalendarEventType
    {
        Event,
        Course,
        Assignment
    }

}
