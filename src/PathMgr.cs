/*
 * Builds the launcher's working folders under the user's application-data folder during Awake and
 * exposes them through the static instance. Each serialized folder name is combined with the
 * launcher folder and made absolute. The download folder is deleted at every start, so downloads
 * never carry over between runs.
 */
using System;
using System.IO;
using Sirenix.OdinInspector;
using UnityEngine;
using Path = System.IO.Path;

public class PathMgr : MonoBehaviour {
	[ReadOnly]
	public string appdata;

	[ReadOnly]
	public string myAppdataFolder;

	[SerializeField]
	string downloadDir;

	[ReadOnly]
	public string downloadPath;

	[SerializeField]
	string extractDir;
	[ReadOnly]
	public string extractPath;

	[SerializeField]
	string gamesDir;
	[ReadOnly]
	public string gamesPath;

	[SerializeField]
	string bundlesDir;
	[ReadOnly]
	public string bundlesPath;

	public static PathMgr s;
	void Awake () {
		s = this;

		InitAppdata();

		downloadPath = new DirectoryInfo(Path.Combine(myAppdataFolder, downloadDir)).FullName;
		extractPath = new DirectoryInfo(Path.Combine(myAppdataFolder, extractDir)).FullName;
		gamesPath = new DirectoryInfo(Path.Combine(myAppdataFolder, gamesDir)).FullName;
		bundlesPath = new DirectoryInfo(Path.Combine(myAppdataFolder, bundlesDir)).FullName;

		// Must follow the path setup above, because Clear reads downloadPath.
		Clear();
	}
	void Clear () {
		if (Directory.Exists(downloadPath)) {
			print("Deleting old folder: " + downloadPath);
			// Deletes recursively, including every file in the folder.
			Directory.Delete(downloadPath, true);
        }
    }
    void InitAppdata () {
		appdata =  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		myAppdataFolder = Path.Combine(appdata, "Sytazo Games", "Launcher", "TGL");

		// Creates the launcher folder and any missing parents. The subfolders are not created
		// here.
		Directory.CreateDirectory(myAppdataFolder);
    }
}
