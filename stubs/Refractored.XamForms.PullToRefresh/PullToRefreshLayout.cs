// Stand-in for Refractored.XamForms.PullToRefresh's PullToRefreshLayout: a ContentView whose pull
// runs RefreshCommand while IsRefreshing is bound to the page.
using System.Windows.Input;
using Xamarin.Forms;

namespace Refractored.XamForms.PullToRefresh
{
    /// <summary>
    /// Unlike the library's layout, this stub has no RefreshCommandParameter, RefreshColor,
    /// RefreshBackgroundColor or IsPullToRefreshEnabled properties.
    /// </summary>
    public class PullToRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(PullToRefreshLayout), false);

        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(PullToRefreshLayout));

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }
    }
}
