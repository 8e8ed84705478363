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
            // holds the main label and location line; other layouts throw on the casts.
            if (schedule.EndTime.ToLocalTime() < DateTime.Now)
            {
                ((Label)(
                    (StackLayout)
                    grid.Children[1]).Children[0]).TextColor = Color.Gray;
                ((Label)(
                    (StackLayout)
                    grid.Children[0]).Children[0]).TextColor = Color.Gray;
                ((Label)(
                    (StackLayout)
                    grid.Children[0]).Children[1]).TextColor = Color.Gray;
            }
            // Hiding is one-way here, so a recycled cell keeps the location line hidden after a
            // later item gives one.
            if (string.IsNullOrEmpty(schedule.Location) == true)
            {
                ((StackLayout)grid.Children[1]).Children[1].IsVisible = false;
            }
        }
    }
}
