using System;
using Xamarin.Forms;

namespace BrileRo.ContentViews
{
    public class CalendarViewCell : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            dynamic schedule = this.BindingContext;
            var grid = (Grid)View;
            // Relies on the view being a Grid whose first child holds two labels and whose second
            // holds the main label and location line; other layouts throw on the casts. A recycled
            // cell gets each state set again, as the item asks.
            Color textColor = schedule.EndTime.ToLocalTime() < DateTime.Now ? Color.Gray : Color.Default;
            ((Label)(
                (StackLayout)
                grid.Children[1]).Children[0]).TextColor = textColor;
            ((Label)(
                (StackLayout)
                grid.Children[0]).Children[0]).TextColor = textColor;
            ((Label)(
                (StackLayout)
                grid.Children[0]).Children[1]).TextColor = textColor;
            ((StackLayout)grid.Children[1]).Children[1].IsVisible = !string.IsNullOrEmpty(schedule.Location);
        }
    }
}
