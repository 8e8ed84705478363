// Stand-in for the campus portal's mobile API: the app's calls under /m/{site}/, its web pages and its files,
// answered from seed.json and the state kept while it runs.
using System.Net;
using System.Text;
using BrileRo.Models;
using mobile.Models;
using Newtonsoft.Json;
using PortalServer;

var app = WebApplication.CreateBuilder(args).Build();
var portal = Portal.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
// The app properties an administrator sets: the seed's, or as given on the command line (--AppProperties:Name=value).
app.Configuration.GetSection(nameof(AppProperties)).Bind(portal.AppProperties);
var gate = new SemaphoreSlim(1);
app.Use(async (c, next) =>
{
    await gate.WaitAsync();
    try { await next(); }
    finally { gate.Release(); }
});
// BRILERO_PORTAL_SITES=N: the portal offers only the first N of the seed's sites.
if (int.TryParse(Environment.GetEnvironmentVariable("BRILERO_PORTAL_SITES"), out var siteCount))
    portal.Sites = portal.Sites.Take(siteCount).ToList();

IResult Api<T>(HttpContext c, ApiStatusCode code, T data, string text = null)
{
    var reply = new ApiResponse<T> { StatusCode = code, StatusText = text, IsAuthenticated = portal.SignedIn(c) != null, Data = data };
    return Results.Text(JsonConvert.SerializeObject(reply).Replace("\"~/", $"\"{c.Request.Scheme}://{c.Request.Host}/m/"), "application/json");
}
IResult Found<T>(HttpContext c, T data) where T : class => Api(c, data == null ? ApiStatusCode.NoDataReturned : ApiStatusCode.Success, data);
IResult Items<T>(HttpContext c, List<T> items) => Api(c, items.Any() ? ApiStatusCode.Success : ApiStatusCode.NoDataReturned, items);
T Json<T>(string s) => string.IsNullOrEmpty(s) ? default : JsonConvert.DeserializeObject<T>(s);
IResult SignInNeeded<T>(HttpContext c, T data) => Api(c, ApiStatusCode.NotAuthenticated, data, "Please sign in first.");

Func<HttpContext, Task<IResult>> Notifications(bool update, bool get) => async c =>
{
    var f = await c.Request.ReadFormAsync();
    var u = portal.User(f["uName"]);
    var own = u != null && portal.SignedIn(c) == u;
    if (update)
        portal.Update(u, own, Json<NotificationDetailUpdateList>(f["updates"]));
    var details = portal.Details(u, own, f["deviceId"], Json<NotificationDetailFilter>(f["filter"]) ?? new NotificationDetailFilter());
    return Api(c, !get || details.Items.Any() ? ApiStatusCode.Success : ApiStatusCode.NoDataReturned, details);
};

void SignOut(HttpContext c)
{
    if (c.Request.Cookies.TryGetValue(Portal.Cookie, out var id))
        portal.Sessions.Remove(id);
    c.Items[Portal.Cookie] = null;
}

IResult FileReply(string name) =>
    portal.Files.TryGetValue(name, out var text) ? Results.File(Encoding.UTF8.GetBytes(text), "text/plain", name) : Results.NotFound();

var m = app.MapGroup("/m/{site}");

m.MapGet("ApiSettings/GetApiVersion", (HttpContext c) => Api(c, ApiStatusCode.Success, -2));
m.MapGet("ApiSettings/GetAppSiteProperties", (HttpContext c, string siteName) =>
{
    var site = portal.Sites.FirstOrDefault(s => string.Equals(s.SiteName, siteName, StringComparison.OrdinalIgnoreCase));
    return Found(c, site == null ? null : new AppSiteInfo { AppProperties = portal.AppProperties, SiteProperties = site, SecuritySettings = portal.SecuritySettings });
});
m.MapGet("ApiSettings/GetAppSiteList", (HttpContext c) =>
    Api(c, ApiStatusCode.Success, new AppSiteList { AppProperties = portal.AppProperties, Sites = portal.Sites, SecuritySettings = portal.SecuritySettings }));
m.MapGet("ApiSettings/GetUserProfile", (HttpContext c) =>
{
    var u = portal.SignedIn(c);
    if (u == null)
        return SignInNeeded<UserProfile>(c, null);
    var messages = u.Profile.LoginMessages?.Messages ?? [];
    return Api(c, ApiStatusCode.Success, new UserProfile
    {
        UserInfo = u.Profile.UserInfo,
        LoginMessages = new LoginMessageList { MessagesFound = messages.Any(), Messages = messages },
        LoggedInMenuPage = portal.StartPage(u)
    });
});
m.MapGet("ApiSettings/GetUserSettings", (HttpContext c) =>
{
    var u = portal.SignedIn(c);
    return u == null ? SignInNeeded(c, portal.Settings(null))
        : u.Settings == null ? Api(c, ApiStatusCode.NoDataReturned, portal.Settings(u), "No settings have been saved yet.")
        : Api(c, ApiStatusCode.Success, portal.Settings(u));
});
m.MapPost("ApiSettings/PostUserSettings", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    var u = portal.SignedIn(c);
    if (u == null)
        return SignInNeeded(c, Guid.Empty);
    var input = Json<UserNotificationSettings>(f["notifySettingsStr"]);
    var s = u.Settings ??= new UserSettings
    {
        SettingsId = Guid.NewGuid(),
        NotificationSettings = new NotificationSettings { Items = Portal.Clone(portal.NotifySites) }
    };
    s.LoggedInMenuId = Guid.TryParse(f["menuIdStr"], out var menuId) && menuId != Guid.Empty ? menuId : null;
    foreach (var i in input?.NotifySettingInputs ?? [])
        s.NotificationSettings.Items.Where(n => n.NotifySiteId == i.NotifySiteId).ToList().ForEach(n => n.IsOptedIn = i.IsOptedIn);
    s.PushHandle = input?.UserDeviceSettings?.PushHandle ?? s.PushHandle;
    var deviceId = Guid.TryParse(f["deviceId"], out var d) && d != Guid.Empty ? d : Guid.NewGuid();
    portal.Logs["settings"].Add(new { UserName = u.Name, DeviceId = deviceId, s.LoggedInMenuId, s.PushHandle, Date = DateTime.UtcNow });
    return Api(c, ApiStatusCode.Success, deviceId, "Your settings have been saved.");
});

m.MapPost("ApiNotification/PostPushRegistration", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    var device = Json<UserDevice>(f["deviceInfoStr"]);
    if (device == null)
        return Api(c, ApiStatusCode.Failure, false, "No device information was sent.");
    var u = portal.User(f["uName"]);
    if (u?.Settings != null)
        u.Settings.PushHandle = device.PushHandle;
    portal.Logs["registrations"].Add(new { UserName = (string)f["uName"], device.DeviceId, device.DevicePlatform, device.PushHandle, Date = DateTime.UtcNow });
    return Api(c, ApiStatusCode.Success, true);
});
m.MapGet("ApiNotification/GetNotificationSummary", (HttpContext c, string uName, string deviceId, int? filterFlag) =>
{
    var u = portal.User(uName);
    var items = portal.Notes(u, u != null && portal.SignedIn(c) == u)
        .Where(n => portal.Matches(n, (NotificationStatusFlag)(filterFlag ?? 0), deviceId)).OrderByDescending(n => n.NotificationDate).ToList();
    items.ForEach(n => portal.Sent.Add(deviceId + "/" + n.ItemId));
    return Api(c, items.Any() ? ApiStatusCode.Success : ApiStatusCode.NoDataReturned, new NotificationSummary { Items = items });
});
m.MapPost("ApiNotification/GetNotifications", Notifications(false, true));
m.MapPost("ApiNotification/UpdateNotifications", Notifications(true, false));
m.MapPost("ApiNotification/UpdateAndGetNotifications", Notifications(true, true));

m.MapGet("ApiMenu/GetRootMenu", (HttpContext c) => Found(c, portal.MenuModel(null)));
m.MapGet("ApiMenu/GetSubMenu", (HttpContext c, string menuid) => Found(c, string.IsNullOrEmpty(menuid) ? null : portal.MenuModel(menuid)));
m.MapGet("ApiDashboard/GetItems", (HttpContext c, string menuId) =>
    Found(c, portal.Dashboards.TryGetValue(menuId ?? "", out var ids) ? new DashboardItems { List = ids.Select(portal.Menu).ToList() } : null));

m.MapGet("ApiPassword/GetForgotPasswordModel", (HttpContext c, string username) =>
{
    // The login page asks for the user name or the e-mail address.
    var u = portal.User(username) ?? portal.Users.FirstOrDefault(x => string.Equals(x.Email, username, StringComparison.OrdinalIgnoreCase));
    var ask = !string.IsNullOrEmpty(u?.HintQuestion);
    return Found(c, u == null ? null : new ForgotPasswordModel
    {
        UserName = u.Name,
        RequireHintQuestion = ask,
        HaveHintQuestion = ask,
        HintQuestion = u.HintQuestion,
        DisplayText = (ask ? "Answer your question, and a" : "A") + " new password will be e-mailed to you."
    });
});
m.MapPost("ApiPassword/PostForgotPassword", async (HttpContext c) =>
{
    var fpm = Json<ForgotPasswordModel>((await c.Request.ReadFormAsync())["fpmStr"]);
    var u = portal.User(fpm?.UserName);
    var ask = !string.IsNullOrEmpty(u?.HintQuestion);
    var (result, text) = u == null ? (ChangePasswordResult.UserNameNotValid, "That user name is not known.")
        : ask && string.IsNullOrWhiteSpace(fpm.HintAnswer) ? (ChangePasswordResult.AnswerRequired, "Please answer the question.")
        : ask && !string.Equals(fpm.HintAnswer.Trim(), u.HintAnswer, StringComparison.OrdinalIgnoreCase) ? (ChangePasswordResult.AnswerIncorrect, "That answer is not correct.")
        : string.IsNullOrEmpty(u.Email) ? (ChangePasswordResult.EmailSendFailed, "No e-mail address is on file, so no new password could be sent.")
        : (ChangePasswordResult.Success, "A new password has been e-mailed to you.");
    if (result == ChangePasswordResult.Success)
    {
        u.Password = "pw-" + Random.Shared.Next(100000, 1000000);
        portal.Logs["mail"].Add(new { To = u.Email, UserName = u.Name, NewPassword = u.Password, Date = DateTime.UtcNow });
    }
    return Api(c, result == ChangePasswordResult.Success ? ApiStatusCode.Success : ApiStatusCode.Failure, result, text);
});

m.MapGet("ApiAnnouncement/GetAnnouncements", (HttpContext c) =>
    Items(c, portal.Announcements.Where(a => a.StartDate <= DateTime.UtcNow && a.EndDate >= DateTime.UtcNow).OrderByDescending(a => a.StartDate).ToList()));
m.MapGet("ApiTargetedMessage/GetMessages", (HttpContext c) =>
{
    var items = portal.TargetedMessages.Concat(portal.SignedIn(c)?.TargetedMessages ?? []).ToList();
    return Api(c, items.Any() ? ApiStatusCode.Success : ApiStatusCode.NoDataReturned, new TargetedMessageModel { TargetedMessages = items });
});
m.MapGet("ApiMessaging/GetMessages", (HttpContext c) =>
    portal.SignedIn(c) is { } u ? Items(c, u.Messages.OrderByDescending(x => x.MessageDate).ToList()) : SignInNeeded(c, new List<MsgMessage>()));
m.MapGet("ApiCalendar/GetEvents", (HttpContext c, string portletId) =>
{
    var signedIn = portal.SignedIn(c) != null;
    return Items(c, portal.Calendars.GetValueOrDefault(portletId ?? "", []).Select(e => Portal.On(e, DateTime.UtcNow.Date))
        .Where(e => e != null && (signedIn || e.EventType is null or CalendarEventType.Event)).OrderBy(e => e.StartTime).ToList());
});
m.MapGet("ApiBlog/GetBlogByMenuId", (HttpContext c, string menuIdStr) =>
    Items(c, portal.Blogs.GetValueOrDefault(menuIdStr ?? "", []).OrderByDescending(b => b.Created).ToList()));
m.MapGet("ApiCampusMap/GetMapOverview", (HttpContext c, string mapMenuId) => portal.Maps.TryGetValue(mapMenuId ?? "", out var map)
    ? Api(c, ApiStatusCode.Success, map) : Api(c, ApiStatusCode.NoDataReturned, new CampusMapOverview { Maps = [], MapTypeCode = "" }));
m.MapGet("ApiCampusMap/GetMapList", (HttpContext c, string mapMenuId) =>
    Items(c, portal.Maps.TryGetValue(mapMenuId ?? "", out var map) ? map.Maps.ToList() : []));
m.MapGet("ApiCampusTour/GetTourOverview", (HttpContext c, string tourMenuId) => Found(c, portal.Tours.GetValueOrDefault(tourMenuId ?? "")));

m.MapPost("ApiLogin/CheckCredentials", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    var u = portal.User(f["username"]);
    var encrypted = string.Equals(f["encrypted"], "True", StringComparison.OrdinalIgnoreCase);
    if (u == null || (encrypted ? u.Encrypted : u.Password) != (string)f["password"])
        return Api<LoginModel>(c, ApiStatusCode.NotAuthenticated, null, "The user name or password is not correct.");
    SignOut(c);
    var id = Guid.NewGuid().ToString("N");
    portal.Sessions[id] = u.Name;
    c.Response.Cookies.Append(Portal.Cookie, id, new CookieOptions { Path = "/", HttpOnly = true });
    c.Items[Portal.Cookie] = u;
    return Api(c, ApiStatusCode.Success, new LoginModel { EncryptedPassword = u.Encrypted, DisplayName = u.DisplayName });
});
m.MapGet("ApiLogin/GetIsloggedIn", (HttpContext c) => Api(c, ApiStatusCode.Success, portal.SignedIn(c) != null));
m.MapGet("ApiLogin/Logout", (HttpContext c) =>
{
    SignOut(c);
    c.Response.Cookies.Delete(Portal.Cookie, new CookieOptions { Path = "/" });
    return Api(c, ApiStatusCode.Success, "You have been signed out.");
});
m.MapPost("ApiLogin/LoginMessagesViewed", async (HttpContext c) =>
{
    var viewed = Json<List<LoginMessageViewed>>((await c.Request.ReadFormAsync())["viewedMessagesJson"]) ?? [];
    var u = portal.SignedIn(c);
    if (u == null)
        return SignInNeeded(c, false);
    if (u.Profile.LoginMessages is { Messages: not null } lm)
    {
        lm.Messages = lm.Messages.Where(x => viewed.All(v => v.MessageId != x.PageID)).ToList();
        lm.MessagesFound = lm.Messages.Any();
    }
    return Api(c, ApiStatusCode.Success, true);
});

m.MapPost("ApiFeedback/PostData", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    if (!int.TryParse(f["Rank"], out var rank) || rank < 0 || rank > 5 || rank == 0 && string.IsNullOrWhiteSpace(f["Comments"]))
        return Api(c, ApiStatusCode.Failure, "Please give a rating or a comment.");
    portal.Logs["feedback"].Add(f.ToDictionary(p => p.Key, p => p.Value.ToString()));
    return Api(c, ApiStatusCode.Success, "OK");
});
m.MapPost("ApiErrorHandler/LogError", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    portal.Logs["errors"].Add(new { Type = (string)f["type"], Message = (string)f["message"], Source = (string)f["source"], Date = DateTime.UtcNow });
    return Api(c, ApiStatusCode.Success, new LogResult { Result = "Logged" });
});

m.MapGet("m/{menuId}/{controller}/{action?}", (HttpContext c, string menuId, string controller, string action) =>
{
    string E(string s) => WebUtility.HtmlEncode(s);
    var assignment = portal.Calendars.Values.SelectMany(e => e).FirstOrDefault(e => e.Id?.ToString() == (string)c.Request.Query["aId"]);
    var title = assignment?.Title ?? portal.Menu(menuId)?.Title ?? $"{controller}/{action}";
    var files = string.Concat(portal.Files.Keys.Select(n => $"<li><a href=\"/icsfs/{E(n)}?target=download\">{E(n)}</a></li>"));
    return Results.Content($"<!DOCTYPE html><html><head><title>{E(title)}</title></head><body><h1>{E(title)}</h1>"
        + $"<p id=\"page\">{E(controller)}/{E(action)}</p><p id=\"user\">{E(portal.SignedIn(c)?.DisplayName ?? "Guest")}</p>"
        + $"<ul>{files}</ul></body></html>", "text/html; charset=utf-8");
});
m.MapGet("icsfs/{name}", (string name) => FileReply(name));
app.MapGet("/icsfs/{name}", (string name) => FileReply(name));

app.MapGet("/state/{name}", (string name) =>
    portal.Logs.TryGetValue(name, out var log) ? Results.Text(JsonConvert.SerializeObject(log), "application/json") : Results.NotFound());
// Ends every session, as the portal does when sessions time out.
app.MapDelete("/state/sessions", () => { portal.Sessions.Clear(); return Results.NoContent(); });

app.Run();
