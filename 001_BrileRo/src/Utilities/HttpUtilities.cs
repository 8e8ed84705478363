/*
 * Sends the app's server requests and turns each outcome into an ApiResponse, so callers check
 * StatusCode instead of catching exceptions. LogInUser and LogOutUser get a new client and handler
 * from the platform service, have cookies read from the handler and store the client in
 * UserInfo.HttpClient. The other request methods send over that stored client, so one of those two
 * must run first. A timeout gets one retry, guarded by the shared _hasTaskCanceled flag.
 * GetResultAsync adds the base address and detects an expired session, which it reports to the
 * visible BusyPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using BrileRo.Interfaces;
using BrileRo.Models;
using BrileRo.Pages;
using Newtonsoft.Json;
using Plugin.Toasts;
using Xamarin.Essentials;
using Xamarin.Forms;
using mobile.Models;

namespace BrileRo.Utilities
{
        public static class HttpUtilities
        {
                /// <summary>
                /// Shared by every request method. While it is clear, a timed-out request gets one
                /// retry. It is set before that retry so a second timeout does not loop, and
                /// cleared once the retry is done.
                /// </summary>
                private static bool _hasTaskCanceled;

                /// <summary>
                /// Finds the page on screen. In flyout mode it is the current page of the
                /// NavigationPage in the MasterDetailPage's Detail; otherwise it is the current
                /// page of a root NavigationPage. Each step uses as and ?., so any other layout, or
                /// a current page that is not a BusyPage, makes this do nothing.
                /// </summary>
                public static void NetworkFailure()
                {
                        BusyPage busyPage;

                        if (AppInfo.AppMenuType == AppMenuType.FlyOut)
                                busyPage = (((Application.Current.MainPage as MasterDetailPage)?.Detail as
                                    NavigationPage)?.CurrentPage as BusyPage);
                        else
                                busyPage = ((Application.Current.MainPage as NavigationPage)?.CurrentPage as
                                    BusyPage);

                        busyPage?.NetworkFailure();
                }

                public static async Task<ApiResponse<LoginModel>> LogInUser(string userName, string password,
                    bool encrypted)
                {
                        // Each login gets its own client and handler from the platform service.
                        // The handler is kept so the platform service can read the cookies it
                        // holds after the response.
                        var result = DependencyService.Get<IPlatform>().GetHttpClientAndHandler();
                        var httpClient = result.client;
                        var handler = result.handler;
                        // Credentials go form-encoded, and encrypted is written with bool.ToString
                        // as "True" or "False".
                        var content = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("username", userName),
                            new KeyValuePair<string, string>("password", password),
                            new KeyValuePair<string, string>("encrypted", encrypted.ToString())
                        });

                        try
                        {
                                // Without an Internet connection nothing is sent and the fixed
                                // message is returned; this check sits inside the try, after the
                                // content is built.
                                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                                        return new ApiResponse<LoginModel>
                                        {
                                                StatusCode = mobile.Models.ApiStatusCode.NetworkFailure,
                                                StatusText =
                                                        "No Network Connection.  Please connect and try again"
                                        };

                                var url = AppInfo.APP_BASE + "ApiLogin/CheckCredentials";
                                var response = await httpClient.PostAsync(new Uri(url), content);
                                var jsonContent = await response.Content.ReadAsStringAsync();
                                DependencyService.Get<IPlatform>().GetCookiesFromHttpClientHandler(handler);

                                // The client becomes the shared one for every later request in
                                // this class. It is stored whenever a body was read, whatever
                                // login result that body holds.
                                UserInfo.HttpClient = httpClient;

                                // An empty body deserializes to null, which is returned as
                                // NetworkFailure with no StatusText.
                                return JsonConvert.DeserializeObject<ApiResponse<LoginModel>>(jsonContent) ??
                                       new ApiResponse<LoginModel> {StatusCode = mobile.Models.ApiStatusCode.NetworkFailure};
                        }
                        catch (System.Net.WebException we)
                        {
                                // A WebException becomes NetworkFailure with its message and,
                                // unlike the catch below, is neither reported nor retried.
                                return new ApiResponse<LoginModel>
                                {
                                        StatusCode = mobile.Models.ApiStatusCode.NetworkFailure,
                                        StatusText = we.Message
                                };
                        }
                        catch (Exception e)
                        {
                                // Exceptions whose type name begins with Java.Net are not
                                // reported; all others go to APIUtilities.PostError first.
                                if (!e.GetType().ToString().StartsWith("Java.Net"))
                                        APIUtilities.PostError(e);

                                // The type test is exact, so only TaskCanceledException itself
                                // triggers the retry; HttpClient raises it on a timeout. The
                                // recursive call repeats the whole login with a new client. With
                                // the flag set, a second timeout in the retry reaches the return
                                // below. Because the flag is static, a timeout in any other
                                // request during the retry is not retried either.
                                if (e.GetType() == typeof(TaskCanceledException) && !_hasTaskCanceled)
                                {
                                        _hasTaskCanceled = true;
                                        var retried = await LogInUser(userName, password, encrypted);
                                        _hasTaskCanceled = false;
                                        return retried;
                                }

                                // Cleared on every failure that is not retried, so a retry that
                                // fails some other way still leaves the flag clear.
                                _hasTaskCanceled = false;

                                return new ApiResponse<LoginModel>
                                {
                                        StatusCode = mobile.Models.ApiStatusCode.NetworkFailure,
                                        StatusText = e.Message
                                };
                        }
                }

                public static async Task<ApiResponse<string>> LogOutUser()
                {
                        try
                        {
                                // Logout also takes a new client and afterwards stores it as the
                                // shared one, like login. There is no separate WebException catch
                                // here, so a WebException is reported and returned like any other
                                // exception.
                                var result = DependencyService.Get<IPlatform>().GetHttpClientAndHandler();
                                var httpClient = result.client;
                                var handler = result.handler;

                                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                                        return new ApiResponse<string>
                                        {
                                                StatusCode = mobile.Models.ApiStatusCode.NetworkFailure,
                                                StatusText =
                                                        "No Network Connection.  Please connect and try again"
                                        };

                                var url = AppInfo.APP_BASE + "ApiLogin/Logout";
                                var response = await httpClient.GetAsync(new Uri(url));
                                var jsonContent = await response.Content.ReadAsStringAsync();
                                DependencyService.Get<IPlatform>().GetCookiesFromHttpClientHandler(handler);

                                UserInfo.HttpClient = httpClient;

                                return JsonConvert.DeserializeObject<ApiResponse<string>>(jsonContent) ??
                                       new ApiResponse<string> {StatusCode = mobile.Models.ApiStatusCode.NetworkFailure};
                        }
                        catch (Exception e)
                        {
                                if (!e.GetType().ToString().StartsWith("Java.Net"))
                                        APIUtilities.PostError(e);

                                if (e.GetType() == typeof(TaskCanceledException) && !_hasTaskCanceled)
                                {
                                        _hasTaskCanceled = true;
                                        var retried = await LogOutUser();
                                        _hasTaskCanceled = false;
                                        return retried;
                                }

                                _hasTaskCanceled = false;

                                return new ApiResponse<string>
                                {
                                        StatusCode = mobile.Models.ApiStatusCode.NetworkFailure,
                                        StatusText = e.Message
                                };
                        }
                }

                public static async Task<ApiResponse<T>> GetResponseAsync<T>(string url)
                {
                        // A null method selects GET.
                        return await GetResponseAsync<T>(url, null);
                }

                public static async Task<ApiResponse<T>> GetResponseAsync<T>(string url, string method)
                {
                        try
                        {
                                var httpMethod = HttpMethod.Get;

                                // Only "post", in any case, selects POST; null, "put" and every
                                // other value fall back to GET. A POST sent this way has no body.
                                if (!string.IsNullOrEmpty(method) && method.ToLower() == "post")
                                        httpMethod = HttpMethod.Post;

                                // Each call builds its own request message. A retry re-enters the
                                // method and builds a new one, since HttpClient does not send the
                                // same HttpRequestMessage twice.
                                var httpRequest = new HttpRequestMessage(httpMethod, url);

                                httpRequest.Headers.Add("User-Agent", AppInfo.UserAgent);

                                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                                        return new ApiResponse<T>
                                        {
                                                StatusCode = mobile.Models.ApiStatusCode.NetworkFailure,
                                                StatusText =
                                                        "No Network Connection.  Please connect and try again"
                                        };

                                // Sends over the client stored by LogInUser or LogOutUser.
                                var response = await UserInfo.HttpClient.SendAsync(httpRequest);
                                var content = await response.Content.ReadAsStringAsync();

                                // The body is expected to be ApiResponse JSON whatever the HTTP
                                // status, because the status code is never checked; an empty
                                // body counts as a failed connection.
                                return JsonConvert.DeserializeObject<ApiResponse<T>>(content) ??
                                       new ApiResponse<T> {StatusCode = mobile.Models.ApiStatusCode.NetworkFailure};
                        }
                        catch (System.Net.WebException we)
                        {
                                // Same as in LogInUser: NetworkFailure with the message, with no
                                // report and no retry.
                                return new ApiResponse<T>
                                {
                                        StatusCode = mobile.Models.ApiStatusCode.NetworkFailure,
                                        StatusText = we.Message
                                };
                        }
                        catch (Exception e)
                        {
                                if (!e.GetType().ToString().StartsWith("Java.Net"))
                                        APIUtilities.PostError(e);

                                // Same single retry as LogInUser, re-entering with the original
                                // url and method.
                                if (e.GetType() == typeof(TaskCanceledException) && !_hasTaskCanceled)
                                {
                                        _hasTaskCanceled = true;
                                        var retried = await GetResponseAsync<T>(url, method);
                                        _hasTaskCanceled = false;
                                        return retried;
                                }

                                _hasTaskCanceled = false;

                                return new ApiResponse<T>
                                {
                                        StatusCode = mobile.Models.ApiStatusCode.NetworkFailure,
                                        StatusText = e.Message
                                };
                        }
                }

                /// <summary>
                /// Every failure path returns null, so callers test for null. This is the only
                /// method here that itself shows a toast when offline.
                /// </summary>
                public static async Task<byte[]> DownloadFileAsync(string url)
                {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                                await HelperUtilities.DisplayToast(ToastNotificationType.Error, "No Network Connection",
                                        "Please connect and try again", 5);

                                return null;
                        }

                        try
                        {
                                return await UserInfo.HttpClient.GetByteArrayAsync(url);
                        }
                        catch (Exception e)
                        {
                                // Every exception is reported here, with no Java.Net filter.
                                APIUtilities.PostError(e);

                                if (e.GetType() == typeof(TaskCanceledException) && !_hasTaskCanceled)
                                {
                                        _hasTaskCanceled = true;
                                        var retried = await DownloadFileAsync(url);
                                        _hasTaskCanceled = false;
                                        return retried;
                                }

                                // Reached after a second timeout or any other error.
                                return null;
                        }
                }

                public static async Task<ApiResponse<T>> GetResultAsync<T>(string url)
                {
                        // Any url that does not contain URL_BASE is treated as relative and
                        // prefixed with APP_BASE: "News/List" becomes APP_BASE + "News/List". Full
                        // addresses under URL_BASE pass unchanged.
                        if (!url.Contains(AppInfo.URL_BASE))
                                url = AppInfo.APP_BASE + url;

                        var response = await GetResponseAsync<T>(url);

                        // Detects an expired session: the response is not a NetworkFailure, the
                        // app still thinks the user is logged in, and the response says otherwise.
                        // Excluding NetworkFailure keeps a failed connection from being read as a
                        // logout.
                        if (response.StatusCode != mobile.Models.ApiStatusCode.NetworkFailure &&
                            UserInfo.IsAuthenticated && !response.IsAuthenticated)
                        {
                                BusyPage busyPage;

                                if (AppInfo.AppMenuType == AppMenuType.FlyOut)
                                        busyPage =
                                            (((Application.Current.MainPage as MasterDetailPage)?.Detail as
                                                NavigationPage)?.CurrentPage as BusyPage);
                                else
                                        busyPage = ((Application.Current.MainPage as NavigationPage)?.CurrentPage as
                                            BusyPage);

                                // Assigns false, so later responses do not trigger the timeout
                                // again until UserInfo.IsAuthenticated becomes true again.
                                UserInfo.IsAuthenticated = response.IsAuthenticated;
                                // Uses the same page lookup as NetworkFailure. With no BusyPage on
                                // screen the flag still changes, but no page is told.
                                busyPage?.TimeOut();
                        }

                        return response;
                }

                public static async Task<ApiResponse<T>> PostContentAsync<T>(string url,
                    IEnumerable<KeyValuePair<string, string>> data)
                {
                        // Unlike GetResultAsync, url is used as given, so it must be absolute.
                        // Here the connectivity check sits outside the try.
                        var content = new FormUrlEncodedContent(data);

                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                                return new ApiResponse<T>
                                {
                                        StatusCode = mobile.Models.ApiStatusCode.NetworkFailure,
                                        StatusText = "No Network Connection.  Please connect and try again"
                                };

                        try
                        {
                                var request = new HttpRequestMessage(HttpMethod.Post, url);
                                request.Content = content;
                                request.Headers.Add("User-Agent", AppInfo.UserAgent);

                                // Sent with the same User-Agent as GetResponseAsync. As there, the
                                // HTTP status is not checked and the body is read as ApiResponse
                                // JSON.
                                var response = await UserInfo.HttpClient.SendAsync(request);
                                var jsonContent = await response.Content.ReadAsStringAsync();

                                return JsonConvert.DeserializeObject<ApiResponse<T>>(jsonContent) ??
                                       new ApiResponse<T> {StatusCode = mobile.Models.ApiStatusCode.NetworkFailure};
                        }
                        catch (Exception e)
                        {
                                // Failures of posts to a URL ending in LogError are returned
                                // without a report; all other exceptions, Java.Net ones included,
                                // are reported.
                                if (!url.EndsWith("LogError"))
                                        APIUtilities.PostError(e);

                                // The retry enumerates data again to build new form content, so
                                // data must be enumerable more than once.
                                if (e.GetType() == typeof(TaskCanceledException) && !_hasTaskCanceled)
                                {
                                        _hasTaskCanceled = true;
                                        var retried = await PostContentAsync<T>(url, data);
                                        _hasTaskCanceled = false;
                                        return retried;
                                }

                                // Failures that are not retried, WebException included, return
                                // Failure with no StatusText rather than NetworkFailure. This sets
                                // them apart from the offline and empty-body cases.
                                return new ApiResponse<T> {StatusCode = mobile.Models.ApiStatusCode.Failure};
                        }
                }

                public static string FormatUrl(string menuId, string controller, string action)
                {
                        // Example: FormatUrl("12", "News", "List") gives APP_BASE +
                        // "m/12/News/List". The parts are joined as given, without encoding.
                        return AppInfo.APP_BASE + "m/" + menuId + "/" + controller + "/" + action;
                }
        }
}
