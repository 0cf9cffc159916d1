using UnityEngine;
using UnityEngine.InputSystem;
using System.IO;
using System.Collections;

/// <summary>
/// Saves a PNG of the screen to persistentDataPath on a key press, optionally without the UI.
/// </summary>
public class ScreenshotCapture : MonoBehaviour
{
    [Header("Einstellungen")]
    public Key screenshotKey = Key.P;          // Taste für Screenshot
    public bool hideUIForScreenshot = true;    // UI ausblenden?
    /// <summary>
    /// Multiplies the output size, e.g. 1920x1080 with 2 gives 3840x2160.
    /// </summary>
    public int superSize = 1;                  // 1 = Bildschirmauflösung, 2+ = Upscale
    public GameObject uiRoot;                  // UI-Root-Objekt (optional)
    public string filePrefix = "screenshot";   // Dateinamen-Präfix

    void Update()
    {
        // Keyboard.current is null when no keyboard is connected.
        if (Keyboard.current != null && Keyboard.current[screenshotKey].wasPressedThisFrame)
        {
            StartCoroutine(TakeScreenshot());
        }
    }

    private IEnumerator TakeScreenshot()
    {
        // 1) UI ggf. ausblenden
        bool uiWasActive = false;
        if (hideUIForScreenshot && uiRoot != null)
        {
            // Remember the previous state so a UI that was already hidden stays hidden afterwards.
            uiWasActive = uiRoot.activeSelf;
            uiRoot.SetActive(false);
        }

        // 2) Frame abwarten, damit alles gerendert ist
        yield return new WaitForEndOfFrame();

        // 3) Dateinamen mit Datum generieren
        string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        // The timestamp is to the second, so two shots within one second share a name.
        string fileName = filePrefix + "_" + timestamp + ".png";
        string fullPath = Path.Combine(Application.persistentDataPath, fileName);

        // 4) Screenshot aufnehmen
        ScreenCapture.CaptureScreenshot(fullPath, superSize);
        Debug.Log("Screenshot gespeichert unter: " + fullPath);

        // 5) Warten, bis Screenshot garantiert abgeschlossen ist
        yield return null;

        // 6) UI wiederherstellen
        if (hideUIForScreenshot && uiRoot != null)
        {
            uiRoot.SetActive(uiWasActive);
        }
    }
}
