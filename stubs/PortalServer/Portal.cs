// Stand-in for the campus portal's mobile API: the seed data it starts from and the state it keeps while it runs.
using System.Security.Cryptography;
using System.Text;
using BrileRo.Models;
using Newtonsoft.Json;

namespace PortalServer;

public class MenuSeed
{
    public string MenuID, Title;
    public List<MobileMenu> Items = new();
}

public class UserSeed
{
    public string Password, DisplayName, Email, HintQuestion, HintAnswer;
    public UserProfile Profile;
    public UserSettings Settings;
    public List<NotificationDetailItem> Notifications = new(), PrivateNotifications = new();
    public List<MsgMessage> Messages = new();
    public List<TargetedMessage> TargetedMessages = new();
    public string Name => Profile.UserInfo.Username;
    public string Encrypted => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Name.ToLowerInvariant() + ":" + Password)));
}

public class Portal
{
    public const string Cookie = "BrileRoSession";

    public AppProperties AppProperties;
    public SecuritySettings SecuritySettings;
    public List<SitePropMenuDetail> Sites;
    public MenuViewModel MenuLook;
    public List<MenuSeed> Menus;
    public Dictionary<string, List<string>> Dashboards;
    public List<NotificationSettingItem> NotifySites;
    public List<UserSeed> Users;
    public List<Announcement> Announcements;
    public List<TargetedMessage> TargetedMessages;
    public Dictionary<string, List<CalendarEvent>> Calendars;
    public Dictionary<string, List<Blog>> Blogs;
    public Dictionary<string, CampusMapOverview> Maps;
    public Dictionary<string, CampusTourOverview> Tours;
    public Dictionary<string, string> Files;

    public readonly Dictionary<string, string> Sessions = new();
    public readonly HashSet<string> Sent = new();
    public readonly Dictionary<string, List<object>> Logs = new[] { "feedback", "errors", "registrations", "settings", "mail" }
        .ToDictionary(n => n, n => new List<object>());

    public static Portal Load(string path)
    {
        var p = JsonConvert.DeserializeObject<Portal>(File.ReadAllText(path));
        foreach (var s in p.Sites)
        {
            s.BasePage = p.Menu(s.BasePage?.MenuID) ?? s.BasePage;
            s.LoggedInPage = p.Menu(s.LoggedInPage?.MenuID) ?? s.LoggedInPage;
        }
        foreach (var u in p.Users)
        {
            u.Profile.LoggedInMenuPage = p.Menu(u.Profile.LoggedInMenuPage?.MenuID);
            u.Notifications.Concat(u.PrivateNotifications).ToList().ForEach(n => n.Upddated = false);
        }
        return p;
    }

    public static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public UserSeed User(string name) => Users.FirstOrDefault(u => Same(u.Name, name?.Trim()));

    public UserSeed SignedIn(HttpContext c) => c.Items.TryGetValue(Cookie, out var u) ? (UserSeed)u
        : c.Request.Cookies.TryGetValue(Cookie, out var id) && Sessions.TryGetValue(id, out var name) ? User(name) : null;

    public MobileMenu Menu(string id) => id == null ? null : Menus.SelectMany(m => m.Items).FirstOrDefault(i => Same(i.MenuID, id));

    MenuSeed ParentOf(MenuSeed m) =>
        Menus.FirstOrDefault(x => x.Items.Any(i => i.ItemType == MenuItemType.SubMenu && Same(i.MenuID, m.MenuID)));

    SubMenu Sub(MenuSeed m) => new SubMenu { MenuID = m.MenuID, ParentMenuID = ParentOf(m)?.MenuID, Title = Menu(m.MenuID)?.Title ?? m.Title };

    public MenuViewModel MenuModel(string id)
    {
        var m = id == null ? Menus[0] : Menus.FirstOrDefault(x => Same(x.MenuID, id));
        if (m == null)
            return null;
        var model = Clone(MenuLook);
        model.MenuList = m.Items;
        var parent = id == null ? null : ParentOf(m);
        if (id != null)
            model.Parent = Sub(m);
        if (parent != null)
        {
            model.Grandparent = Sub(parent);
            model.Main = Sub(Menus[0]);
        }
        return model;
    }

    public MobileMenu StartPage(UserSeed u) =>
        u.Settings != null ? Menu(u.Settings.LoggedInMenuId?.ToString()) : u.Profile.LoggedInMenuPage;

    public UserSettings Settings(UserSeed u)
    {
        var s = u?.Settings ?? new UserSettings { NotificationSettings = new NotificationSettings { Items = Clone(NotifySites) } };
        s.ServerNotificationType = AppProperties.ServerNotificationType;
        s.Sites = Sites;
        return s;
    }

    public IEnumerable<NotificationDetailItem> Notes(UserSeed u, bool own) =>
        u == null ? [] : own ? u.Notifications.Concat(u.PrivateNotifications) : u.Notifications;

    public bool Matches(NotificationDetailItem n, NotificationStatusFlag flag, string device)
    {
        var sent = Sent.Contains(device + "/" + n.ItemId);
        return flag switch
        {
            NotificationStatusFlag.NotSentNotSeen => !sent && !n.IsSeen,
            NotificationStatusFlag.SentNotSeen => sent && !n.IsSeen,
            NotificationStatusFlag.NotSeen => !n.IsSeen,
            NotificationStatusFlag.SentSeen => sent && n.IsSeen,
            NotificationStatusFlag.NotSeenAndFavorite => !n.IsSeen || n.IsFavorite,
            _ => true
        };
    }

    public NotificationDetails Details(UserSeed u, bool own, string device, NotificationDetailFilter f)
    {
        bool Keep(NotificationDetailItem n) => Matches(n, f.NotificationFlag, device)
            && n.NotificationDate.Date >= f.MinDate.Date && n.NotificationDate.Date <= f.MaxDate.Date
            && (string.IsNullOrEmpty(f.Author) || n.Author == f.Author)
            && (string.IsNullOrEmpty(f.NotifyTypeId) || Same(n.NotifyType?.NotifyTypeId.ToString(), f.NotifyTypeId));
        var all = Notes(u, own).ToList();
        var dates = all.Select(n => n.NotificationDate).DefaultIfEmpty(DateTime.UtcNow.Date).ToList();
        return new NotificationDetails
        {
            MinDate = dates.Min(),
            MaxDate = dates.Max(),
            Authors = all.Select(n => n.Author).Where(a => !string.IsNullOrEmpty(a)).Distinct().OrderBy(a => a).ToList(),
            Types = all.Select(n => n.NotifyType).Where(t => t != null).GroupBy(t => t.NotifyTypeId).Select(g => g.First()).ToList(),
            Items = new(all.Where(Keep).OrderByDescending(n => n.NotificationDate)),
            PrivateMessageCount = own || u == null ? 0 : u.PrivateNotifications.Count(Keep)
        };
    }

    public void Update(UserSeed u, bool own, NotificationDetailUpdateList updates)
    {
        foreach (var up in updates?.List ?? [])
        {
            var n = Notes(u, own).FirstOrDefault(x => x.ItemId == up.ItemId);
            if (n == null)
                continue;
            n.IsFavorite = up.IsFavorite;
            n.IsSeen = up.IsSeen;
            n.SeenDate = up.IsSeen ? up.SeenDate ?? n.SeenDate ?? DateTime.UtcNow : null;
            n.Upddated = false;
        }
    }

    /// <summary>The event on the day: a one-off event that spans it, or a series' occurrence that falls on it
    /// (its times moved to that day); null when it does not fall on the day.</summary>
    public static CalendarEvent On(CalendarEvent e, DateTime day)
    {
        var first = e.StartTime.Date;
        if (e.IsRecurring != true)
            return first <= day && day <= e.EndTime.Date ? e : null;
        var days = e.RecurrenceWeekdays?.Split(',') ?? [];
        var onWeekday = days.Length == 0 || days.Contains(day.DayOfWeek.ToString()[..2].ToUpperInvariant());
        var inMonth = days.Length == 0 ? day.Day == first.Day
            : e.RecurrenceOffsets == "-1" ? day.AddDays(7).Month != day.Month : e.RecurrenceOffsets == ((day.Day + 6) / 7).ToString();
        var months = (day.Year - first.Year) * 12 + day.Month - first.Month;
        var n = Math.Max(e.RecurrenceInterval, 1);
        var falls = first <= day && day <= e.RecurrenceEndDate.Date && onWeekday && e.RecurrenceFrequency switch
        {
            "D" => (day - first).Days % n == 0,
            "W" => (day - first.AddDays(-(int)first.DayOfWeek)).Days / 7 % n == 0 && (days.Length > 0 || day.DayOfWeek == first.DayOfWeek),
            "M" => months % n == 0 && inMonth,
            "Y" => months % (12 * n) == 0 && inMonth,
            _ => false
        };
        if (!falls)
            return null;
        var o = Clone(e);
        o.RecurrenceParentId = e.Id;
        o.StartDate = day;
        o.StartTime = day + e.StartTime.TimeOfDay;
        o.EndTime = o.StartTime + (e.EndTime - e.StartTime);
        o.EndDate = o.EndTime.Date;
        return o;
    }
}
