/*
 * Marks the machine as incompatible and shows a warning object when the reported OS string
 * mentions neither "64bit" nor "64 bit".
 */
using UnityEngine;

public class CompatCheck : MonoBehaviour {
    public GameObject compatWarning;
    public bool compatible = true;

    private string os;

    void Start() {
        os = SystemInfo.operatingSystem;

        print("OS Info: " + os);
        
        if (!(os.Contains("64bit") || os.Contains("64 bit"))) {
            compatible = false;
            compatWarning.SetActive(true);
        }
    }
    
}
