/*
 * Passes a UI click, tagged with the main menu button kind chosen in the inspector, to
 * MainMenuManager.
 */
using UnityEngine;

public class MainMenuButtonManager : MonoBehaviour
{
    [SerializeField] private MainMenuManager.MainMenuButtons buttonType;

    public void ButtonClicked()
    {
        MainMenuManager._.MainMenuButtonClicked(buttonType);
    }   
}
