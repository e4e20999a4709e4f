/*
 * Downloads an asset bundle of Game assets at startup, registers each one with the tab UI, then
 * fetches every game's latest version string from the web. Installed versions are read from
 * ver.txt in each game's install folder and cached per game. LauncherUI is notified once the
 * bundle is loaded, and it checks hasDownloadedVersions before comparing installed and latest
 * versions. Awake reads bundlesPath through PathMgr.s, so PathMgr must have set its instance
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using File = System.IO.File;
using Path = System.IO.Path;

public class GamesMgr : MonoBehaviour {
	/// <summary>
	/// Joined with bundleName by Path.Combine to form the bundle request address.
	/// </summary>
	public string bundleUrl = "games";
	public string bundleName = "games";

	[ReadOnly]
	public bool hasDownloadedGames;
	[ReadOnly]
	public bool hasDownloadedVersions;

	public List<Game> loadedGames = new List<Game>();
	public Dictionary<Game, string> latestVersions = new Dictionary<Game, string>();
	public Dictionary<Game, string> installedVersions = new Dictionary<Game, string>();
	string gameBundlePath;

	public static GamesMgr s;
	void Awake () {
		s = this;

		gameBundlePath = Path.Combine(PathMgr.s.bundlesPath, bundleName);
	}
	void Start () {
		StartCoroutine(LoadBundles());
	}
	IEnumerator LoadBundles () {
		hasDownloadedGames = false;
		hasDownloadedVersions = false;

		// Reset so that a reload starts from an empty list.
		loadedGames = new List<Game>();

		var bundleReq = UnityWebRequestAssetBundle.GetAssetBundle(Path.Combine(bundleUrl, bundleName));

		yield return bundleReq.SendWebRequest();

		// On failure the coroutine stops before hasDownloadedGames is set, so OnGameBundleLoaded
		// is not called and the launcher's state loop does not start.
		if (bundleReq.isNetworkError || bundleReq.isHttpError) {
			print("LoadBundles() Error: " + bundleReq.error);
			TryOfflineMode();
			yield break;
		}

		AssetBundle bun = DownloadHandlerAssetBundle.GetContent(bundleReq);

		var bundleLoadReq = bun.LoadAllAssetsAsync();
		yield return bundleLoadReq;

		foreach (Object asset in bundleLoadReq.allAssets) {
			// An exact type match, so assets of types derived from Game are skipped as well as
			// unrelated assets.
			if (asset.GetType() != typeof(Game)) {
				continue;
			}

			Game g = (Game) asset;

			print("Adding Game " + g.gameName + " from bundle");
			loadedGames.Add(g);
			GameTabUI.s.SetTab(g.index, g.gameName, g.icon);
		}

		hasDownloadedGames = true;

		SortGames();

		GameTabUI.s.SetLoadText("Finished loading library: " + loadedGames.Count + " Games available.\nSelect a game using the tabs above.");

		StartCoroutine(GetVersions());

		LauncherUI.s.OnGameBundleLoaded();
	}
	/// <summary>
	/// Writes each game into the slot given by its index, iterating over a copy because the list is
	/// assigned during the loop. For example, [B(index 1), A(index 0)] becomes [A, B]. Every index
	/// must be below the number of loaded games, because the indexer does not grow the list.
	/// </summary>
	void SortGames () {
	    foreach (Game g in loadedGames.ToList()) {
	        loadedGames[g.index] = g;
	    }
	}
	IEnumerator GetVersions () {
		latestVersions = new Dictionary<Game, string>();

        foreach (Game g in loadedGames) {
            // Skips empty entries in the list.
            if (g == null) {
                continue;
            }

			UnityWebRequest verReq = UnityWebRequest.Get(g.versionUrl);
			// The requests run one after another, each waiting for the previous one.
			yield return verReq.SendWebRequest();

			// A failed request leaves the game out of latestVersions, so GetLatestVer reports "?"
			// for it.
			if (verReq.isNetworkError || verReq.isHttpError) {
				print("GetVersions() Error: " + verReq.error);
				continue;
			}

			string ver = verReq.downloadHandler.text;
			print("Got version for " + g.gameName + ": " + ver);

			latestVersions.Add(g, ver);
		}

		// Set even when some requests failed, so callers only learn that fetching has finished.
		hasDownloadedVersions = true;
	}
	public string GetLatestVer (Game g) {
		return latestVersions.ContainsKey(g) ? latestVersions[g] : "?";
	}
	/// <summary>
	/// Returns the cached value unless refresh is true or nothing is cached yet. Otherwise it reads
	/// ver.txt if GameInstaller judges the install valid and stores the result. If the install is
	/// not valid, it removes any cached entry and returns "".
	/// </summary>
	public string GetInstalledVer (Game g, bool refresh = false) {
		if (!refresh && installedVersions.ContainsKey(g)) {
			return installedVersions[g];
		}

		string verTxtPath = Path.Combine(GameInstaller.s.GetGamePath(g), "ver.txt");
		print("Checking ver.txt: " + verTxtPath);

		if (GameInstaller.s.IsValid(g)) {
			string ver = IOUtils.ReadFile(verTxtPath);
			print("Found installed version: " + ver);

			if (installedVersions.ContainsKey(g)) {
				installedVersions[g] = ver;
			} else {
				installedVersions.Add(g, ver);
			}
			return ver;
		}

		print("Installation not valid - can't get version.");

		if (installedVersions.ContainsKey(g)) {
			installedVersions.Remove(g);
		}

		return "";
	}
	void TryOfflineMode () {
		if (File.Exists(gameBundlePath)) {
			return;
		}
	}
}
