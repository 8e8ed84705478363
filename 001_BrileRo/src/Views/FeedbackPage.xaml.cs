/*
 * Code-behind for the feedback page that sets its header text and ties the page's busy state to
 * the view model's PageIsBusy. It pops the page from its NavigationPage when the view model raises
 * CloseView and passes rating-slider moves to SliderChanged.
 */
using System;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrileRo.Helpers;
using BrileRo.Pages;
using BrileRo.ViewModels;

namespace BrileRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : HeaderPage
    {
        public FeedbackPage()
        {
            InitializeComponent();

            // BindingContext is read after InitializeComponent. If it is not a FeedbackViewModel,
            // no close handler is attached.
            var vm = BindingContext as FeedbackViewModel;

            HeaderLabel = Globalization.TXT_FEEDBACK;

            this.SetBinding(IsBusyProperty, "PageIsBusy");

            if (vm != null) vm.CloseView += CloseView;
        }

        private async void CloseView(object sender, EventArgs e)
        {
            // Parent must be a NavigationPage, or the cast throws.
            await ((NavigationPage)Parent).PopAsync();
        }

        void RatingSlider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            (BindingContext as FeedbackViewModel)?.SliderChanged.Execute(e.NewValue);
        }
    }
}
