/*
 * Lowers the target frame rate while the application window lacks focus and restores it when focus
 * returns, tracking the state in isFocused.
 */
using UnityEngine;

public class FocusManager : MonoBehaviour
{
    public int inFocusFramerate = 30;
    public int outOfFocusFramerate = 5;

    public bool isFocused;
    public bool useInEditor = true;

    public static FocusManager s;

    private void Awake() {
        s = this;
    }

    void Start() {
        Application.targetFrameRate = inFocusFramerate;
        isFocused = true;
    }

    void OnApplicationFocus(bool hasFocus) {
        // When useInEditor is false, focus changes inside the editor are ignored and the frame
        // rate stays as set.
        if (!useInEditor && Application.isEditor) {
            return;
        }
        
        isFocused = hasFocus;
        
        if (hasFocus) {
            Application.targetFrameRate = inFocusFramerate;    
        }
        else {
            Application.targetFrameRate = outOfFocusFramerate;
        }
    }
}
