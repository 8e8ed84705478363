// Stand-in for the Android platform's alerts and action sheets: each is printed and waits for a
// button (DeviceScreen.Answer), or is dismissed with its cancel button when nobody answers.
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal static class Dialogs
    {
        private static readonly object Subscriber = new object();

        public static void Listen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, "Xamarin.SendAlert", (page, args) =>
            {
                var buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray();
                global::Android.DeviceScreen.Ask($"[Alert] {args.Title}: {args.Message} {Buttons(buttons)}", buttons, args.Cancel,
                    button => args.SetResult(button != null && button == args.Accept));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, "Xamarin.ShowActionSheet", (page, args) =>
            {
                var buttons = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToArray();
                global::Android.DeviceScreen.Ask($"[ActionSheet] {args.Title}: {Buttons(buttons)}", buttons, args.Cancel, args.SetResult);
            });
        }

        private static string Buttons(string[] buttons) => string.Join(" ", buttons.Select(b => "[" + b + "]"));
    }
}
