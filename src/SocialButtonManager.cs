using UnityEngine;

public class SocialButtonManager : MonoBehaviour
{
  /// <summary>
  /// Chosen in the Inspector; every social button shares this component and forwards only this
  /// value.
  /// </summary>
  [SerializeField] private MainMenuManager.SocialButtons buttonType;

  /// <summary>
  /// called when button is clicked
  /// </summary>
  public void ButtonClicked()
  {
    MainMenuManager._.SocialButtonClicked(buttonType);
  }
}
