/*
 * Extracts 7z archives on a background thread and exposes busy and failed flags that GameInstaller
 * polls. Extract sets busy and starts DoExtract. DoExtract switches between the Unity thread for
 * logging and timing and a worker thread for the lzma call, then clears busy at the end.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CielaSpike;
using Sirenix.OdinInspector;
using UnityEngine;

public class Extract7z : MonoBehaviour {
    public static Extract7z s;

    public int[] progress = new int[1];
    
    public bool busy;
    public bool failed;

    private void Awake() {
        s = this;
    }
   
    [Button("Extract all in download folder")]
    public void ExtractDownloads() {
        string[] downloads = Directory.GetFiles(PathMgr.s.downloadPath);

        foreach (string s in downloads) {
            Extract(s);
        }
    }

    public void Extract(string path) {
        // Without an explicit target, archives go to the folder of the game selected in the tab
        // UI.
        string outpath = GameInstaller.s.GetCurrentGamePath();
        
        busy = true;
        this.StartCoroutineAsync(DoExtract(path, outpath));
    }
    
    public void Extract(string path, string outpath) {
        busy = true;
        this.StartCoroutineAsync(DoExtract(path, outpath));
    }

    private IEnumerator DoExtract(string path, string outpath) {
        Directory.CreateDirectory(outpath);

        // Logging and Time are used on the Unity thread; JumpBack then moves the decompression
        // onto the worker thread.
        yield return CielaSpike.Ninja.JumpToUnity;
        
        print("Extracting " + path + " -> " + outpath);
        float t1 = Time.realtimeSinceStartup;
        
        yield return CielaSpike.Ninja.JumpBack;
        
        // Any return value other than 1 counts as failure; each extraction overwrites failed.
        failed = ExtractThread(path, outpath) != 1;
        
        yield return CielaSpike.Ninja.JumpToUnity;

        
        
        float d = (Time.realtimeSinceStartup - t1);
        
        if (failed)
            print("Failed to extract " + path);
        else
            print("Extracted " + path + " in " + d.ToString("0.0") + "s");

        busy = false;
    }

    private int ExtractThread(string path, string outpath) {
        return lzma.doDecompress7zip(path, outpath, false, true, null, null);
    }
}
