/*
 * Hosts the Xamarin.Forms app on Android and handles the platform side of file downloads. OnCreate
 * initializes Forms and the plugins, fills AppInfo, registers the platform services and loads App,
 * choosing notification start mode when the launch intent has extras. OnNewIntent does the same
 * for a notification tap while the activity is alive. A download goes through
 * GetStoragePermissionsAsync, then OnRequestPermissionsResult if permission must be asked, then
 * PerformDownloadFile, which enqueues it with DownloadManager and registers the receiver. The
 * receiver calls OpenDownloadedFile through the static Instance, and the state shared along that
 * path lives in _requestUrl, _fileName, _fileType, _downloadManager and _id.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.WindowsAzure.MobileServices;
using Firebase;
using System.Collections.Generic;
using BrileRo.Models;
using Android;
using Android.Content.PM;
using Xamarin.Essentials;
using Android.Gms.Common;
using Plugin.Toasts;
using BrileRo.Utilities;
using Xamarin.Forms;
using Android.Util;
using System.IO;
using Android.Net;
using BrileRo.Helpers;
using Xamarin.Forms.Platform.Android;

namespace BrileRo.Droid.Activities
{
    [Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Theme = "@android:style/Theme.Holo.Light", LaunchMode = LaunchMode.SingleTask, WindowSoftInputMode = Android.Views.SoftInput.AdjustPan)]
    public class MainActivity : FormsApplicationActivity
    {
        /// <summary>
        /// Request code passed to RequestPermissions and matched in OnRequestPermissionsResult to
        /// recognise the storage request.
        /// </summary>
        const int RequestStorageId = 154284;
        /// <summary>
        /// Set in OnCreate and read through Instance by the download receiver and
        /// Platform.DownloadFile; it is null until the first OnCreate.
        /// </summary>
        static MainActivity _instance;
        App _app;
        /// <summary>
        /// URL waiting for the permission answer; a second request before the answer replaces it,
        /// so only the last URL downloads.
        /// </summary>
        string _requestUrl;
        string _fileName;
        /// <summary>
        /// Extension taken from the file name in PerformDownloadFile and read in OpenDownloadedFile
        /// to pick the MIME type.
        /// </summary>
        string _fileType;
        /// <summary>
        /// Non-null once a download has been enqueued, which is also when the receiver was
        /// registered; OnDestroy uses that to decide whether to unregister.
        /// </summary>
        DownloadManager _downloadManager;
        readonly DownloadCompleteBroadcastReciever _downloadCompleteBroadcastReciever = new DownloadCompleteBroadcastReciever();
        /// <summary>
        /// Id returned by Enqueue for the tracked download; OpenDownloadedFile resets it to 0 after
        /// handling it.
        /// </summary>
        long _id;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Forms must be initialized before LoadApplication creates any Forms page below.
            Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            // Instance is published before App is created, so code reached while loading the app
            // can already use it.
            _instance = this;
            CurrentPlatform.Init();
            Xamarin.Essentials.Platform.Init(this, bundle);

            //Pull To Refresh
            Refractored.XamForms.PullToRefresh.Droid.PullToRefreshLayoutRenderer.Init();

            // AppInfo is filled before the services are registered and the app is loaded;
            // NotifierService uses AppId as the notification channel id and DisplayName as its
            // name.
            AppInfo.AppId = PackageManager.GetPackageInfo(PackageName, 0).PackageName;
            AppInfo.DisplayName = ApplicationInfo.LoadLabel(PackageManager);
            AppInfo.AppVersion = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            // The custom format splits the version code into digit groups, e.g. 1234567890 becomes
            // "123-456789-0".
            AppInfo.AppBuild = PackageManager.GetPackageInfo(PackageName, 0).VersionCode.ToString("###-######-#");
            AppInfo.UserAgent = $" BrileRo {AppInfo.AppVersion}";

            DependencyService.Register<ToastNotificatorImplementation>();
            ToastNotificatorImplementation.Init(this);
            DependencyService.Register<BrileRo.Interfaces.IPlatform, Classes.Platform>();
            DependencyService.Register<BrileRo.Interfaces.INotifierService, Classes.NotifierService>();
            DependencyService.Register<BrileRo.Interfaces.IFileHelpers, Classes.FileHelpers>();

            //Push Notification Data
            if (Intent.Extras != null)
            {
                // Each extra is logged as a string; GetString gives null for non-string values
                // such as the int "count" put by NotifierService.
                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                    Log.Debug("MainActivity", "Key: {0} Value: {1}", key, value);
                }
                // Any extras at all select notification start mode; the notification intent built
                // by NotifierService carries them, while the plain intent from SplashActivity has
                // none.
                _app = new App(StartType.Notification);
            }
            else
            {
                _app = new App();
            }
            // Failures while loading the app or checking Play services are sent to
            // APIUtilities.PostError instead of escaping OnCreate.
            try
            {
                LoadApplication(_app);
                // The result is not used here; the method itself shows the toast and may finish
                // the activity.
                IsPlayServicesAvailable();
            }
            catch (Exception e)
            {
                APIUtilities.PostError(e);
            }

        }

        /// <summary>
        /// async void so the override can await App.ShouldGoBack; with no App yet, back behaves
        /// normally.
        /// </summary>
        public override async void OnBackPressed()
        {
            if (_app == null || (await _app.ShouldGoBack()))
            {
                base.OnBackPressed();
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            // With SingleTask launch mode and the notification's SingleTop|ClearTop flags, a
            // notification tap on a running activity arrives here instead of in OnCreate.
            if (intent.Extras != null)
            {
                if (intent.Extras.ContainsKey("type"))
                {
                    var messageType = intent.Extras.GetString("type");
                    if (messageType == "notification")
                    {
                        // All of the app's notifications are cleared, not only the tapped one,
                        // before App restarts in notification mode.
                        var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
                        notificationManager?.CancelAll();

                        // _app is set in OnCreate, which runs before any OnNewIntent on the same
                        // instance.
                        _app.StartApp(StartType.Notification);

                    }
                }
            }

            base.OnNewIntent(intent);
        }

        protected override void OnDestroy()
        {
            // The notification service is stopped together with the activity.
            BrileRo.Classes.Notifier.Current.StopNotifications();
            // Downloads register the receiver on this activity, so it goes with the activity.
            if (_downloadManager != null)
            {
                UnregisterReceiver(_downloadCompleteBroadcastReciever);
            }
            base.OnDestroy();
        }

        public static MainActivity Instance => _instance;

        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                // A user-resolvable error only shows a toast with the system's message and keeps
                // the activity running; any other error also finishes it.
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    RunOnUiThread(async () => await HelperUtilities.DisplayToast(ToastNotificationType.Error, Globalization.TXT_GOOGLE_APIS_ERROR_TITLE, GoogleApiAvailability.Instance.GetErrorString(resultCode), 5));
                }
                else
                {
                    RunOnUiThread(async () => await HelperUtilities.DisplayToast(ToastNotificationType.Error, Globalization.TXT_GOOGLE_APIS_ERROR_TITLE, Globalization.TXT_DEVICE_NOT_SUPPORTED, 5));
                    Finish();
                }
                return false;
            }
            else
            {
                return true;
            }
        }



        public void GetStoragePermissionsAsync(string url)
        {
            string[] storagePermissions =
            {
                Manifest.Permission.WriteExternalStorage,
                Manifest.Permission.ReadExternalStorage
            };

            // Only write permission is checked; when it is held the download starts at once,
            // otherwise both storage permissions are requested and the URL waits in _requestUrl.
            if (CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {
                PerformDownloadFile(url);
            }
            else
            {
                _requestUrl = url;
                RequestPermissions(storagePermissions, RequestStorageId);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials gets the result first so its own permission requests complete; the
            // storage request code is handled afterwards.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == RequestStorageId)
            {
                // Only the first result, write storage, decides whether the waiting URL downloads.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    PerformDownloadFile(_requestUrl);
                }
                else
                {
                    // Not awaited; the method returns while the toast is still shown.
                    HelperUtilities.DisplayToast(ToastNotificationType.Warning, "Download Issue", "The file can not be downloaded and stored without the proper permissions ", 5);
                }
            }
        }

        public void PerformDownloadFile(string url)
        {
            //Get the path for the download
            Android.Net.Uri urlToDownload = Android.Net.Uri.Parse(url);
            // The file name is the text between "/icsfs/" (7 characters, hence +7) and "?target",
            // e.g. ".../icsfs/report.pdf?target=x" gives "report.pdf" and type "pdf"; the URL must
            // contain "?target" after "/icsfs/" for the Remove calls to succeed.
            var startOfFileName = url.IndexOf("/icsfs/") + 7;
            var endOfFileName = url.IndexOf("?target");

            //Get the file name and type
            _fileName = url.Remove(endOfFileName).Remove(0, startOfFileName);
            // The type is everything after the last dot; a name without a dot gives the whole
            // name, since -1 + 1 removes nothing.
            _fileType = _fileName.Remove(0, _fileName.LastIndexOf(".") + 1);

            // Both paths are fully resolved so a name such as "../x.pdf" that leaves Downloads is
            // caught; the trailing separator in the prefix stops a sibling folder like
            // "Downloads2" from passing the check.
            var downloadDirectory = System.IO.Path.GetFullPath(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath);
            var targetPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(downloadDirectory, _fileName));
            var downloadDirectoryPrefix = downloadDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            if (!targetPath.StartsWith(downloadDirectoryPrefix, StringComparison.Ordinal))
            {
                HelperUtilities.DisplayToast(ToastNotificationType.Error, "Download Issue", "The file can not be downloaded because its name is not valid.", 5);
                return;
            }

            //Create the download request
            DownloadManager.Request request = new DownloadManager.Request(urlToDownload);

            //Define where the file will download
            request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, _fileName);
            // The system shows a notification while downloading and keeps it after completion.
            request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
            request.SetTitle(_fileName);

            //Initialize download manager and Enqueue download manager request
            _downloadManager = (DownloadManager)Android.App.Application.Context.GetSystemService(Context.DownloadService);
            // The id is kept so OpenDownloadedFile can match the completion broadcast.
            _id = _downloadManager.Enqueue(request);

            // Register for download broadcast events
            RegisterReceiver(_downloadCompleteBroadcastReciever, new IntentFilter(DownloadManager.ActionDownloadComplete));
        }

        /// <summary>
        /// Called from the download receiver with the completed download's id; it depends on
        /// _downloadManager, _id and _fileType set by PerformDownloadFile.
        /// </summary>
        public async void OpenDownloadedFile(long id)
        {
            // The receiver is declared in the manifest and registered for each download, so a
            // completion arrives more than once: only the tracked download opens, and only once.
            if (id != _id)
            {
                return;
            }
            _id = 0;

            try
            {
                Android.Net.Uri fileUri = _downloadManager.GetUriForDownloadedFile(id);
                string contentType = string.Empty;

                switch (_fileType.ToLower())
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

                Intent intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(fileUri, contentType);
                // NewTask is needed because the viewer is started from the application context,
                // not from an activity.
                intent.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);


            }
            catch (Exception e)
            {
                //Notify user opening file failed
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, "Open File Error", "There was an error opening this file.  " + e?.Message, 5);
                APIUtilities.PostError(e);
            }
        }

        /// <summary>
        /// Shows an alert with the exception's message under the given title.
        /// </summary>
        void CreateAndShowDialog(Exception exception, String title)
        {
            CreateAndShowDialog(exception.Message, title);
        }

        void CreateAndShowDialog(string message, string title)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);

            builder.SetMessage(message);
            builder.SetTitle(title);
            builder.SetCancelable(true);
            // The button's handler does nothing; tapping it or outside the dialog only dismisses
            // it.
            builder.SetNeutralButton("Ok", OnClose);
            builder.Create().Show();
        }

        void OnClose(System.Object sender, DialogClickEventArgs e)
        {

        }

        protected override void OnPause()
        {
            base.OnPause();
            // Subscribers to "Xamarin.ControlWebViewState" receive 0 here and 1 from OnResume,
            // with this activity as sender.
            MessagingCenter.Send(this, "Xamarin.ControlWebViewState", 0);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            MessagingCenter.Send(this, "Xamarin.ControlWebViewState", 1);
        }
    }
}
