/*
 * Start deactivates this object as soon as it first runs, so the component hides itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildDateUI : MonoBehaviour {
    public TextAsset BuildDateFile;
    public TextMeshProUGUI Text;
    public PathLevelGenerator Generator;

    bool lastCheated;
    private string buildDateText;

    void Start() {
        gameObject.SetActive(false);
    }

    int lastSeed = -1;
    private int lastLevelSeed = -1;
    private string lastLevel = "";
    private string timeString = "";
}
