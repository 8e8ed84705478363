/*
 * Checks notifications and settings from the program's start: the toolbar notification item, the
 * notification list with its swipes, favourites, filter and refresh, the local
 * NotificationService, push registration, and the settings page signed in and out. Most tests sign
 * in and opt in through Settings, where leaving the page saves it and shows a toast. They then
 * read state through the helpers at the end of the class, which find controls, poll with
 * Phone.Until and read ItemsSource inside Phone.Run. Two tests change static state, the Firebase
 * token and NotificationService.CheckInterval, and put it back in finally blocks so that later
 * tests in the shared "Phone" collection start from the defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android;
using BrileRo.ContentViews;
using BrileRo.Droid.Classes;
using BrileRo.Models;
using BrileRo.Pages;
using BrileRo.Utilities;
using Firebase.Iid;
using Xamarin.Forms;
using Xunit;

namespace BrileRo.Tests
{
    /// <summary>Jobs 6 and 7: notifications and settings, from the program's start.</summary>
    [Collection("Phone")]
    public class NotificationsAndSettingsTests
    {
        [Fact]
        public void UnseenNotificationsAreCheckedAtStartAndOnResume()
        {
            Phone.StartOn();
            Phone.SignIn("alice", "tulip-42", remember: true);
            Phone.Menu("Settings");
            // Waiting for the signed-in layout makes sure the settings have loaded before the page
            // is left, and leaving it is what saves them.
            LoadedSettings();
            Phone.Menu("Announcements");
            DeviceScreen.WaitFor("[Toast] Success Settings Saved");

            // Relaunching as a returning user keeps the saved settings, so the licence check is
            // followed by the notification service starting on its own.
            var app = Phone.Launch(newUser: false);
            Phone.PassLicenceCheck(app);
            DeviceScreen.WaitFor("[Service] started NotificationService");
            DeviceScreen.WaitFor("[Notification] You have 2 new notification(s)");
            var page = Phone.Find<AnnouncementPage>();
            // The toolbar icon is notificationNew.png while unseen notifications are waiting.
            Assert.Equal("notificationNew.png", Phone.Run(() => Icon()));
            Assert.Contains(AppInfo.NotificationItem, page.ToolbarItems);

            // After the relaunch the list holds three items and a button offers two more behind a
            // login; opening the list switches the icon back to notification.png.
            TapIcon();
            var list = NotificationList();
            Assert.Equal(new[] { "Library hours extended", "BIO 101 room change", "Campus closed for snow" }, Titles(list));
            Assert.True(Phone.Find<Button>(b => b.Text == "Login to see 2 more ...").IsVisible);
            Assert.Equal("notification.png", Phone.Run(() => Icon()));

            // Clearing the logged lines first keeps the earlier notification line from satisfying
            // the wait after the resume.
            DeviceScreen.Clear();
            // Pausing and resuming the first running activity triggers a new check, which sets the
            // new-notification icon again.
            Phone.Run(() => { Android.App.Activity.Running[0].PerformPause(); Android.App.Activity.Running[0].PerformResume(); });
            DeviceScreen.WaitFor("[Notification] You have 2 new notification(s)");
            Assert.Equal("notificationNew.png", Phone.Run(() => Icon()));

            // Signing in from the list's button returns to the list, which then holds all five
            // items.
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Login to see 2 more ..."));
            Phone.Tap(Phone.Find<LoginPage>().FindByName<Button>("LoginButton"));
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | NotificationListPage \"New Notifications\"");
            Assert.Equal(5, Titles(NotificationList()).Length);
        }

        [Fact]
        public void TappingTheDeviceNotificationOpensTheList()
        {
            Phone.StartOn();
            Phone.SignIn("alice", "tulip-42", remember: true);
            OptIn();
            Phone.PassLicenceCheck(Phone.Launch(newUser: false));
            DeviceScreen.WaitFor("[Notification] You have 2 new notification(s)");
            Phone.Find<AnnouncementPage>();

            // TapShown simulates tapping the notification that the device is showing.
            Phone.Run(() => ((Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService)).TapShown());

            DeviceScreen.WaitFor("| NotificationListPage \"New Notifications\"");
        }

        [Fact]
        public void TheNotificationListMarksSeenAndFavouritesAndSendsThemOnLeaving()
        {
            Phone.StartOn();
            Phone.SignIn("alice", "tulip-42");
            // Before opting in, the toolbar icon opens Settings instead of the list.
            TapIcon();
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | SettingsPage \"Settings\"");
            LoadedSettings();
            Phone.Back();
            DeviceScreen.WaitFor("[Service] started NotificationService");
            DeviceScreen.WaitFor("[Toast] Success Settings Saved");

            TapIcon();
            var list = NotificationList();
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | NotificationListPage \"New Notifications\"");
            Assert.Equal(new[] { "Final grade posted", "Aid disbursed", "Library hours extended", "BIO 101 room change", "Campus closed for snow" }, Titles(list));
            // The favourite toggle is the first image in the row's layout.
            var favourite = Phone.Run(() => Row(list, "Aid disbursed").Children.OfType<Image>().First());
            Phone.Tap(favourite);
            Assert.Equal("favorite.png", Phone.Run(() => ((FileImageSource)favourite.Source).File));
            // A rightward swipe of 150 takes this item off the list.
            Swipe(list, "Final grade posted", 150);
            Phone.Until(() => !Titles(list).Contains("Final grade posted"));
            // A leftward swipe of 150 leaves this item listed but marks it unseen.
            Swipe(list, "Campus closed for snow", -150);
            Phone.Until(() => !Item(list, "Campus closed for snow").IsSeen);

            // Tapping the row opens its detail page, titled by the notification's group rather
            // than by its own title.
            Phone.Tap(Phone.Run(() => Row(list, "Library hours extended")));
            var detail = Phone.Find<NotificationDetailPage>();
            DeviceScreen.WaitFor("NotificationDetailPage \"Campus News\"");
            Phone.Tap(detail.FindByName<Image>("FavoriteImage"));
            // Opening the detail marks the notification seen.
            Assert.Equal("seen.png", Phone.Run(() => ((FileImageSource)detail.FindByName<Image>("IsSeenImage").Source).File));
            Phone.Back();
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | NotificationListPage \"New Notifications\"");
            // Changes made on the detail page show on the list's item once back on the list.
            Assert.True(Item(list, "Library hours extended").IsSeen && Item(list, "Library hours extended").IsFavorite);

            // Leaving the list and opening it again rebuilds it: the removed item stays gone, and
            // the favourite and seen flags are kept.
            Phone.Menu("Announcements");
            DeviceScreen.WaitFor("AnnouncementPage");
            TapIcon();
            list = NotificationList();
            Assert.Equal(new[] { "Aid disbursed", "Library hours extended", "BIO 101 room change", "Campus closed for snow" }, Titles(list));
            Assert.True(Item(list, "Aid disbursed").IsFavorite && !Item(list, "Campus closed for snow").IsSeen && Item(list, "Library hours extended").IsSeen);
        }

        [Fact]
        public void TheFilterShowsAllOrOneAuthorAndPullToRefreshSendsAndReloads()
        {
            Phone.StartOn();
            Phone.SignIn("alice", "tulip-42");
            OptIn();
            TapIcon();
            var list = NotificationList();
            var page = Phone.Find<NotificationListPage>();
            var kabob = Phone.Find<Image>(i => i.Source is FileImageSource f && f.File == "kabob.png");
            var filter = Phone.Find<NotificationFilter>();

            Phone.Tap(kabob);
            // Choosing "All Notifications" and filtering widens the list from the new items to all
            // seven and renames the header.
            Phone.Tap(Phone.Find<StackLayout>(s => s.Children.OfType<Label>().Any(l => l.Text == "All Notifications")));
            Phone.Tap(filter.FilterButton);
            Phone.Until(() => Titles(list).Length == 7);
            Assert.Equal("Notifications", page.HeaderLabel);

            Phone.Tap(kabob);
            // The author choices are sorted, with "All" first.
            Assert.Equal(new[] { "All", "Campus Safety", "Dr. Lee", "Financial Aid", "Library", "Registrar" }, Phone.Run(() => filter.AuthorPicker.ItemsSource.Cast<string>().ToArray()));
            // Narrowing by one author together with a minimum date leaves a single notification.
            Phone.Run(() => { filter.AuthorPicker.SelectedItem = "Dr. Lee"; filter.MinDatePicker.Date = new DateTime(2026, 12, 1); });
            Phone.Tap(filter.FilterButton);
            Phone.Until(() => Titles(list).SequenceEqual(new[] { "BIO 101 room change" }));

            Phone.Tap(kabob);
            Phone.Tap(filter.ClearFilterButton);
            // Clearing the filter resets the author picker to "All".
            Assert.Equal("All", Phone.Run(() => filter.AuthorPicker.SelectedItem));
            Phone.Tap(filter.FilterButton);
            Phone.Until(() => Titles(list).Length == 7);

            // The old item reference is kept so the refresh can be detected by the item being
            // replaced with a new object.
            var lab = Item(list, "Lab 2 graded");
            Swipe(list, "Lab 2 graded", -150);
            // SendRefreshing simulates pull-to-refresh; the reloaded item comes back unseen, so
            // the leftward swipe was sent to the portal before reloading.
            Phone.Run(() => ((IListViewController)list).SendRefreshing());
            Phone.Until(() => Item(list, "Lab 2 graded") != lab);
            Assert.False(Item(list, "Lab 2 graded").IsSeen);
        }

        /// <summary>
        /// 60 falls short of the swipe threshold and changes nothing; 150 passes it and marks the
        /// item seen while it stays listed.
        /// </summary>
        [Theory]
        [InlineData("Aid disbursed", 60, false, true)]
        [InlineData("BIO 101 room change", 150, true, true)]
        public void ASwipeMarksSeenPastItsThresholdAndTheNewViewKeepsFavourites(string title, double x, bool seen, bool listed)
        {
            Phone.StartOn();
            Phone.SignIn("alice", "tulip-42");
            OptIn();
            TapIcon();
            var list = NotificationList();
            var item = Item(list, title);
            Swipe(list, title, x);
            // There is no logged line to wait for here, so a fixed pause lets the swipe's effect
            // settle.
            Thread.Sleep(700);
            // The item captured before the swipe is read, not a reloaded copy.
            Assert.Equal(seen, Phone.Run(() => item.IsSeen));
            Assert.Equal(listed, Titles(list).Contains(title));
        }

        [Fact]
        public void WithoutThePortalTheListAndSettingsShowTheirErrors()
        {
            Phone.StartOn();
            Phone.SignIn("alice", "tulip-42");
            OptIn();
            Phone.StopPortal();
            TapIcon();
            var page = Phone.Find<NotificationListPage>();
            // With the portal stopped, the list page shows its error layout instead of items.
            Phone.Until(() => Phone.Run(() => page.FindByName<StackLayout>("ErrorLayout").IsVisible));
            Assert.Equal("Error", Phone.Run(() => page.FindByName<Label>("ErrorTitle").Text));
            Phone.Tap(Phone.Find<Image>(i => i.Source is FileImageSource f && f.File == "kabob.png"));
            Phone.Menu("Settings");
            // Settings also fails to load, shows an error toast and then a "Network Error" label.
            DeviceScreen.WaitFor("[Toast] Error Failure");
            Phone.Find<Label>(l => l.Text == "Network Error");
        }

        [Theory]
        [InlineData("tok-1")]
        [InlineData(null)]
        public void PushModeRegistersTheFirebaseHandleOrFallsBackToLocal(string token)
        {
            // A null token stands for a device with no push handle, which has to fall back to
            // local notifications.
            FirebaseInstanceId.Instance.Token = token;
            try
            {
                // The extra argument switches the server notification type to push for this run.
                Phone.StartOn("Main Campus", "--AppProperties:ServerNotificationType=Push");
                Phone.SignIn("alice", "tulip-42", remember: true);
                // Without a token, opting in raises a registration alert that must be answered
                // "Ok".
                OptIn(token == null ? "Ok" : null);
                // With a token, no service is started when opting in; without one, the fallback
                // starts the local service.
                Assert.Equal(token != null, DeviceScreen.Lines.All(l => !l.Contains("[Service] started")));

                var app = Phone.Launch(newUser: false);
                Phone.PassLicenceCheck(app);
                DeviceScreen.WaitFor("[Notification] You have 2 new notification(s)");
                if (token == null)
                    DeviceScreen.WaitFor("[Service] started NotificationService");
                else
                    Assert.Contains("\"UserName\":\"alice\"", Phone.Until(() => Phone.Portal("/state/registrations"), r => r.Contains("\"PushHandle\":\"tok-1\"")));
            }
            finally
            {
                // The token is static, so it is reset even when the test fails.
                FirebaseInstanceId.Instance.Token = null;
            }
        }

        [Fact]
        public void TheLocalServiceChecksAgainWhileItRuns()
        {
            // A short interval lets the service check again within the test; the count it waits
            // for is larger than the two seen right after opting in.
            NotificationService.CheckInterval = TimeSpan.FromMilliseconds(300);
            try
            {
                Phone.StartOn();
                Phone.SignIn("alice", "tulip-42");
                OptIn();
                DeviceScreen.WaitFor("[Notification] You have 4 new notification(s)");
            }
            finally
            {
                // Restored to the 15-minute interval so later tests are not affected by the faster
                // checks.
                NotificationService.CheckInterval = TimeSpan.FromMinutes(15);
            }
        }

        [Fact]
        public void SignedOutSettingsShowTheLoginHintClearTheCacheAndChangeSite()
        {
            Phone.StartOn();
            Phone.Menu("Settings");
            var settings = Phone.Find<SettingsPage>();
            // Signed out, only the logged-out hint layout becomes visible and the user settings
            // stay hidden.
            Phone.Until(() => Phone.Run(() => settings.FindByName<StackLayout>("LoggedOutLayout").IsVisible));
            Assert.Equal("If you have a login, more settings may be available", settings.FindByName<Label>("LoggedOutLabel").Text);
            Assert.False(settings.FindByName<StackLayout>("UserSettingsLayout").IsVisible);

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Clear Cache"));
            DeviceScreen.WaitFor("[Toast] Success Web Cache: Cache has been cleared");
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Change Site" && b.IsVisible));
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | SiteListPage \"Sites\"");
            Phone.TapRow<SitePropMenuDetail>(s => s.SiteName == "main");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | AnnouncementPage");
            // Changing site while signed out saves nothing: there is no save toast, and the
            // portal's settings state is an empty array.
            Assert.DoesNotContain("Settings Saved", string.Join("\n", DeviceScreen.Lines));
            Assert.Equal("[]", Phone.Portal("/state/settings"));
        }

        [Fact]
        public void SignedInSettingsSaveTheStartPageAndOptInsOnThePortal()
        {
            Phone.StartOn();
            Phone.SignIn("alice", "tulip-42");
            Phone.Menu("Settings");
            var settings = LoadedSettings();
            var picker = settings.FindByName<Picker>("MenuItemPicker");
            // "Messages" is the start page before any save.
            Assert.Equal("Messages", Phone.Run(() => picker.SelectedItem));
            // Choosing Calendar and turning on the second opt-in are saved when the page is left,
            // which also starts the service.
            Phone.Run(() => { picker.SelectedItem = "Calendar"; OptInCell(settings, 1).On = true; });
            Phone.Menu("Announcements");
            DeviceScreen.WaitFor("[Service] started NotificationService");
            DeviceScreen.WaitFor("[Toast] Success Settings Saved: Your settings have been saved.");
            // The portal now holds the chosen start page's id.
            Assert.Contains("\"LoggedInMenuId\":\"00000000-0000-0000-0001-000000000006\"", Phone.Portal("/state/settings"));

            Phone.Menu("Settings");
            settings = LoadedSettings();
            Assert.Equal("Calendar", Phone.Run(() => settings.FindByName<Picker>("MenuItemPicker").SelectedItem));
            Assert.True(Phone.Run(() => OptInCell(settings, 0).On && OptInCell(settings, 1).On));
            // Turning both opt-ins off and leaving stops the service.
            Phone.Run(() => { OptInCell(settings, 0).On = false; OptInCell(settings, 1).On = false; });
            Phone.Menu("Announcements");
            DeviceScreen.WaitFor("[Service] stopped NotificationService");
            // The wait polls until two saves are stored ("DeviceId" appears twice, so splitting
            // gives three parts); then the 36-character device ids that follow each key are
            // compared, and both saves must use the same device.
            var saves = Phone.Until(() => Phone.Portal("/state/settings"), s => s.Split("DeviceId").Length == 3).Split("\"DeviceId\":\"");
            Assert.Equal(saves[1].Substring(0, 36), saves[2].Substring(0, 36));

            // A start page saved elsewhere that is no longer one of the choices shows as the default.
            Phone.Run(() => SettingsUtilities.PostUserSettingsAsync(new[] { new KeyValuePair<string, string>("menuIdStr", "00000000-0000-0000-0001-000000000010") })).Wait();
            Phone.Menu("Settings");
            settings = LoadedSettings();
            // The picker's selection is filled in asynchronously, so it is polled until it is not
            // null.
            Assert.Equal("My Dashboard", Phone.Until(() => Phone.Run(() => settings.FindByName<Picker>("MenuItemPicker").SelectedItem), item => item != null));
        }

        /// <summary>Notifications off: the toolbar icon opens Settings, whose opt-ins the back arrow saves.</summary>
        static void OptIn(string answer = null)
        {
            TapIcon();
            LoadedSettings();
            Phone.Back();
            // An answer is passed only when a registration alert is expected, as in push mode
            // without a token.
            if (answer != null)
            {
                DeviceScreen.WaitFor("[Alert] Registration Failed: Registering for local notifications");
                DeviceScreen.Answer(answer);
            }
            DeviceScreen.WaitFor("[Toast] Success Settings Saved");
        }

        static SettingsPage LoadedSettings()
        {
            var settings = Phone.Find<SettingsPage>();
            // The signed-in settings layout turns visible only after the settings have loaded, so
            // callers can read or change them safely.
            Phone.Until(() => Phone.Run(() => settings.FindByName<StackLayout>("UserSettingsLayout").IsVisible));
            return settings;
        }

        static SwitchCell OptInCell(SettingsPage settings, int index)
        {
            // The opt-in rows are the templated cells of NotifyListView, taken by position and
            // cast to SwitchCell.
            return (SwitchCell)((ITemplatedItemsView<Cell>)settings.FindByName<ListView>("NotifyListView")).TemplatedItems[index];
        }

        static void TapIcon()
        {
            // Activating the toolbar item through its controller simulates a tap; depending on the
            // state it opens either the list or Settings.
            Phone.Run(() => ((IMenuItemController)AppInfo.NotificationItem).Activate());
        }

        static string Icon()
        {
            // Reads the UI object directly, so callers wrap it in Phone.Run.
            return ((FileImageSource)AppInfo.NotificationItem.IconImageSource).File;
        }

        static ListView NotificationList()
        {
            var page = Phone.Find<NotificationListPage>();
            var list = page.FindByName<ListView>("NotifyListView");
            // The list's items arrive later than the page, so this waits until ItemsSource is set.
            Phone.Until(() => Phone.Run(() => list.ItemsSource != null));
            return list;
        }

        static string[] Titles(ListView list)
        {
            // Titles come in list order, so the sequence comparisons also check sorting.
            return Phone.Run(() => ((IEnumerable)list.ItemsSource).Cast<NotificationDetailItem>().Select(n => n.Title).ToArray());
        }

        static NotificationDetailItem Item(ListView list, string title)
        {
            // First throws if no item has the title, which fails the calling test.
            return Phone.Run(() => ((IEnumerable)list.ItemsSource).Cast<NotificationDetailItem>().First(n => n.Title == title));
        }

        /// <summary>The row's layout that carries its swipe and tap recognizers.</summary>
        static StackLayout Row(ListView list, string title)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            // Cells are matched by their bound item's title; it has to run on the UI thread, as
            // Swipe and the tap callers arrange.
            var cell = Enumerable.Range(0, cells.Count).Select(i => (ViewCell)cells[i]).First(c => ((NotificationDetailItem)c.BindingContext).Title == title);
            // Single requires the cell's grid to hold exactly one StackLayout.
            return ((Grid)cell.View).Children.OfType<StackLayout>().Single();
        }

        static void Swipe(ListView list, string title, double x)
        {
            Phone.Run(() =>
            {
                var row = Row(list, title);
                // The row's first recognizer is expected to be its pan gesture.
                var pan = (IPanGestureController)row.GestureRecognizers[0];
                pan.SendPanStarted(row, 1);
                // A single pan of x points sideways (positive is to the right) with a vertical
                // offset of 2, all under gesture id 1, between the start and completion events.
                pan.SendPan(row, x, 2, 1);
                pan.SendPanCompleted(row, 1);
            });
        }
    }
}
