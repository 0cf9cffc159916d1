/*
 * Button handlers that replace the current scene through SceneManager.LoadScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_SceneSwitch : MonoBehaviour
{

    public void BtnLoadScene(string sceneName) {
        SceneManager.LoadScene(sceneName);
    }

    public void LoadZipZap()
    {
        SceneManager.LoadScene("sceneName");
    }
}
