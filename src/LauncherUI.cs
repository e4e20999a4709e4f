/*
 * Drives the launcher's play, install and uninstall buttons and its status texts. After GamesMgr
 * reports the bundle loaded, a coroutine re-runs UpdateState every 1.5 real seconds. UpdateState
 * compares the selected game's installed and latest versions to set GameInstaller.updateAvailable
 * and the install button label, then enables the buttons from the install and busy state. Play
 * starts the selected game's executable as a separate process.
 */
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class LauncherUI : MonoBehaviour {
	[Header("Installation")]
	public Button playBtn, installBtn, uninstBtn;

	[Header("Status")]
	public Text statusTextTotal;
	public Text statusTextCurrent;
	public Text installText;

	[Header("Options")]
	public bool autoUpdateState = true;

	[Header("Strings")]
	public string installStr = "Install";
	public string updStr = "Update";

	public string defaultStatus = "Ready.";

	// Global
	public static LauncherUI s;

	void Awake () {
		s = this;
	}

	public void OnGameBundleLoaded () {
		StartCoroutine(UpdateStateLoop());
	}
	public void UpdateState () {
		// Does nothing while the window is unfocused or before the version fetch has finished.
		if (!FocusManager.s.isFocused || !GamesMgr.s.hasDownloadedVersions) {
			return;
		}

		Game sg = GameTabUI.s.selectedGame;

		if (sg == null) {
			return;
		}

		RefreshInstalledVer();

		bool isInstalled = GameInstaller.s.IsValid(sg);
        bool isBusy = GameInstaller.s.busy;

        CheckUpdateAvailable(sg, isInstalled);

		playBtn.interactable = 		( isInstalled && !isBusy);
		// Install is enabled to install a missing game or to update an installed one, and never
		// while the installer is busy.
		installBtn.interactable = 	(!isInstalled && !isBusy) || (GameInstaller.s.updateAvailable && isInstalled && !isBusy);
		uninstBtn.interactable = 	( isInstalled && !isBusy);
	}
	void CheckUpdateAvailable (Game selectedGame, bool isInstalled) {
		// Any difference counts as an update. This includes "?" when the latest version could not
		// be fetched, so installed "1.2" against "?" shows Update.
		if (isInstalled && GamesMgr.s.GetInstalledVer(selectedGame) != GamesMgr.s.GetLatestVer(selectedGame)) {
			installBtn.GetComponentInChildren<Text>().text = updStr;
			GameInstaller.s.updateAvailable = true;
		} else {
			installBtn.GetComponentInChildren<Text>().text = installStr;
			GameInstaller.s.updateAvailable = false;
		}
	}
	public void RefreshInstalledVer (bool refresh = false) {
		GameTabUI.s.installedVer.text = GamesMgr.s.GetInstalledVer(GameTabUI.s.selectedGame, refresh);
	}
	/// <summary>
	/// Restarts itself after each wait instead of looping, so it keeps running until this object
	/// stops. autoUpdateState skips only the work, not the timer.
	/// </summary>
	IEnumerator UpdateStateLoop () {
		if (autoUpdateState) {
			UpdateState();
		}

		yield return new WaitForSecondsRealtime(1.5f);

		StartCoroutine(UpdateStateLoop());
	}

	public void Play () {
		try {
			ProcessStartInfo psi = new ProcessStartInfo() {
				FileName = GameInstaller.s.GetGameExe(GameTabUI.s.selectedGame)
			};

			Process p = new Process() {
				StartInfo = psi
			};

			p.Start();
		} catch {
			SetStatus("Error launching game!");
		}
	}

	public void SetStatus (string s, bool current = false) {
		if (Application.isEditor) print("setting status to: " + s);
        
		if (current) {
			statusTextCurrent.text = s;
		} else {
			statusTextTotal.text = s;
		}

		// Texts containing % are treated as progress updates and are not echoed to the log.
		if (!s.Contains("%")) {
            print("STATUS: " + s);
		}
	}

	public void SetInstallText (string s) {
		installText.text = s;
	}
}
