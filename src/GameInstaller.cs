/*
 * Installs, verifies and uninstalls games. DownloadAndInstall removes the old copy, then downloads
 * each archive through Downloader. OnDoneDownloading starts extracting each 7z on success, so the
 * next download overlaps the previous extraction. After the loop it saves integrity.txt into the
 * game folder, and IsValid later checks that every listed file exists. busy marks an install in
 * progress and makes IsValid fail. downloadFailed and Extract7z.failed stop the loop.
 */
using System.Collections;
using System.IO;
using Sirenix.OdinInspector;
using UnityEngine;

public class GameInstaller : MonoBehaviour {
    public bool updateAvailable;

    public bool busy;

    private Game installing;
    private bool downloadFailed;

    public static GameInstaller s;

    private void Awake() {
        s = this;
    }

    public void SetGame(Game newGame) {
        GameTabUI.s.selectedGame = newGame;
    }
    
    public void Install() {
        bool isValid = IsValid(GameTabUI.s.selectedGame);
        
        // Downloads when an update is flagged or the installed copy fails the integrity check;
        // IsValid also returns false while busy.
        if (updateAvailable || !isValid) {
            //lets download 3008
            Download(GameTabUI.s.selectedGame);
        }
        else {
            print("Can't download! Update avail: " + updateAvailable + ", game valid: " + isValid);
        }

    }

    public void Download(Game g) {
        busy = true;
        LauncherUI.s.UpdateState();
        StartCoroutine(DownloadAndInstall(g));
    }

    private IEnumerator DownloadAndInstall(Game g) {
        installing = g;
        downloadFailed = false;
        Extract7z.s.failed = false;
        // Uninstall only starts the DoUninstall coroutine; the half-second wait gives it a head
        // start but does not wait for it to finish.
        Uninstall(g);
        yield return new WaitForSeconds(0.5f);

        float pr = 0;
        
        Progress.s.SetTotalProgress(pr);

        string[] archives = g.archives;
        
        
        float[] weights = g.progressWeights;

        // weights is indexed in step with archives and must be at least as long. Weights 30 and 70
        // give a total of 30 after the first archive and 100 after the second.
        for (int i = 0; i < archives.Length; i++) {
            // The previous archive's extraction must finish before the next download starts, and
            // its failure stops the loop.
            while (Extract7z.s.busy)
                yield return new WaitForEndOfFrame();
            if (downloadFailed || Extract7z.s.failed) break;
            
            Progress.s.SetCurrentProgress(0, 0, true);

            
            print("String: " + g.gameFilesUrl + "," + GamesMgr.s.GetLatestVer(g) + "," + archives[i]);
            Downloader.s.DownloadFile(Path.Combine(g.gameFilesUrl, GamesMgr.s.GetLatestVer(g), archives[i]));
            LauncherUI.s.SetStatus("Installing Game (" + (i + 1) + "/" + archives.Length + ")", false);

            while (!Downloader.s.downloading) yield return new WaitForEndOfFrame(); //yield until we wanna start checking for completion
            while (Downloader.s.downloading) yield return new WaitForEndOfFrame(); //yield until download completes

            pr += weights[i];
            Progress.s.SetTotalProgress(pr);
        }
        
        
        while (Downloader.s.downloading) 
            yield return new WaitForEndOfFrame(); //yield one last time


        while (Extract7z.s.busy)
            yield return new WaitForEndOfFrame(); 
        
        // Saved straight into the game folder. Its name contains no ".7z", so OnDoneDownloading
        // starts no extraction for it.
        Downloader.s.DownloadFile(Path.Combine(g.gameFilesUrl, GamesMgr.s.GetLatestVer(g), "integrity.txt"), GetGamePath(g));
        while (Downloader.s.downloading) 
            yield return new WaitForEndOfFrame();

        // On failure the download folder is kept and the game folder stays as extracted so far.
        if (downloadFailed || Extract7z.s.failed) {
            LauncherUI.s.SetStatus("Installation failed.", false);
            busy = false;
            LauncherUI.s.UpdateState();
            yield break;
        }
        
        yield return new WaitForSecondsRealtime(0.5f);
        
        // The temporary download folder is removed only after a successful install.
        Directory.Delete(PathMgr.s.downloadPath, true);
        
        print("Game installed.");
        LauncherUI.s.SetStatus("Installed SCP-3008.", false);
        LauncherUI.s.SetStatus("", true);
        Progress.s.SetCurrentProgress(0, 0.1f);
        Progress.s.SetTotalProgress(0, 0.1f);

        busy = false;
        LauncherUI.s.RefreshInstalledVer(true);
    }

    private IEnumerator InstallStatus() {
        LauncherUI.s.SetInstallText("Installing...");
        
        yield return new WaitForSecondsRealtime(0.5f);
        
        while (Extract7z.s.busy)
            yield return new WaitForEndOfFrame();
        
        LauncherUI.s.SetInstallText("");
    }

    [Button]
    public void VerifyCurrentInstallation() {
        print(IsValid(GameTabUI.s.selectedGame));
    }
    
    /// <summary>
    /// Valid means not busy, integrity.txt exists with more than five lines, and every line of
    /// three or more characters names an existing file under the game folder. A list of four lines
    /// fails whatever it contains.
    /// </summary>
    public bool IsValid(Game game) {
        //busy state, dont let downloading/extraction step on top of eachother
        if (busy) return false;
        
        string path = Path.Combine(GetGamePath(game), "integrity.txt");

        if (!File.Exists(path)) {
            return false;
        }

        string[] lines = File.ReadAllLines(path);
        if (lines.Length <= 5) return false;

        foreach (string line in lines) {
            // This also skips empty lines such as a trailing one.
            if (line.Length < 3) continue; //ignore way too short lines

            string expectedPath = Path.Combine(GetGamePath(game), line);
            if (!File.Exists(expectedPath)) {
                print("Game installation is missing " + line);
                return false;
            }
        }
        
        return true;
    }

    public void OnStartDownloading() {
    }
    
        /// <summary>
        /// Extraction targets the folder of the game stored in installing by DownloadAndInstall.
        /// </summary>
        public void OnDoneDownloading(string path, bool success = true) {
        Progress.s.SetCurrentProgress(0, 0.1f);
        if (!success) downloadFailed = true;

        if (success && path.Contains(".7z")) {
            LauncherUI.s.SetStatus("Installing game file...");
            Extract7z.s.Extract(path, GetGamePath(installing));

            StartCoroutine(InstallStatus());
        }
    }

    public void UninstallCurrentGame() {
        StartCoroutine(DoUninstall(GameTabUI.s.selectedGame));
    }

    public void Uninstall(Game g) {
        StartCoroutine(DoUninstall(g));
    }

    /// <summary>
    /// If the folder is absent, only the status text changes; progress and the launcher state are
    /// left as they were.
    /// </summary>
    IEnumerator DoUninstall(Game g) {
        LauncherUI.s.SetStatus("Uninstalling...", false);

        if (!Directory.Exists(GetGamePath(g)))
            yield break;
            
        Progress.s.SetTotalProgress(25, 0);
        Directory.Delete(GetGamePath(g), true);
        
        yield return new WaitForSeconds(0);
        Progress.s.SetTotalProgress(50, 0);

        // After the delete, this waits until the integrity check fails, which happens once
        // integrity.txt is gone.
        while (IsValid(g))
            yield return new WaitForSeconds(0.2f);
        
        Progress.s.SetTotalProgress(100, 0);

        yield return new WaitForSeconds(0.1f);
        Progress.s.SetTotalProgress(0, 0, true);

        LauncherUI.s.SetStatus(LauncherUI.s.defaultStatus, false);
        
        LauncherUI.s.RefreshInstalledVer(true);
        LauncherUI.s.UpdateState();
    }

    public string GetGameExe(Game game) {
        return Path.Combine(GetGamePath(game), game.exeName);
    }

    public string GetGamePath(Game game) {
        return Path.Combine(PathMgr.s.gamesPath, game.folderName);
    }
    
    public string GetCurrentGamePath() {
        return GetGamePath(GameTabUI.s.selectedGame);
    }
}
