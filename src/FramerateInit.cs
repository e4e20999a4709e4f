/*
 * Sets the application's target frame rate once at start from FPSLimit.
 */
using UnityEngine;

public class FramerateInit : MonoBehaviour {
    public int FPSLimit = 30;

    void Start() {
        Application.targetFrameRate = FPSLimit;
    }
    
}
