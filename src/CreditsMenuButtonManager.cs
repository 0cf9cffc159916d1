/*
 * Passes a UI click, tagged with the credits button kind chosen in the inspector, to
 * MainMenuManager.
 */
using UnityEngine;

public class CreditsMenuButtonManager : MonoBehaviour
{
    [SerializeField] private MainMenuManager.CreditsButtons buttonType;

    public void ButtonClicked()
    {
        MainMenuManager._.CreditsButtonClicked(buttonType);
    }   
}
