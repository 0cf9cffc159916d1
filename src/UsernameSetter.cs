/*
 * Fills the username field on Start: a logged-in NG.io name is shown and locked from editing;
 * otherwise the saved name is shown, and updateUsername stores edits.
 */
using TMPro;
using UnityEngine;

public class UsernameSetter : MonoBehaviour
{
    [SerializeField] private TMP_InputField text;

    private void Start()
    {
        if (NGIOManager.instance.isLoggedIn())
        {
            text.SetTextWithoutNotify(NGIOManager.instance.getUserName());
            text.interactable = false;

        }
        else
        {
            text.text = PlayerPrefs.GetString("Username", "Space Cadet");
        }
    }
    public void updateUsername(string username)
    {
        PlayerPrefs.SetString("Username", username);
    }
}
