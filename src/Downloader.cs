/*
 * Downloads one file at a time with WebClient and reports its progress and outcome. DownloadFile
 * starts an asynchronous download into a folder. WebClient's events update the progress fields
 * and, on completion, report the result to the GameInstaller singleton. A self-restarting
 * coroutine pushes progress to the Progress bar and launcher status twice a second. The
 * downloading flag is set when a download starts and cleared on completion; GameInstaller polls it
 * to sequence archives. Cancelling marks the download and removes the download folder.
 */
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;
using Sirenix.OdinInspector;
using UnityEngine;

public class Downloader : MonoBehaviour {
    private string currFilename;
    private string currUrl;

    [Header("Stats")]
    [Sirenix.OdinInspector.ReadOnly] public float progress;
    /// <summary>
    /// Holds kilobytes (bytes divided by 1000) as "received / total".
    /// </summary>
    [Sirenix.OdinInspector.ReadOnly] public string bytes;
    [Sirenix.OdinInspector.ReadOnly] public float currentMb;
    [Sirenix.OdinInspector.ReadOnly] public bool downloading = false;
    [Sirenix.OdinInspector.ReadOnly] public bool finished;

    private LauncherUI launcher;
    private GameInstaller installer;
    
    public static Downloader s;

    void Awake() {
        s = this;
    }
    
    void Start() {
        launcher = LauncherUI.s;
        installer = GameInstaller.s;
        
        StartCoroutine(WhileDownloading());
    }

    private WebClient client;
    private bool cancelled = false;

    /// <summary>
    /// The sentinel "def" selects PathMgr's download folder. The file name is the URL's last
    /// segment, so a URL ending in /b.7z saves as b.7z inside path.
    /// </summary>
    public void DownloadFile(string url, string path = "def") {
        if (path == "def") path = PathMgr.s.downloadPath;
        Directory.CreateDirectory(path);

        if (installer != null)
            installer.OnStartDownloading();
        
        currUrl = url;
        currFilename = Path.GetFileName(currUrl);

        print("Downloading " + currUrl);
        cancelled = false;
        client = new WebClient();
        client.DownloadFileAsync(new System.Uri(currUrl), Path.Combine(path, currFilename));
        downloading = true;
        
        client.DownloadProgressChanged += client_DownloadProgressChanged;
        client.DownloadFileCompleted += DownloadFileCompleted;
    }

    IEnumerator WhileDownloading() {
        // Updates only while a download is active and below 99.9 percent. The coroutine then
        // restarts itself after the wait, so this check repeats every half second.
        if (downloading && progress < 99.9f) {
            SetProgress(progress, true, 0.1f);
                
            // For example, progress 42.6 shows "43%" and currentMb 12.34 shows "12.3 MB".
            string pr = Mathf.RoundToInt(progress) + "%";
            string m = currentMb.ToString("0.0") + " MB";


            if (launcher != null) {
                launcher.SetStatus("Downloading File: " + pr + " (" + m + ")");    
            }
        }
        
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(WhileDownloading());
    }

    /// <summary>
    /// Cancelled and failed downloads both report success false to the installer; finished is set
    /// in every branch.
    /// </summary>
    private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
        print("downloading false");
        downloading = false;
        ((WebClient)sender).Dispose();
        
        
        
        
        // Resets the current-file bar before the outcome is reported.
        SetProgress(0, true, 0.1f);

        if (cancelled) {
            Debug.Log("Cancelled");
            if (Directory.Exists(PathMgr.s.downloadPath))
                Directory.Delete(PathMgr.s.downloadPath, true);
            
            if (installer != null)
                installer.OnDoneDownloading(Path.Combine(PathMgr.s.downloadPath, currFilename), false);
            
            finished = true;
        }
        else {
            if (e.Error == null) {
                Debug.Log("Completed");
                
                if (installer != null)
                    installer.OnDoneDownloading(Path.Combine(PathMgr.s.downloadPath, currFilename));
                
                finished = true;
            } else {
                Debug.Log(e.Error.ToString());

                if (installer != null)
                    installer.OnDoneDownloading(Path.Combine(PathMgr.s.downloadPath, currFilename), false);

                finished = true;
            }
        }
    }

    private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
        // The float cast comes before the multiply, which avoids integer division: 5,000,000 of
        // 20,000,000 bytes gives 25.
        progress = (float)e.BytesReceived * 100 / e.TotalBytesToReceive;
        
        bytes = e.BytesReceived / 1000 + " / " + e.TotalBytesToReceive / 1000;

        // 1048576 bytes per MB, so 2,097,152 bytes gives 2.0.
        currentMb = e.BytesReceived / 1048576.0f;
    }

    /// <summary>
    /// cancelled is set before CancelAsync so the completion handler takes the cancelled branch. If
    /// no download is running, the folder is removed here directly.
    /// </summary>
    public void CancelDownload() {
        cancelled = true;
        
        if (client != null) 
            client.CancelAsync();

        if (!downloading && Directory.Exists(PathMgr.s.downloadPath))
            Directory.Delete(PathMgr.s.downloadPath, true);
    }

    /// <summary>
    /// Disabling the component cancels any running download.
    /// </summary>
    void OnDisable() {
        CancelDownload();
    }

    /// <summary>
    /// A negative tweenTime calls the overloads without a duration; current picks the current-file
    /// bar over the total bar. Does nothing when no Progress instance exists.
    /// </summary>
    void SetProgress(float prg, bool current, float tweenTime = -1) {
        if (Progress.s == null) return;
        
        if (tweenTime >= 0) {
            if (current)
                Progress.s.SetCurrentProgress(prg, tweenTime);
            else
                Progress.s.SetTotalProgress(prg, tweenTime);
        }
        else {
            if (current)
                Progress.s.SetCurrentProgress(prg);
            else
                Progress.s.SetTotalProgress(prg);
        }
    }
}
