/*
 * Controls the global shader keyword UNITY_SWITCH: each enable or inspector change, also in edit
 * mode, recreates it and turns it off, and ToggleSwitch flips it and logs the new state.
 */
using UnityEngine;
using UnityEngine.Rendering;
[ExecuteAlways]
public class PerformanceManager : Singleton<PerformanceManager>
{
    GlobalKeyword switchKeyword;
    private void OnEnable()
    {
        Initialize();
    }
    private void OnValidate()
    { 
        Initialize();
    }

    private void Initialize()
    {
        switchKeyword = GlobalKeyword.Create("UNITY_SWITCH");
        Shader.SetKeyword(ref switchKeyword, false);
    }

    public void ToggleSwitch()
    {
        var isOn = Shader.IsKeywordEnabled("UNITY_SWITCH");
        Debug.Log($"SW: {!isOn}");
        Shader.SetKeyword(ref switchKeyword, !isOn);
    }
}
