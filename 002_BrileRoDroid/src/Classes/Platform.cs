/*
 * Android side of the shared IPlatform interface: it moves cookies between the WebView's
 * CookieManager and HttpClient handlers through UserInfo.CookieList, saves byte arrays to the
 * Downloads folder and opens them, and passes URL downloads to MainActivity. GetCookiesFromWebview
 * rebuilds the list from the WebView and then builds UserInfo.HttpClient from it;
 * GetCookiesFromHttpClientHandler rebuilds it from a handler and copies it back into the WebView.
 * GetHttpClientAndHandler reads the list, so it reflects whichever of those ran last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Webkit;
using BrileRo.Droid.Classes;
using BrileRo.Helpers;
using BrileRo.Interfaces;
using BrileRo.Models;
using CookieManager = Android.Webkit.CookieManager;
using IPlatform = BrileRo.Interfaces.IPlatform;
using BrileRo.Utilities;
using Plugin.Toasts;
using Android.OS;
using System.IO;

namespace BrileRo.Droid.Classes
{
    class Platform : IPlatform
    {

        #region WebView Methods

        /// <summary>
        /// Clear WebView Cache for both Android and Xamarin.Forms
        /// </summary>
        public void ClearWebViewCache()
        {
            // The WebView cache is shared by the app's WebViews, so clearing it through a
            // throwaway instance affects the Forms WebView too; true also removes disk files.
            var wv = new WebView(Android.App.Application.Context);
            wv.ClearCache(true);
        }
        #endregion

        #region NETWORKING METHODS

        public void GetCookiesFromWebview()
        {
            // The list is replaced, not merged; a domain whose URI lookup returns no cookies gets
            // no entry.
            UserInfo.CookieList = new List<DomainCookies>();
            foreach (var cookieURI in UserInfo.Domains)
            {
                CookieCollection cookieCollection = new CookieCollection();
                var cookieURIString = CookieManager.Instance.GetCookie(cookieURI.ToString());
                // Host-only lookup, used below to decide the Secure flag.
                var cookieDNSString = CookieManager.Instance.GetCookie(cookieURI.DnsSafeHost);
                if (!string.IsNullOrWhiteSpace(cookieURIString))
                {
                    // Cookie text like "a=1; b=2" splits on ';' into "a=1" and " b=2"; pieces
                    // without '=' are dropped.
                    foreach (string cookieParts in cookieURIString.Split(';').Where(cp => cp.Contains("=")))
                    {
                        // Splitting at the first '=' only keeps values that contain '=' whole,
                        // e.g. "t=ab==" gives "t" and "ab==".
                        string[] cookiePartsSplit = cookieParts.Split(new[] { '=' }, 2);
                        if (cookiePartsSplit.Length >= 2)
                        {
                            // Anything from the first ':' in the name on is cut off, so "sid:x"
                            // becomes "sid".
                            cookiePartsSplit[0] = cookiePartsSplit[0].Contains(":") ? cookiePartsSplit[0].Substring(0, cookiePartsSplit[0].IndexOf(":")) : cookiePartsSplit[0];
                            // Secure is set when the name, still with its leading space, does not
                            // occur in the host-only cookie string, or that string is null; e.g.
                            // with host string "a=1", cookie "a" gets no Secure and " b" gets it.
                            var isDomain = !(cookieDNSString?.Contains(cookiePartsSplit[0]) ?? false);
                            cookieCollection.Add(new Cookie { Name = cookiePartsSplit[0].TrimStart(), Value = cookiePartsSplit[1], Path = "/", HttpOnly = true, Secure = isDomain });
                        }
                    }
                    UserInfo.CookieList.Add(new DomainCookies { Domain = cookieURI, CookieCollection = cookieCollection });
                }
            }

            // UserInfo.HttpClient is rebuilt from the new list so later requests send these
            // cookies.
            UserInfo.HttpClient = GetHttpClient();
        }

        public void GetCookiesFromHttpClientHandler(HttpClientHandler handler)
        {
            UserInfo.CookieList = new List<DomainCookies>();
            foreach (var cookieURI in UserInfo.Domains)
            {
                // CookieContainer.GetCookies returns the handler's cookies that match each domain
                // URI.
                UserInfo.CookieList.Add(new DomainCookies { Domain = cookieURI, CookieCollection = handler.CookieContainer.GetCookies(cookieURI) });
            }

            //Assign Cookies to WebView
            var cookieManager = CookieManager.Instance;
            // WebView cookies are wiped first so afterwards it holds only the handler's cookies.
            cookieManager.RemoveAllCookie();
            foreach (var cookieDomain in UserInfo.CookieList)
            {
                Cookie[] cookieColl = new Cookie[cookieDomain.CookieCollection.Count];
                cookieDomain.CookieCollection.CopyTo(cookieColl, 0);
                foreach (var cookie in cookieColl)
                {
                    var cookieValue = cookie.Value;
                    var cookieDomainValue = cookie.Domain;
                    var cookieName = cookie.Name;

                    // cookie.Domain serves as the URL and only name=value is copied, so path,
                    // expiry and flags are not carried over.
                    cookieManager.SetCookie(cookieDomainValue, cookieName + "=" + cookieValue);

                }
            }

        }

        public HttpClient GetHttpClient()
        {
            return GetHttpClientAndHandler().client;
        }

        public (HttpClient client, HttpClientHandler handler) GetHttpClientAndHandler()
        {
            // A new handler is built per call and loaded with every domain's cookies from
            // UserInfo.CookieList; it is returned too so its CookieContainer can be read after
            // requests, e.g. by GetCookiesFromHttpClientHandler.
            var handler = new HttpClientHandler();
            foreach (var cookieDomain in UserInfo.CookieList)
            {
                handler.CookieContainer.Add(cookieDomain.Domain, cookieDomain.CookieCollection);
            }
            var httpClient = new HttpClient(handler);

            return (httpClient, handler);

        }

        public void DeleteAllCookies()
        {
        }

        /// <summary>
        /// async void: callers cannot await it, and each error ends in a toast and PostError
        /// inside.
        /// </summary>
        public async void SaveAndOpenFile(byte[] fileBytes, string fileName, string fileType)
        {
            string localPath = string.Empty;
            try
            {
                // Same containment check as MainActivity.PerformDownloadFile: a name like
                // "../a.pdf" resolves outside Downloads and throws, which the outer catch reports
                // as a save error.
                var downloadDirectory = System.IO.Path.GetFullPath(System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads));
                localPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(downloadDirectory, fileName));
                var downloadDirectoryPrefix = downloadDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                if (!localPath.StartsWith(downloadDirectoryPrefix, StringComparison.Ordinal))
                {
                    throw new ArgumentException("Invalid file name", nameof(fileName));
                }
                // WriteAllBytes overwrites an existing file of the same name.
                System.IO.File.WriteAllBytes(localPath, fileBytes);

                //Notify user the file is saved
                HelperUtilities.DisplayToast(ToastNotificationType.Success, "File Saved", "This file was saved to your download directory", 2);

                //Open the file
                try
                {
                    // Opening has its own try, so a failure here reports an open error while the
                    // saved file stays in place.
                    string contentType = string.Empty;

                    // Same extension-to-MIME table as MainActivity.OpenDownloadedFile; fileType
                    // may arrive upper-case.
                    switch (fileType.ToLower())
                    {
                        case "doc":
                        case "docx":
                            contentType = "application/msword";
                            break;
                        case "pdf":
                            contentType = "application/pdf";
                            break;
                        case "xls":
                        case "xlsx":
                            contentType = "application/vnd.ms-excel";
                            break;
                        case "ppt":
                        case "pptx":
                            contentType = "application/vnd.ms-powerpoint";
                            break;
                        case "jpg":
                        case "jpeg":
                            contentType = "image/jpeg";
                            break;
                        case "png":
                            contentType = "image/png";
                            break;
                        default:
                            contentType = "*/*";
                            break;
                    }

                    var action = Intent.ActionView;
                    var fileURI = Android.Net.Uri.FromFile(new Java.IO.File(localPath));
                    Intent intent = new Intent(action);
                    intent.SetDataAndType(fileURI, contentType);
                    intent.SetFlags(ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(intent);


                }
                catch (Exception oe)
                {
                    //Notify user opening file failed
                    await HelperUtilities.DisplayToast(ToastNotificationType.Error, "Open File Error", "There was an error opening this file.  " + oe?.Message, 5);
                    APIUtilities.PostError(oe);
                }

            }
            catch (Exception e)
            {
                //Notify user saving file failed
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, "Save Error", "There was an error saving this file.  " + e?.Message, 5);
                APIUtilities.PostError(e);
            }
        }

        public async void DownloadFile(string url)
        {
            // Below Android 6.0 (M) storage permission is granted at install, so the download
            // starts directly.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                Activities.MainActivity.Instance.PerformDownloadFile(url);
                return;
            }

            // Depends on MainActivity having been created; Instance is null before that.
            Activities.MainActivity.Instance.GetStoragePermissionsAsync(url);
        }
        #endregion


    }
}
