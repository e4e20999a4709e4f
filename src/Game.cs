/*
 * Asset describing one launchable game: its name, install folder, executable, icon, archives with
 * their progress weights, and the web addresses for its version, description, news and files.
 */
using Sirenix.OdinInspector;
using UnityEngine;

using File = System.IO.File;
using Path = System.IO.Path;

[CreateAssetMenu(fileName = "NewGame", menuName = "Sytazo Games/Game", order = 1)]
public class Game : ScriptableObject {
    [Header("General")]
	public byte index;
	public string gameName = "New Game";
	public string folderName = "Game";
	public string exeName = "Game.exe";
    public Sprite icon;
	public string[] archives;
	public float[] progressWeights;

	[Header("Text URLs")]
	public string versionUrl = "https://files.example/gamefiles/";
	public string descUrl = "https://files.example/gamefiles/";
	public string newsUrl = "https://files.example/gamefiles/";

	[Header("Game Files")]
	public string gameFilesUrl = "https://files.example/gamefiles/";
}
