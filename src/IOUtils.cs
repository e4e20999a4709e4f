/*
 * Static helpers for reading and writing whole text files.
 */
using System.IO;
using UnityEngine;

public class IOUtils : MonoBehaviour {
    /// <summary>
    /// Returns "" instead of throwing when the file is missing, so callers treat a missing file as
    /// empty text.
    /// </summary>
    public static string ReadFile (string path) {
        if (!File.Exists(path)) {
            return "";
        }

        StreamReader reader = new StreamReader(path);
        string contents = reader.ReadToEnd();
        reader.Close();

        return contents ?? "";
    }
    public static void WriteFile (string path, string text, bool append = false) {
        // Creates any missing parent folders first; with append false, existing content is
        // replaced.
        Directory.CreateDirectory(new FileInfo(path).Directory.FullName);
        StreamWriter writer = new StreamWriter(path, append);
        writer.Write(text);
        writer.Close();

        print("File " + new FileInfo(path).Name + " written to disk.");
    }
}
