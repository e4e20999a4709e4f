// The start: does the engine's part. Builds the updater (0) and launcher (1) scenes as the editor holds them,
// runs the player loop, and takes typed lines as the scenes' buttons and the inspector's buttons and fields.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
    /// <summary>
    /// Instance members only, public or not, so typed lines can set private fields (as AddPathMgr
    /// does) and call non-public methods; static members are never found.
    /// </summary>
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Set by each Start and read by the scene builders, which run later, when the loop builds the
    /// scene. Paths are appended to it directly, so it should end in a slash.
    /// </summary>
    static string url;

    public static void Main(string[] args) {
        // With no argument, the server is the local default address.
        Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8000/");
        // The reader is a background thread, so it does not keep the process alive once Run
        // returns after a quit.
        new Thread(ReadLines) { IsBackground = true }.Start();
        PlayerLoop.Run();
    }

    // Registers the scenes against the file server at serverUrl and loads scene 0; PlayerLoop.Run runs them.
    public static void Start(string serverUrl) {
        url = serverUrl;
        // Clearing first lets Start run again in the same process, as the tests do after a quit,
        // and keeps index 0 the updater and index 1 the launcher.
        SceneManager.scenes.Clear();
        SceneManager.scenes.Add(BuildUpdater);
        SceneManager.scenes.Add(BuildLauncher);
        // This only marks the scene as pending; nothing is built until the next frame of
        // PlayerLoop.Run.
        SceneManager.LoadScene(0);
    }

    static void BuildUpdater() {
        AddPathMgr();
        Add<Logger>("Logger");
        Add<FramerateInit>("FramerateInit");
        Add<Downloader>("Downloader");
        Add<Extract7z>("Extract7z");
        CompatCheck compatCheck = Add<CompatCheck>("CompatCheck");
        compatCheck.compatWarning = new GameObject("compatWarning");
        compatCheck.compatWarning.SetActive(false);

        SelfUpdater updater = Add<SelfUpdater>("SelfUpdater");
        updater.versionUrl = url + "launcher/version.txt";
        updater.updFilesUrl = url + "launcher";
        updater.statusText = Add<Text>("statusText");
        updater.progressBar = Add<Image>("progressBar");
        updater.compatCheck = compatCheck;
    }

    static void BuildLauncher() {
        AddPathMgr();
        Add<Logger>("Logger");
        Add<FocusManager>("FocusManager");
        Add<Downloader>("Downloader");
        Add<Extract7z>("Extract7z");
        Progress progress = Add<Progress>("Progress");
        progress.progressBarCurrent = Add<Image>("progressBarCurrent");
        progress.progressBarTotal = Add<Image>("progressBarTotal");
        Add<GamesMgr>("GamesMgr").bundleUrl = url + "bundles";

        GameTabUI tabUI = Add<GameTabUI>("GameTabUI");
        // Four tabs, tab0 to tab3, each a button with a tab0Text-style label child and a TabIco
        // image child.
        tabUI.tabs = Enumerable.Range(0, 4).Select(i => Tab("tab" + i)).ToArray();
        tabUI.homeTab = AddButton("homeTab").gameObject;
        tabUI.gamesUI = new GameObject("gamesUI");
        tabUI.homeView = new GameObject("homeView");
        tabUI.loadText = Add<Text>("loadText");
        tabUI.desc = Add<Text>("desc");
        tabUI.news = Add<Text>("news");
        tabUI.gameIcon = Add<Image>("gameIcon");
        tabUI.latestVer = Add<Text>("latestVer");
        tabUI.installedVer = Add<Text>("installedVer");
        tabUI.activeTabColor = new Color(0.2f, 0.5f, 0.9f);
        tabUI.inActiveTabColor = new Color(0.15f, 0.15f, 0.15f);
        tabUI.inActiveTextColor = new Color(0.6f, 0.6f, 0.6f);

        LauncherUI ui = Add<LauncherUI>("LauncherUI");
        ui.playBtn = AddButton("playBtn");
        ui.installBtn = AddButton("installBtn");
        ui.uninstBtn = AddButton("uninstBtn");
        ui.statusTextTotal = Add<Text>("statusTextTotal");
        ui.statusTextCurrent = Add<Text>("statusTextCurrent");
        ui.installText = Add<Text>("installText");

        Add<GameInstaller>("GameInstaller");
        MOTD motd = Add<MOTD>("MOTD");
        motd.url = url + "motd.txt";
        motd.text = Add<Text>("motdText");
        Add<BuildSplitter>("BuildSplitter");
    }

    static void AddPathMgr() {
        PathMgr pathMgr = Add<PathMgr>("PathMgr");
        // Set goes through reflection, so these names must match the fields exactly; a wrong name
        // only prints Unknown field and leaves the field's default.
        Set(pathMgr, "downloadDir", "Downloads");
        Set(pathMgr, "extractDir", "Extract");
        Set(pathMgr, "gamesDir", "Games");
        Set(pathMgr, "bundlesDir", "Bundles");
    }

    static T Add<T>(string name) where T : Component, new() {
        // The GameObject constructor adds the object to PlayerLoop.objects, which is how Call,
        // Show and the tests find it by name.
        return new GameObject(name).AddComponent<T>();
    }

    static Button AddButton(string name) {
        Button button = Add<Button>(name);
        // The label is named after its button, as playBtnText for playBtn; Show and the tests read
        // it under that name.
        Add<Text>(name + "Text").transform.SetParent(button.transform);
        return button;
    }

    static GameObject Tab(string name) {
        Button tab = AddButton(name);
        Add<Image>("TabIco").transform.SetParent(tab.transform);
        return tab.gameObject;
    }

    static void ReadLines() {
        for (string line; (line = Console.ReadLine()) != null;) {
            // A copy per pass is needed because line is one variable for the whole loop. The
            // posted lambda runs later on the loop thread, and by then line may already hold the
            // next input.
            string typed = line;
            // Posting keeps every component access on the loop thread. Reading stops when standard
            // input closes and ReadLine gives null.
            PlayerLoop.Post(() => Execute(typed));
        }
    }

    // One typed line: "Component.Method [arg]", "Component.field=value", "focus true|false", "show" or "quit".
    public static void Execute(string line) {
        // Group 1 is the first word, 2 the optional member after a dot, 3 the separator and 4 the
        // rest. "GameTabUI.SelectTab 2" gives GameTabUI, SelectTab, a space and "2", so a call.
        // "BuildSplitter.inPath=/tmp/b" is a field set. "focus false" has no member. A line the
        // pattern does not match leaves every group empty and prints Unknown command.
        Match m = Regex.Match(line.Trim(), @"^(\w+)(?:\.(\w+))?(?:(=| )(.*))?$");
        string command = m.Groups[1].Value, member = m.Groups[2].Value, value = m.Groups[4].Value;
        // quit only sets the loop's flag, so the loop stops at the start of its next frame. A
        // focus value other than true or false makes bool.Parse throw, and the loop logs the
        // exception.
        if (command == "quit") Application.Quit();
        else if (command == "focus") PlayerLoop.Focus(bool.Parse(value));
        else if (command == "show") Show();
        else if (!m.Groups[2].Success) Console.WriteLine("Unknown command: " + line);
        else Call(command, member, m.Groups[3].Value == "=", value);
    }

    static void Call(string componentName, string member, bool isField, string value) {
        // Picks the first component, in creation order, whose type name matches exactly. The list
        // holds only the objects of the scene currently built.
        Component c = PlayerLoop.objects.SelectMany(o => o.components).FirstOrDefault(x => x.GetType().Name == componentName);
        // A method qualifies when its name matches and it needs at most one argument if a value
        // was typed, or none if not; among overloads the first found wins. Only the first
        // parameter gets the typed value, converted; the rest take their defaults, and a value
        // typed for a method with no parameters is dropped.
        MethodInfo method = c?.GetType().GetMethods(Members).FirstOrDefault(x => x.Name == member && x.GetParameters().Count(p => !p.IsOptional) <= (value == "" ? 0 : 1));
        if (c == null) Console.WriteLine("Unknown component: " + componentName);
        else if (isField) Set(c, member, value);
        else if (method == null) Console.WriteLine("Unknown method: " + componentName + "." + member);
        else method.Invoke(c, method.GetParameters().Select((p, i) => i == 0 && value != "" ? Convert(value, p.ParameterType) : p.DefaultValue).ToArray());
    }

    static void Set(Component c, string fieldName, string value) {
        // Looked up on the component's own type with the Members flags. A value that cannot be
        // converted to the field's type throws, and the loop logs it.
        FieldInfo field = c.GetType().GetField(fieldName, Members);
        if (field == null) Console.WriteLine("Unknown field: " + c.GetType().Name + "." + fieldName);
        else field.SetValue(c, Convert(value, field.FieldType));
    }

    static object Convert(string value, Type type) {
        // Invariant culture, so "0.5" reads as one half whatever the machine's locale.
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Prints every Text, Button and Image in the scene, object by object in creation order. An
    /// object carrying several of these gives several lines.
    /// </summary>
    static void Show() {
        foreach (GameObject o in PlayerLoop.objects) {
            foreach (Component c in o.components) {
                if (c is Text t) Console.WriteLine(o.name + ": " + t.text);
                if (c is Button b) Console.WriteLine(o.name + ": interactable " + b.interactable);
                if (c is Image i) Console.WriteLine(o.name + ": fillAmount " + i.fillAmount);
            }
        }
    }
}
