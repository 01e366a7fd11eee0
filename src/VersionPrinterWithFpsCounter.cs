/*
 * Shows the version string and a smoothed frame rate in a fixed label every frame. It also keeps
 * an average of those frame rates since start, which other code can read through Instance.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class VersionPrinterWithFpsCounter : MonoBehaviour
{
    public static VersionPrinterWithFpsCounter Instance;
    float deltaTime = 0.0f;

    private Rect m_Rect = new Rect(1, 1, 1, 1);
    private string data = "";

    private GUIStyle _style;
    private float _avarageFPS;
    private float _allFPS;
    int _frame = 1;
    private Version _version;

    public float GetAvarageFPS { get => _avarageFPS; }

    private void Awake()
    {
        Instance = this;
        _style = new GUIStyle();
        _style.normal.textColor = Color.white;
    }

    void Start()
    {
        m_Rect.x = 420;  // adjust these for your own needs
        m_Rect.y = 0;
        m_Rect.width = 200;
        m_Rect.height = 40;
        _version = Version.Instance;
    }

    void OnGUI()
    {
        GUI.Label(m_Rect, data, _style);
    }

    void Update()
    {
        // Each frame moves the estimate 10% toward the new unscaled delta; for example, 0.02 + 0.1
        // × (0.03 − 0.02) gives 0.021.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        float fps = (int)(1d / deltaTime);
        data = _version.CurrentAsString + "   FPS : " + fps;
        _allFPS += fps;
        _avarageFPS = _allFPS / _frame;
        _frame++;
    }
}
