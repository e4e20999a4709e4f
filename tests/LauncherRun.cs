/*
 * Gives each test a private server, appdata folder and player-loop thread. The constructor copies
 * the server files, picks a free port, starts an HttpListener and points XDG_CONFIG_HOME into the
 * temp folder. Start then runs the loop on its own thread. Type, OnLoop and WaitUntil hand work to
 * that thread through PlayerLoop.Post, and Dispose quits the loop and deletes everything. Tests
 * run one at a time because the environment variable and PlayerLoop's lists are shared by the
 * whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs Program's scenes in this process against a copy of stubs/server served on a free 127.0.0.1 port, with appdata in a temp folder.
public sealed class LauncherRun : IDisposable {
    /// <summary>
    /// A new temp folder per instance, so tests never share server files or appdata.
    /// </summary>
    public readonly string temp = Directory.CreateTempSubdirectory("launcher").FullName;
    public readonly string server;
    public readonly string url;
    /// <summary>
    /// Volatile because the test thread sets it while response tasks on other threads read it.
    /// </summary>
    public volatile bool stallArchives;
    readonly HttpListener listener = new HttpListener();
    Thread loop;

    public LauncherRun() {
        server = Path.Combine(temp, "server");
        CopyUtils.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/server"), server);
        // Port 0 lets the system choose a free loopback port. The probe is stopped so the
        // HttpListener can bind that same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();

        string bundle = Path.Combine(server, "bundles", "games");
        // The games bundle names the default server address; rewriting it to this run's URL sends
        // the launcher's later downloads here.
        File.WriteAllText(bundle, File.ReadAllText(bundle).Replace("http://127.0.0.1:8000/", url));
        string config = Directory.CreateDirectory(Path.Combine(temp, "config")).FullName;
        // Appdata resolves under this folder, as Appdata below spells out.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
    }

    void Serve() {
        // Stopping the listener makes GetContext throw HttpListenerException. The throw is
        // swallowed, and the loop ends because IsListening is then false.
        while (listener.IsListening) {
            try {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Respond(context));
            } catch (HttpListenerException) { }
        }
    }

    // Serves a file; while stallArchives is set, a .7z stops half way.
    void Respond(HttpListenerContext context) {
        // The URL path maps onto the server copy, so /motd.txt is served from server/motd.txt.
        string path = Path.Combine(server, context.Request.Url.AbsolutePath.TrimStart('/'));
        try {
            if (!File.Exists(path)) {
                context.Response.StatusCode = 404;
            } else {
                byte[] body = File.ReadAllBytes(path);
                // The full length is announced before only half is written, so a stalled client
                // keeps waiting for the rest instead of seeing a finished file.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length / 2);
                while (stallArchives && path.EndsWith(".7z")) Thread.Sleep(10);
                context.Response.OutputStream.Write(body, body.Length / 2, body.Length - body.Length / 2);
            }
            context.Response.Close();
        } catch (Exception) { }
    }

    // Starts the program; unless told not to, waits for the launcher scene (singletons of an earlier run compare equal to null).
    public void Start(string serverUrl = null, bool toLauncher = true) {
        Program.Start(serverUrl ?? url);
        // The loop gets a thread of its own so the test thread stays free to post work and poll.
        loop = new Thread(PlayerLoop.Run);
        loop.Start();
        // Scene 0 is the updater; GamesMgr.s becomes non-null only once the launcher scene is
        // built.
        if (toLauncher) WaitUntil(() => GamesMgr.s != null);
    }

    public void Type(string line) {
        // The line runs on the loop thread in the next frame, exactly as a line typed on the
        // console would.
        PlayerLoop.Post(() => Program.Execute(line));
    }

    public T OnLoop<T>(Func<T> f) {
        TaskCompletionSource<T> result = new TaskCompletionSource<T>();
        PlayerLoop.Post(() => {
            try { result.SetResult(f()); } catch (Exception e) { result.SetException(e); }
        });
        // Five seconds without an answer means the loop is not running. An exception thrown by f
        // comes back from Result wrapped in an AggregateException.
        if (!result.Task.Wait(5000)) throw new TimeoutException("the player loop is not running");
        return result.Task.Result;
    }

    // Polls the condition on the loop's thread; a condition that throws (its scene not built yet) is not met.
    public void WaitUntil(Func<bool> condition, int seconds = 30) {
        Stopwatch clock = Stopwatch.StartNew();
        // Each poll is one posted OnLoop, and the time limit is checked only between polls, so a
        // wait can run slightly past the limit.
        while (!OnLoop(() => { try { return condition(); } catch (Exception) { return false; } })) {
            if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("condition not met in " + seconds + "s");
            Thread.Sleep(10);
        }
    }

    public bool Ended(int seconds = 30) {
        // Gives false if the loop thread is still alive after the given seconds.
        return loop.Join(seconds * 1000);
    }

    public void Quit() {
        Type("quit");
        Assert.True(Ended());
    }

    public static GameObject Find(string name) {
        // Throws when no object of the current scene has that name, which WaitUntil counts as not
        // met.
        return PlayerLoop.objects.First(o => o.name == name);
    }

    public static string Text(string name) {
        return Find(name).GetComponent<Text>().text;
    }

    public static bool Interactable(string button) {
        return Find(button).GetComponent<Button>().interactable;
    }

    public string Appdata(string relativePath) {
        // Appdata sits under the config folder that the constructor set as XDG_CONFIG_HOME.
        return Path.Combine(temp, "config", "Sytazo Games", "Launcher", "TGL", relativePath);
    }

    public void SelectGame(int index, string latestVersion = "1.0") {
        // Selects the tab only after the latest versions are fetched, then waits until the latest
        // version shown matches the expected one.
        WaitUntil(() => GamesMgr.s.hasDownloadedVersions);
        Type("GameTabUI.SelectTab " + index);
        WaitUntil(() => Text("latestVer") == latestVersion);
    }

    public void InstallSelected(string status = "Installed") {
        Type("GameInstaller.Install");
        // Waiting for busy to turn on first keeps the next wait from passing on the state from
        // before the install began.
        WaitUntil(() => GameInstaller.s.busy);
        WaitUntil(() => !GameInstaller.s.busy && Text("statusTextTotal").StartsWith(status));
    }

    public void Dispose() {
        // The loop is quit only if it is still running, since some tests have already quit it
        // themselves.
        if (loop != null && loop.IsAlive) Quit();
        listener.Stop();
        Directory.Delete(temp, true);
    }
}
