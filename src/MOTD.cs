/*
 * Downloads plain text from url once at start and shows it in a UI Text, or shows failText on any
 * network or HTTP error.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using File = System.IO.File;
using Path = System.IO.Path;

public class MOTD : MonoBehaviour {
    public string url;
    public Text text;
    public string failText = "Failed to download!";

    void Start () {
        StartCoroutine(Get());
    }
    IEnumerator Get () {
        UnityWebRequest www = UnityWebRequest.Get(url);

        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) {
            print(www.error);
            text.text = failText;
        } else {
            text.text = www.downloadHandler.text;
        }
        // Disposed in both branches, after the response body has already been read into the text.
        www.Dispose();
    }
}
