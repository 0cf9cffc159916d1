using UnityEngine;

public class SettingsMenuButtonManager : MonoBehaviour
{
  /// <summary>
  /// Chosen in the Inspector; the same component serves every settings button and only this value
  /// tells them apart.
  /// </summary>
  [SerializeField] private MainMenuManager.SettingsButtons buttonType;

  /// <summary>
  /// called when button is clicked
  /// </summary>
  public void ButtonClicked()
  {
    MainMenuManager._.SettingsButtonClicked(buttonType);
  }
}
