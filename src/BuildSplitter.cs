/*
 * Splits a built player folder at inPath into chunk folders under outPath, lists its files, then
 * copies a batch script into outPath and launches it. Run wipes and recreates outPath and writes
 * integrity.txt right away. It then starts the CopyAll coroutine, which fills one chunk per step
 * with half-second real-time pauses and finally starts Compress. Each chunk keeps the source's
 * relative layout: files from the Data subfolder land in chunk/Data through MirrorFile and
 * MirrorFolder. outPath is only set in Start, so Run needs the component to have started first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

public class BuildSplitter : MonoBehaviour {
    /// <summary>
    /// Combined with Application.dataPath in Compress, so this path is relative to that folder, not
    /// to inPath or outPath.
    /// </summary>
    public string batchRelativePath = "BuildFiles/7z-3008.bat";

    public string inPath;
    /// <summary>
    /// Used both as the source subfolder under inPath and as the matching subfolder created inside
    /// each chunk.
    /// </summary>
    private string dataFolder = "Data";
    [ReadOnly]
    public string outPath;
    
    void Start() {
        // Points to a "buildsplit" folder one level above the data folder; the DirectoryInfo round
        // trip folds the ".." into an absolute path.
        outPath = Path.Combine(Application.dataPath, "..", "buildsplit");
        outPath = new DirectoryInfo(outPath).FullName;
    }

    [Button]
    public void Run() {
        // Deleting recursively keeps stale chunks from an earlier run out of the new output.
        if (Directory.Exists(outPath))
            Directory.Delete(outPath, true);
        Directory.CreateDirectory(outPath);
        
        // Writes directly into outPath, so it must run after outPath is recreated above.
        GenerateFileList();
        StartCoroutine(CopyAll());
    }
    
    [Button]
    void GenerateFileList() {
        // Only files are listed, not folders. A top-level file x.dll gives the line "x.dll", and a
        // file y.assets inside Data gives "Data/y.assets"; files in deeper subfolders are not
        // listed.
        string dat = "";

        DirectoryInfo inDir = new DirectoryInfo(inPath);
        foreach (FileInfo f in inDir.GetFiles()) {
            dat += f.Name + "\n";
        }
        
        DirectoryInfo inDataDir = new DirectoryInfo(Path.Combine(inPath, dataFolder));
        foreach (FileInfo f in inDataDir.GetFiles()) {
            dat += dataFolder + "/" + f.Name + "\n";
        }
        

        // The list sits in the root of outPath, beside the chunk folders.
        File.WriteAllText(Path.Combine(outPath, "integrity.txt"), dat);
    }

    /// <summary>
    /// Each copy step runs synchronously; the real-time pauses only spread the steps over frames
    /// and do not wait for anything.
    /// </summary>
    private IEnumerator CopyAll() {
        print("Copying bin");
        CopyBin();
        yield return new WaitForSecondsRealtime(0.5f);
        
        print("Copying docs");
        CopyDocs();
        yield return new WaitForSecondsRealtime(0.5f);
        
        print("Copying bundles");
        CopyBundles();
        yield return new WaitForSecondsRealtime(0.5f);
        
        print("Copying res");
        CopyRes();
        yield return new WaitForSecondsRealtime(0.5f);
        
        print("Copying assets main");
        CopyAssetsMain();
        yield return new WaitForSecondsRealtime(0.5f);
        
        print("Copying assets res");
        CopyAssetsRes();
        yield return new WaitForSecondsRealtime(0.5f);

        print("Copying managed");
        CopyManaged();
        yield return new WaitForSecondsRealtime(0.5f);
        
        
        
        print("Copying levels");
        CopyLevels();
        yield return new WaitForSecondsRealtime(0.5f);
        
        // Compression starts only after the last chunk has been filled.
        StartCoroutine(Compress());
    }

    private IEnumerator Compress() {
        string p = Path.Combine(Application.dataPath, batchRelativePath);
        
        string batOutPath = Path.Combine(outPath, Path.GetFileName(p));
        
        // File.Copy without the overwrite flag would throw if the script already existed, which
        // the fresh outPath from Run avoids.
        File.Copy(p, batOutPath);
        
        yield return new WaitForSecondsRealtime(0.5f);
        
        // Launches the copied script through the shell; the coroutine does not wait for it to
        // finish.
        System.Diagnostics.Process.Start(batOutPath);
    }
    
    void CopyBin() {
        string curr = Path.Combine(outPath,  "bin");
        Directory.CreateDirectory(curr);
        
        DirectoryInfo inDir = new DirectoryInfo(inPath);
        // Only top-level files are copied here; the needed folders come from the MirrorFolder
        // calls below.
        foreach (FileInfo f in inDir.GetFiles()) {
            MirrorFile("", curr, f.Name);
        }

        MirrorFile(dataFolder, curr, "app.info");
        MirrorFile(dataFolder, curr, "boot.config");
        MirrorFolder("", curr, "MonoBleedingEdge");
        MirrorFolder(dataFolder, curr, "Plugins");
        MirrorFolder(dataFolder, curr, "Resources");
    }

    void CopyDocs() {
        string curr = Path.Combine(outPath, "docs");
        Directory.CreateDirectory(curr);

        MirrorFolder("", curr, "Languages");
        MirrorFolder("", curr, "Mods");
        MirrorFile(dataFolder, curr, "3008config.txt");
    }

    void CopyBundles() {
        string curr = Path.Combine(outPath, "bundles");
        Directory.CreateDirectory(curr);
        
        MirrorFolder(dataFolder, curr, "StreamingAssets");
    }

    void CopyRes() {
        string curr = Path.Combine(outPath, "res");
        Directory.CreateDirectory(curr);
        
        DirectoryInfo inDir = new DirectoryInfo(Path.Combine(inPath, dataFolder));
        foreach (FileInfo f in inDir.GetFiles()) {
            if (f.Name.EndsWith(".resource")) {
                MirrorFile(dataFolder, curr, f.Name);
            }
        }
    }

    void CopyAssetsMain() {
        string curr = Path.Combine(outPath, "assets-main");
        Directory.CreateDirectory(curr);
        
        DirectoryInfo inDir = new DirectoryInfo(Path.Combine(inPath, dataFolder));
        foreach (FileInfo f in inDir.GetFiles()) {
            // Both substrings must appear: sharedassets0.assets matches, while resources.assets
            // does not because it lacks "sharedassets".
            if (f.Name.Contains("sharedassets") && f.Name.Contains(".assets")) {
                MirrorFile(dataFolder, curr, f.Name);
            }
        }
    }

    void CopyAssetsRes() {
        string curr = Path.Combine(outPath, "assets-res");
        Directory.CreateDirectory(curr);
        
        DirectoryInfo inDir = new DirectoryInfo(Path.Combine(inPath, dataFolder));
        foreach (FileInfo f in inDir.GetFiles()) {
            // Matches any name containing "resources.assets", including longer names that start
            // with it.
            if (f.Name.Contains("resources.assets")) {
                MirrorFile(dataFolder, curr, f.Name);
            }
        }
    }

    void CopyManaged() {
        string curr = Path.Combine(outPath, "managed");
        Directory.CreateDirectory(curr);

        MirrorFolder(dataFolder, curr, "Managed");
    }
    
    
    void CopyLevels() {
        string curr = Path.Combine(outPath, "levels-other");
        Directory.CreateDirectory(curr);
        
        DirectoryInfo inDir = new DirectoryInfo(Path.Combine(inPath, dataFolder));
        foreach (FileInfo f in inDir.GetFiles()) {
            // The two prefix checks are independent, but no name can start with both, so each file
            // is copied at most once.
            if (f.Name.StartsWith("level")) {
                MirrorFile(dataFolder, curr, f.Name);
            }

            if (f.Name.StartsWith("global")) {
                MirrorFile(dataFolder, curr, f.Name);
            }
        }
    }

    
    /// <summary>
    /// Copies inPath/relPath/folderName recursively to chunkPath/relPath/folderName; with relPath
    /// "" the folder lands directly in the chunk. CopyUtils overwrites existing files.
    /// </summary>
    void MirrorFolder(string relPath, string chunkPath, string folderName) {
        Directory.CreateDirectory(Path.Combine(chunkPath,  relPath));
        CopyUtils.Copy(Path.Combine(inPath, relPath, folderName), Path.Combine(chunkPath, relPath, folderName));
    }
    
    /// <summary>
    /// Uses the same path mapping for one file, but File.Copy here does not overwrite, so copying
    /// one file twice into a chunk would throw.
    /// </summary>
    void MirrorFile(string relPath, string chunkPath, string fileName) {
        Directory.CreateDirectory(Path.Combine(chunkPath, relPath));
        File.Copy(Path.Combine(inPath, relPath, fileName), Path.Combine(chunkPath, relPath, fileName));
    }
}
