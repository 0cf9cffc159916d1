using UnityEngine;

/// <summary>
/// Holds every skin and the current one; the choice is kept in PlayerPrefs, so it holds on the next
/// load of the menu.
/// </summary>
public class CharacterSkinManager : MonoBehaviour
{
    public static CharacterSkinManager _;

    [SerializeField] private CharacterSkin[] allSkins;

    public CharacterSkin[] AllSkins => allSkins;

    public int CurrentSkinIndex { get; private set; }

    private void Awake()
    {
        _ = this;
        CurrentSkinIndex = PlayerPrefs.GetInt("Skin", 0);
    }

    public void SelectSkin(int index)
    {
        CurrentSkinIndex = index;
        PlayerPrefs.SetInt("Skin", index);
    }
}
