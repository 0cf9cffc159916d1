/*
 * Moves the menu camera between four preset views. Each view is a MenuCameraTarget giving a
 * position, an orthographic size, a delay and a duration. Every public switch method goes through
 * switchCamView, which stops any move in progress and starts a new one from wherever the camera is
 * at that moment, so a quick second click changes course instead of jumping. The coroutine waits
 * for the target's delay, interpolates position and size linearly over its duration, and then sets
 * the exact end values.
 */
using UnityEngine;

public class MenuCameraHelper : MonoBehaviour
{
    [SerializeField] private Camera Camera;
    [SerializeField] private MenuCameraTarget camTargetMainScreen;
    [SerializeField] private MenuCameraTarget camTargetSettings;
    [SerializeField] private MenuCameraTarget camTargetLoading;
    [SerializeField] private MenuCameraTarget camTargetTutorial;
    
    
    /// <summary>
    /// Awake stores each target in this array at the integer value of its enum, so the switch
    /// methods rely on Awake having run.
    /// </summary>
    private MenuCameraTarget[] camTargetPos = new MenuCameraTarget[4];
    private Coroutine camMoveCoroutine;
    private EMainMenuCameraPosition currentCamPos;

    private void Awake()
    {
        camTargetPos[(int)EMainMenuCameraPosition.MainScreen] = camTargetMainScreen;
        camTargetPos[(int)EMainMenuCameraPosition.Settings] = camTargetSettings;
        camTargetPos[(int)EMainMenuCameraPosition.Loading] = camTargetLoading;
        camTargetPos[(int)EMainMenuCameraPosition.Tutorial] = camTargetTutorial;
    }


    public void SwitchCamToMain()
    {
        switchCamView(EMainMenuCameraPosition.MainScreen);
    }

    /// <summary>
    /// Meant for a toggle: on shows the settings view, and off returns to the main screen.
    /// </summary>
    public void SwitchCamToSettings(bool isOn)
    {
        if(isOn)
        {
            switchCamView(EMainMenuCameraPosition.Settings);
        }
        else
        {
            switchCamView(EMainMenuCameraPosition.MainScreen);
        }
    }

    public void SwitchCamToIngame()
    {
        switchCamView(EMainMenuCameraPosition.Loading);
    }
    
    public void SwitchCamToTutorial()
    {
        switchCamView(EMainMenuCameraPosition.Tutorial);
    }
    
    private void switchCamView(EMainMenuCameraPosition newCamPos)
    {
        // Stopping the earlier move first keeps two coroutines from writing to the camera at the
        // same time.
        if (camMoveCoroutine != null)
            StopCoroutine(camMoveCoroutine);

        camMoveCoroutine = StartCoroutine(CamMoveCoroutine(newCamPos));
    }

    private System.Collections.IEnumerator CamMoveCoroutine(EMainMenuCameraPosition newCamPos)
    {
        float elapsed = 0f;
        var endPosObject = camTargetPos[(int)newCamPos];
        
        // The target gives x and y; the camera keeps its own depth in front of the scene.
        Vector3 startPos = Camera.transform.position;
        Vector3 endPos = new Vector3(endPosObject.transform.position.x, endPosObject.transform.position.y, startPos.z);

        float startSize = Camera.orthographicSize;
        float endSize = endPosObject.camSize;

        var duration = endPosObject.duration;

        //Delay
        yield return new WaitForSeconds(endPosObject.delay);

        // At 60 frames per second, a duration of 2 takes about 120 steps. Elapsed can pass the
        // duration on the last step, but both Lerp calls clamp t to 1.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            Camera.transform.position = Vector3.Lerp(startPos, endPos, elapsed / duration);
            Camera.orthographicSize = Mathf.Lerp(startSize, endSize, elapsed / duration);
            yield return null;
        }

        // This sets the exact end values. When the duration is zero or less, the loop is skipped
        // and this line is the whole move.
        Camera.transform.position = endPos;
        Camera.orthographicSize = endSize;
        // Cleared so that a later switch does not try to stop a coroutine that has already
        // finished.
        camMoveCoroutine = null;
    }
}
