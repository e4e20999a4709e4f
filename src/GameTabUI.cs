/*
 * Drives the launcher's tab bar and per-game panel. Each tab index matches the same index in
 * GamesMgr's loaded games. Selecting a tab highlights it and hides the home view. SetGame then
 * sets the icon, starts fetching the description, news and latest version, and refreshes the
 * launcher state. The fetch coroutines check selectedGame after each wait, so a reply for a game
 * the user has left is dropped.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GameTabUI : MonoBehaviour
{
    [Header("Tabs")]
    public GameObject[] tabs;
    public GameObject homeTab;

    [Header("General UI")]
    public GameObject gamesUI;
    public GameObject homeView;
    public Text loadText;

    [Header("Game UI")]
    public Text desc;
    public Text news;

    public Image gameIcon;

    public Text latestVer;
    public Text installedVer;

    [Header("Colors")] public Color activeTabColor;
    public Color inActiveTabColor;
    public Color inActiveTextColor;

    [Header("Other")]
    [ReadOnly] public Game selectedGame;

    public static GameTabUI s;
    void Awake() {
        s = this;
        // All tabs start hidden; SetTab shows each one as its game is assigned.
        foreach (GameObject t in tabs) {
            t.SetActive(false);
        }

        Home();
    }

    public void SetLoadText(string s) {
        loadText.text = s;
    }
    
    public void SetGame(Game game) {
        selectedGame = game;
        gamesUI.SetActive(true);
        
        gameIcon.sprite = game.icon;

        StartCoroutine(GetTexts(game));
        StartCoroutine(GetLatestVer(game));

        LauncherUI.s.UpdateState();
    }

    public void SelectTab(int tabIndex) {
        ToggleTab(homeTab, false);
        
        homeView.SetActive(false);
        
        foreach (GameObject t in tabs) {
            ToggleTab(t, false);
        }
        
        
        ToggleTab(tabs[tabIndex], true);

        SetGame(GamesMgr.s.loadedGames[tabIndex]);
    }

    public void Home() {
        homeView.SetActive(true);
        gamesUI.SetActive(false);

        
        foreach (GameObject t in tabs) {
            ToggleTab(t, false);
        }
        
        ToggleTab(homeTab, true);
    }

    /// <summary>
    /// Highlighting changes only the label colour and the button's normal colour; ColorBlock is a
    /// struct, so it is copied, edited and assigned back.
    /// </summary>
    void ToggleTab(GameObject tab, bool state) {
        Text t = tab.GetComponentInChildren<Text>();

        if (state) {
            t.color = Color.white;
        }
        else {
            t.color = inActiveTextColor;
        }

        Button b = tab.GetComponent<Button>();
        
        ColorBlock colors = b.colors;

        if (state) {
            colors.normalColor = activeTabColor;
        }
        else {
            colors.normalColor = inActiveTabColor;
        }

        b.colors = colors;
    }

    public void SetTab(byte tabIndex, string tabName, Sprite ico) {
        GameObject tab = tabs[tabIndex];
        tab.SetActive(true);
        tab.GetComponentInChildren<Text>().text = tabName;
        
        // Expects the tab to have a child named TabIco with an Image component.
        tab.transform.Find("TabIco").GetComponent<Image>().sprite = ico;
    }
    
    IEnumerator GetTexts(Game g) {
        desc.text = "Loading...";
        news.text = "Loading...";

        
        UnityWebRequest descReq = UnityWebRequest.Get(g.descUrl);
        yield return descReq.SendWebRequest();
        // Stops if another game was selected while the request was pending, so its text doesn't
        // overwrite the new game's panel.
        if (selectedGame != g) yield break;

        // Network and HTTP errors are shown in the text field instead of the content.
        if (descReq.isNetworkError || descReq.isHttpError) {
            desc.text = "Failed to load description: \n" + descReq.error;
        }
        else {
            desc.text = descReq.downloadHandler.text;
        }
        
        
        UnityWebRequest newsReq = UnityWebRequest.Get(g.newsUrl);
        yield return newsReq.SendWebRequest();
        if (selectedGame != g) yield break;

        if (newsReq.isNetworkError || newsReq.isHttpError) {
            news.text = "Failed to load news: \n" + newsReq.error;
        }
        else {
            news.text = newsReq.downloadHandler.text;
        }
    }

    IEnumerator GetLatestVer(Game g) {
        // Polls every 0.1 real-time seconds until GamesMgr has version data.
        while (!GamesMgr.s.hasDownloadedVersions)
            yield return new WaitForSecondsRealtime(0.1f);
        if (selectedGame != g) yield break;
        
        latestVer.text = GamesMgr.s.GetLatestVer(g);
    }
}
