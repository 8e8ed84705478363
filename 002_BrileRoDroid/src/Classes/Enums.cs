namespace BrileRo.Droid.Classes
{
    public static class Enums
    {
        /// <summary>
        /// The values MainActivity sends with "Xamarin.ControlWebViewState".
        /// </summary>
        public enum WebViewState
        {
            onPause = 0,
            onResume = 1
        }
    }
}
