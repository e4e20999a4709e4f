/*
 * Exercises the launcher's self-update path. Each test writes a version to the served launcher
 * folder, starts a LauncherRun, and then checks files in the app-data folder or objects in the
 * scene. One test swaps in a 32-bit operating system string and puts the real one back afterward.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using static LauncherRun;

public class UpdaterTests : IDisposable {
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own run, which Dispose
    /// releases.
    /// </summary>
    readonly LauncherRun run = new LauncherRun();

    public void Dispose() {
        run.Dispose();
    }

    [Fact]
    public void NewerLauncherIsInstalledAndRestartedThenNotOfferedAgain() {
        File.WriteAllText(Path.Combine(run.server, "launcher/version.txt"), "1.1");
        run.Start(toLauncher: false);
        Assert.True(run.Ended());
        Assert.True(SpinWait.SpinUntil(() => File.Exists(run.Appdata("updater.log")), 10000));
        Assert.Equal("1.1", File.ReadAllText(run.Appdata("ver.txt")));
        Assert.Contains("Update downloaded and extracted.", File.ReadAllText(run.Appdata("launcherlog.txt")));

        // Now that ver.txt holds 1.1, a second start must not write updater.bat again.
        run.Start();
        Assert.False(File.Exists(run.Appdata("updater.bat")));
    }

    [Fact]
    public void UpdateThatCannotBeFetchedLeavesTheLauncherAsItIs() {
        File.WriteAllText(Path.Combine(run.server, "launcher/version.txt"), "1.2");
        run.Start();
        Assert.False(File.Exists(run.Appdata("ver.txt")));
    }

    [Fact]
    public void OsWithout64BitShowsTheWarningAndDoesNotUpdate() {
        string os = SystemInfo.operatingSystem;
        File.WriteAllText(Path.Combine(run.server, "launcher/version.txt"), "1.1");
        SystemInfo.operatingSystem = "Windows 7 Service Pack 1 (6.1.7601) 32bit";
        try {
            run.Start(toLauncher: false);
            // Waiting until SelfUpdater has read 1.1 makes sure the version check has run before
            // the warning and the empty status text are checked.
            run.WaitUntil(() => Find("SelfUpdater").GetComponent<SelfUpdater>().latestVer == "1.1");
            Assert.True(run.OnLoop(() => Find("compatWarning").activeSelf));
            Assert.Equal("", run.OnLoop(() => Text("statusText")));
        } finally {
            // SystemInfo.operatingSystem is static, so it is restored here even if an assertion
            // fails, keeping later tests on the real value.
            SystemInfo.operatingSystem = os;
        }
    }
}
