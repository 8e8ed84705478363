using Android.App;
using Android.Content;

namespace BrileRo.Droid.Activities
{

    /// <summary>
    /// Declared in the manifest, and also registered at runtime by PerformDownloadFile.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { DownloadManager.ActionDownloadComplete })]
    public class DownloadCompleteBroadcastReciever : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == DownloadManager.ActionDownloadComplete)
            {
                // MainActivity opens the completed download only when it is the one it tracks.
                MainActivity.Instance?.OpenDownloadedFile(intent.GetLongExtra(DownloadManager.ExtraDownloadId, -1));
            }
        }
    }

}
