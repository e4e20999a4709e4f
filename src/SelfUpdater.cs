/*
 * Checks whether the launcher itself is outdated before the main scene loads. The installed
 * version comes from ver.txt in the launcher data folder, falling back to Application.version, and
 * is compared as text with a string fetched from versionUrl. If the two differ and compatCheck
 * allows it, Downloader fetches update.7z, Extract7z unpacks it into the data folder, and the
 * extracted updater.bat is run before the app quits. Otherwise scene 1 loads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using File = System.IO.File;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using Sirenix.OdinInspector;

public class SelfUpdater : MonoBehaviour {
	public bool forceUpdateInEditor;
	public string updFilesUrl;
	public string versionUrl;

	public Text statusText;
	public	Image	progressBar;

	[ReadOnly]
	public string installedVer;

	[ReadOnly]
	public	string	latestVer;

	string updFilesDir;
	string updaterName;

	public CompatCheck compatCheck;

	void Start () {
		if (Application.isEditor && forceUpdateInEditor) {
			// An empty installed version differs from any fetched version, which forces the update
			// path in the editor.
			installedVer = "";
		} else {
			installedVer = GetInstalledVer();
		}

		updaterName = "updater.bat";

		// Delete files if remaining in dir - unlikely that they exist, but just in case
		if (File.Exists(Path.Combine(PathMgr.s.myAppdataFolder, updaterName))) {
			File.Delete(Path.Combine(PathMgr.s.myAppdataFolder, updaterName));
		}

		if (File.Exists(Path.Combine(PathMgr.s.myAppdataFolder, "launchdelayed.bat"))) {
			File.Delete(Path.Combine(PathMgr.s.myAppdataFolder, "launchdelayed.bat"));
		}

		StartCoroutine(CheckForUpdates());
	}
	IEnumerator CheckForUpdates () {
		UnityWebRequest www = UnityWebRequest.Get(versionUrl);

		yield return www.SendWebRequest();

		// A failed version check goes straight to the main scene so it does not block the
		// launcher.
		if (www.isNetworkError || www.isHttpError) {
			www.Dispose();
			LoadMainScene();
			yield break;
		} else {
			latestVer = www.downloadHandler.text;
		}
		www.Dispose();

        // When compatCheck reports incompatible, this coroutine neither updates nor loads a scene.
        if (!compatCheck.compatible) {
            yield break;
        }

        // A plain string comparison with no ordering, so an older version on the server also
        // triggers an update.
        if (installedVer != latestVer) {
			StartCoroutine(SelfUpdate());
		} else	{
			LoadMainScene();
		}
	}

	IEnumerator SelfUpdate () {
		statusText.text = "Downloading Update Files";

		// The address is updFilesUrl/latestVer/update.7z. The archive is later read from
		// PathMgr.downloadPath.
		Downloader.s.DownloadFile(Path.Combine(updFilesUrl, latestVer, "update.7z"), "def");

        // Waits first for the download to start and then for it to finish, because downloading can
        // still be false right after the call.
        while (!Downloader.s.downloading) {
			yield return new WaitForEndOfFrame();
		}

		while (Downloader.s.downloading) {
			yield return new WaitForEndOfFrame();
		}

		progressBar.fillAmount = 0.4f;

		statusText.text = "Installing Update File";

		Extract7z.s.Extract(Path.Combine(PathMgr.s.downloadPath, "update.7z"), PathMgr.s.myAppdataFolder);

		// The pause gives the extraction time to report busy before it is polled.
		yield return new WaitForSecondsRealtime(0.5f);

		while (Extract7z.s.busy) {
			yield return new WaitForEndOfFrame();
		}

		// If extraction fails, the update is skipped and the main scene opens with the current
		// version.
		if (Extract7z.s.failed) {
			LoadMainScene();
			yield break;
		}

		progressBar.fillAmount = 0.8f;

		statusText.text = "Installing and restarting...";

		print("Update downloaded and extracted.");

		RunRestartBatch();
	}

	void RunRestartBatch () {
		string updater = Path.Combine(PathMgr.s.myAppdataFolder, updaterName);
		ProcessStartInfo psi = new ProcessStartInfo() {
			FileName = updater
		};

		Process p = new Process() {
			StartInfo = psi
		};

		p.Start();
		// Quits right after starting the batch, which then keeps running on its own.
		Application.Quit();
	}

	/// <summary>
	/// Copies the download percentage (0 to 100) into the bar, only while a download is running.
	/// </summary>
	void Update () {
		if (Downloader.s.downloading) {
			progressBar.fillAmount = Downloader.s.progress / 100f;
		}
	}
	public string GetInstalledVer () {
		string versionFile = Path.Combine(PathMgr.s.myAppdataFolder, "ver.txt");
		if (!File.Exists(versionFile)) {
			print("Version file not found - fallback to Application.version - " + versionFile);
			return Application.version;
		}

		print("Getting version from file - " + versionFile);

		return IOUtils.ReadFile(versionFile);
	}
	void LoadMainScene () {
		// Loads the scene at build index 1.
		SceneManager.LoadScene(1);
	}
}
