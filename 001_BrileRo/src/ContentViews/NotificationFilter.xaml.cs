/*
 * Shows two radio-style choices for notifications; each tap swaps which image looks selected and
 * writes the matching status flag into the filter passed in by the creator, so the display and the
 * filter change together.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrileRo.Models;

namespace BrileRo.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationFilter : ContentView
    {
        /// <summary>
        /// Taps store the choice here instead of raising an event or returning a value.
        /// </summary>
        private NotificationDetailFilter _filter;

        public NotificationFilter(NotificationDetailFilter filter)
        {
            InitializeComponent();
            _filter = filter;
        }

        /// <summary>
        /// The "new" option maps to NotSeenAndFavorite, not to unseen items alone.
        /// </summary>
        void OnDisplayNewTapped(object sender, EventArgs e)
        {
            // Set display new images
            DisplayNewImage.Source = "radio_selected.png";
            DisplayAllImage.Source = "radio_not_selected.png";

            // Set filter object
            _filter.NotificationFlag = NotificationStatusFlag.NotSeenAndFavorite;
        }

        void OnDisplayAllTapped(object sender, EventArgs e)
        {
            // Set display images
            DisplayNewImage.Source = "radio_not_selected.png";
            DisplayAllImage.Source = "radio_selected.png";

            // Set filter object
            _filter.NotificationFlag = NotificationStatusFlag.All;
        }
    }
}
