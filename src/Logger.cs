/*
 * Appends every Unity log message to a text file in the launcher data folder and adds stack traces
 * for errors and exceptions.
 */
using System.IO;
using Sirenix.OdinInspector;
using UnityEngine;

public class Logger : MonoBehaviour {
    public string logFilename = "launcherlog.txt";

    void OnEnable () {
        Application.logMessageReceived += LogConsole;
	}
	void OnDisable() {
		Application.logMessageReceived -= LogConsole;
	}
	/// <summary>
	/// Unsubscribing here as well as in OnDisable does no harm, because removing a handler that is
	/// not attached has no effect.
	/// </summary>
	void OnDestroy() {
		Application.logMessageReceived -= LogConsole;
	}

	void LogConsole (string condition, string stackTrace, LogType type) {
        // Messages of type LogType.Assert match no branch and are not written.
        if (type == LogType.Log) {
			Log(condition);
		}
		if (type == LogType.Warning) {
			Log(condition, "yellow");
		}
		if (type == LogType.Error) {
			Log(condition + "\n" + stackTrace, "orange");
		}
		if (type == LogType.Exception) {
			Log(condition + "\n" + stackTrace, "red");
		}
	}
	/// <summary>
	/// Each message becomes one appended line, so the file keeps growing across runs.
	/// </summary>
	public void Log (string s, string color = "lime") {
		File.AppendAllText(Path.Combine(PathMgr.s.myAppdataFolder, logFilename), s + "\n");
	}
}
