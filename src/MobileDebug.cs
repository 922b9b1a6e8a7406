/*
 * Mirrors every Unity log message into a TextMeshPro text while enabled, prepending each one so
 * the newest line appears on top.
 */
using UnityEngine;
using TMPro;

public class MobileDebug : MonoBehaviour
{
    public TextMeshProUGUI debugText;
    private string _log = "";

    void OnEnable() => Application.logMessageReceived += HandleLog;
    void OnDisable() => Application.logMessageReceived -= HandleLog;

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        _log = logString + "\n" + _log;
        debugText.text = _log;
    }
}
