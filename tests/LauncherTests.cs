/*
 * Drives the launcher scene through typed lines, as its buttons and inspector would, and checks
 * the results through UI text and button state looked up by object name, files in the temp
 * appdata, and the log. Each test has its own LauncherRun with a fresh copy of the server and an
 * empty appdata folder. Every read of component state goes through OnLoop or WaitUntil, so it
 * happens on the loop thread.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static LauncherRun;

public class LauncherTests : IDisposable {
    readonly LauncherRun run = new LauncherRun();

    public void Dispose() {
        run.Dispose();
    }

    /// <summary>
    /// With no file given, the path is the game's folder itself.
    /// </summary>
    string GamePath(string file = "") {
        return run.Appdata(Path.Combine("Games", "TowerClimb", file));
    }

    [Fact]
    public void InstallationCheckNeedsMoreThanFiveLinesEveryListedFileAndNoBusyInstaller() {
        run.Start();
        Game game = new Game { folderName = "Checked" };
        string folder = Directory.CreateDirectory(run.Appdata("Games/Checked")).FullName;
        string[] files = { "Game.exe", "ver.txt", "a.txt", "b.txt", "c.txt", "d.txt" };
        foreach (string f in files) File.WriteAllText(Path.Combine(folder, f), f);
        Func<bool> isValid = () => run.OnLoop(() => GameInstaller.s.IsValid(game));

        // Eight lines: the six files, an empty line and a two-letter line that names no file. The
        // test expects this list to still pass.
        File.WriteAllLines(Path.Combine(folder, "integrity.txt"), files.Append("").Append("xy"));
        Assert.True(isValid());

        // An installer marked busy makes IsValid false even when the files are in place.
        run.OnLoop(() => GameInstaller.s.busy = true);
        Assert.False(isValid());
        run.OnLoop(() => GameInstaller.s.busy = false);

        // Exactly five lines are not enough.
        File.WriteAllLines(Path.Combine(folder, "integrity.txt"), files.Take(5));
        Assert.False(isValid());

        // Seven lines, one of them naming a file that does not exist.
        File.WriteAllLines(Path.Combine(folder, "integrity.txt"), files.Append("missing.txt"));
        Assert.False(isValid());
    }

    [Fact]
    public void LibraryMakesATabPerGameAndFetchesLatestVersions() {
        run.Start();
        run.WaitUntil(() => GamesMgr.s.hasDownloadedVersions);
        Assert.Contains("2 Games available", run.OnLoop(() => Text("loadText")));
        Assert.Equal("Tower Climb", run.OnLoop(() => Text("tab0Text")));
        Assert.Equal("Cave Run", run.OnLoop(() => Text("tab1Text")));
        // Index 1 is Cave Run, the second tab.
        Assert.Equal("1.0", run.OnLoop(() => GamesMgr.s.GetLatestVer(GamesMgr.s.loadedGames[1])));
    }

    [Fact]
    public void SelectingATabShowsTheGameAndHomeShowsTheHomeView() {
        run.Start();
        run.SelectGame(0);
        run.WaitUntil(() => Text("news") == File.ReadAllText(Path.Combine(run.server, "game0/news.txt")));
        Assert.Equal(File.ReadAllText(Path.Combine(run.server, "game0/desc.txt")), run.OnLoop(() => Text("desc")));
        Assert.Equal("", run.OnLoop(() => Text("installedVer")));
        // Before any install, the installed version is empty and only the install button is
        // enabled, in the order play, install, uninstall.
        Assert.Equal(new[] { false, true, false }, run.OnLoop(() => new[] { Interactable("playBtn"), Interactable("installBtn"), Interactable("uninstBtn") }));

        run.Type("GameTabUI.Home");
        // Home swaps the two views: the home view becomes active and the games UI inactive.
        run.WaitUntil(() => Find("homeView").activeSelf && !Find("gamesUI").activeSelf);
    }

    [Fact]
    public void InstallDownloadsAndExtractsEveryArchive() {
        run.Start();
        run.SelectGame(0);
        run.InstallSelected();
        run.WaitUntil(() => Interactable("playBtn") && Interactable("uninstBtn") && !Interactable("installBtn"));
        Assert.True(File.Exists(GamePath("Game.exe")));
        Assert.True(File.Exists(GamePath("Data/level0")));
        Assert.True(File.Exists(GamePath("integrity.txt")));
        // The download folder is gone once the install finishes.
        Assert.False(Directory.Exists(run.Appdata("Downloads")));
        Assert.Equal("1.0", run.OnLoop(() => Text("installedVer")));
        Assert.True(run.OnLoop(() => GameInstaller.s.IsValid(GameTabUI.s.selectedGame)));
    }

    [Fact]
    public void NewerVersionOnTheServerIsOfferedAsAnUpdate() {
        run.Start();
        run.SelectGame(0);
        run.InstallSelected();
        // The same run is quit and started again below, so the second Start rebuilds both scenes
        // against the same appdata with the game still installed.
        run.Quit();

        // Raising the server's version to 1.1 makes the latest version differ from the installed
        // 1.0.
        File.WriteAllText(Path.Combine(run.server, "game0/version.txt"), "1.1");
        run.Start();
        run.SelectGame(0, "1.1");
        run.WaitUntil(() => Text("installBtnText") == "Update" && Interactable("installBtn"));
        run.Type("GameInstaller.Install");
        // Tab 1 is selected while the update runs. The checks below expect the update to land in
        // the game picked before Install, with no Cave Run folder created.
        run.SelectGame(1);
        run.WaitUntil(() => !GameInstaller.s.busy && Text("statusTextTotal").StartsWith("Installed"));
        Assert.Equal("1.1", File.ReadAllText(GamePath("ver.txt")));
        Assert.False(Directory.Exists(run.Appdata("Games/CaveRun")));
    }

    [Fact]
    public void UninstallRemovesTheGameAndFillsTheBarInFractions() {
        run.Start();
        run.SelectGame(0);
        run.InstallSelected();
        // The Image reference is taken once. The condition below runs on the loop thread, so
        // maxFill records the bar's highest fill across polls.
        Image bar = run.OnLoop(() => Progress.s.progressBarTotal);
        float maxFill = 0;

        run.Type("GameInstaller.UninstallCurrentGame");
        run.WaitUntil(() => {
            maxFill = Math.Max(maxFill, bar.fillAmount);
            return Text("statusTextTotal") == LauncherUI.s.defaultStatus;
        });
        // During the uninstall the bar reached between a quarter and full.
        Assert.InRange(maxFill, 0.25f, 1f);
        Assert.False(Directory.Exists(GamePath()));
        Assert.Equal("", run.OnLoop(() => Text("installedVer")));
        Assert.Equal(new[] { false, true, false }, run.OnLoop(() => new[] { Interactable("playBtn"), Interactable("installBtn"), Interactable("uninstBtn") }));
    }

    [Fact]
    public void PlayStartsTheInstalledGameOrSaysItCannot() {
        run.Start();
        run.SelectGame(0);
        run.Type("LauncherUI.Play");
        // Play before any install gives the error text.
        run.WaitUntil(() => Text("statusTextTotal") == "Error launching game!");

        run.InstallSelected();
        run.Type("LauncherUI.Play");
        // played.txt appearing in the game folder is taken as the sign that the installed game
        // started.
        run.WaitUntil(() => File.Exists(GamePath("played.txt")));
    }

    [Fact]
    public void CancelledDownloadStopsTheInstall() {
        run.Start();
        run.SelectGame(0);
        // Stalling holds every .7z response halfway, so the cancel below arrives while the
        // download is still in progress.
        run.stallArchives = true;
        run.Type("GameInstaller.Install");
        run.WaitUntil(() => Downloader.s.downloading);
        run.Type("Downloader.CancelDownload");
        // Releasing the stall lets the held response finish.
        run.stallArchives = false;
        run.WaitUntil(() => !GameInstaller.s.busy && Text("statusTextTotal") == "Installation failed.");
        Assert.False(File.Exists(GamePath("Game.exe")));
        Assert.False(File.Exists(GamePath("Data/level0")));
        Assert.False(Directory.Exists(run.Appdata("Downloads")));
    }

    [Fact]
    public void MotdShowsTheServersText() {
        run.Start();
        run.WaitUntil(() => Text("motdText") == File.ReadAllText(Path.Combine(run.server, "motd.txt")));
    }

    [Fact]
    public void FocusChangesTheFrameRate() {
        run.Start();
        run.WaitUntil(() => FocusManager.s.isFocused);
        run.Type("focus false");
        // Losing focus is expected to drop the frame rate to 5, and regaining it to raise it to
        // 30.
        run.WaitUntil(() => Application.targetFrameRate == 5);
        run.Type("focus true");
        run.WaitUntil(() => Application.targetFrameRate == 30);
    }

    [Fact]
    public void LogLandsInTheAppdataFolder() {
        run.Start();
        run.WaitUntil(() => GamesMgr.s.hasDownloadedGames);
        Assert.Contains("Adding Game Tower Climb from bundle", File.ReadAllText(run.Appdata("launcherlog.txt")));
    }

    [Fact]
    public void InspectorButtonsExtractDownloadsAndVerify() {
        run.Start();
        run.SelectGame(0);
        string files = Path.Combine(run.server, "game0/files/1.0");
        // The archives are copied by hand into the download folder, so the inspector button below
        // extracts them without any download.
        string downloads = run.OnLoop(() => Directory.CreateDirectory(PathMgr.s.downloadPath).FullName);
        foreach (string archive in new[] { "bin.7z", "data.7z" }) File.Copy(Path.Combine(files, archive), Path.Combine(downloads, archive));

        run.Type("Extract7z.ExtractDownloads");
        run.WaitUntil(() => File.Exists(GamePath("Game.exe")) && File.Exists(GamePath("Data/level0")) && !Extract7z.s.busy);
        File.Copy(Path.Combine(files, "integrity.txt"), GamePath("integrity.txt"));
        run.Type("GameInstaller.VerifyCurrentInstallation");
        // The verification result is expected to show up in the log as a line reading True.
        run.WaitUntil(() => File.ReadAllLines(run.Appdata("launcherlog.txt")).Contains("True"));
    }

    [Fact]
    public void ServerDownLogsTheErrorAndKeepsRunning() {
        // Port 1 has no server listening, so every request fails.
        run.Start("http://127.0.0.1:1/");
        run.WaitUntil(() => Text("motdText") == "Failed to download!");
        run.WaitUntil(() => File.ReadAllText(run.Appdata("launcherlog.txt")).Contains("LoadBundles() Error"));
        Assert.False(run.OnLoop(() => GamesMgr.s.hasDownloadedGames));
    }

    [Fact]
    public void MissingDescriptionOrCorruptOrMissingArchiveIsReported() {
        string data = Path.Combine(run.server, "game0/files/1.0/data.7z");
        File.Delete(Path.Combine(run.server, "game0/desc.txt"));
        // The description is removed and data.7z replaced with plain text, so the description
        // fails to load and the first install meets a corrupt archive.
        File.WriteAllText(data, "not an archive");
        run.Start();
        run.SelectGame(0);
        run.WaitUntil(() => Text("desc").StartsWith("Failed to load description: "));

        run.InstallSelected("Installation failed.");
        // With data.7z deleted, the second install meets a missing archive (a 404).
        File.Delete(data);
        run.InstallSelected("Installation failed.");
        // After the failures the button offers Install again, and the partial install is not
        // valid.
        run.WaitUntil(() => Text("installBtnText") == "Install" && Interactable("installBtn"));
        Assert.False(run.OnLoop(() => GameInstaller.s.IsValid(GameTabUI.s.selectedGame)));
    }
}
