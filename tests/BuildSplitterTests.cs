/*
 * Tests BuildSplitter through typed lines, as the inspector's fields and buttons would drive it.
 * One test splits a made-up build tree into .7z archives, extracts them into a game folder, checks
 * that GameInstaller accepts the result, then checks that GenerateFileList picks up a file added
 * later. The other points the splitter at a folder with no Data folder and checks that the error
 * is logged while the loop keeps running. Each test gets its own LauncherRun, disposed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static LauncherRun;

public class BuildSplitterTests : IDisposable {
    readonly LauncherRun run = new LauncherRun();

    public void Dispose() {
        run.Dispose();
    }

    [Fact]
    public void RunSplitsABuildIntoArchivesThatInstallAsAValidGame() {
        string build = Path.Combine(run.temp, "build");
        string[] files = { "Game.exe", "ver.txt", "MonoBleedingEdge/etc/config", "Languages/en.txt", "Mods/readme.txt",
            "Data/app.info", "Data/boot.config", "Data/3008config.txt", "Data/sharedassets0.resource", "Data/sharedassets0.assets",
            "Data/resources.assets", "Data/level0", "Data/globalgamemanagers", "Data/Plugins/plugin.so",
            "Data/Resources/default.res", "Data/StreamingAssets/bundle", "Data/Managed/Game.dll" };
        foreach (string f in files) {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(build, f)));
            // Each file's content is its own relative path, so every file is non-empty and tells
            // which path it came from.
            File.WriteAllText(Path.Combine(build, f), f);
        }
        run.Start();
        // The output path is the component's own default, read on the loop thread rather than set
        // by the test.
        string outPath = run.OnLoop(() => Find("BuildSplitter").GetComponent<BuildSplitter>().outPath);
        run.Type("BuildSplitter.inPath=" + build);
        run.Type("BuildSplitter.Run");

        string[] chunks = { "bin", "docs", "bundles", "res", "assets-main", "assets-res", "managed", "levels-other" };
        string game = run.Appdata("Games/Split");
        // Run works on after the typed line returns, so extraction is retried until every archive
        // extracts with 7z succeeding (1) or 30 seconds pass. All stops at the first archive that
        // fails, so each retry starts over from the first.
        Assert.True(SpinWait.SpinUntil(() => chunks.All(c => lzma.doDecompress7zip(Path.Combine(outPath, c + ".7z"), game, false, true, null, null) == 1), 30000));
        Assert.All(chunks, c => Assert.True(Directory.Exists(Path.Combine(outPath, c))));
        Assert.All(files, f => Assert.True(File.Exists(Path.Combine(game, f))));
        // IsValid reads integrity.txt from the game folder, so the generated list is copied in
        // beside the extracted files.
        File.Copy(Path.Combine(outPath, "integrity.txt"), Path.Combine(game, "integrity.txt"));
        Assert.True(run.OnLoop(() => GameInstaller.s.IsValid(new Game { folderName = "Split" })));

        File.WriteAllText(Path.Combine(build, "extra.txt"), "");
        run.Type("BuildSplitter.GenerateFileList");
        run.WaitUntil(() => File.ReadAllLines(Path.Combine(outPath, "integrity.txt")).Contains("extra.txt"));
    }

    [Fact]
    public void BuildWithoutDataFolderLogsTheErrorAndKeepsRunning() {
        run.Start();
        // The served folder stands in as a build that has no Data folder.
        run.Type("BuildSplitter.inPath=" + run.server);
        run.Type("BuildSplitter.Run");
        run.WaitUntil(() => File.ReadAllText(run.Appdata("launcherlog.txt")).Contains("DirectoryNotFoundException"));
        // The loop still answers and the launcher scene is still loaded, so the error did not stop
        // the program.
        Assert.True(run.OnLoop(() => GamesMgr.s != null));
    }
}
