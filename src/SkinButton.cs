/*
 * A skin selection button that shows the preview and name of the skin at skinIndex in
 * CharacterSkinManager._.AllSkins. Its border shows while that index is the current skin.
 * skinIndex must be a valid index into AllSkins.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinButton : MonoBehaviour
{
    [Header("Referenzen")]
    [SerializeField] private Image skinImage; // Der kleine Kreis mit der Skin-Farbe
    [SerializeField] private Image selectionBorder; // Der Rahmen (am Anfang unsichtbar)
    [SerializeField] private TextMeshProUGUI nameText;

    [Header("Skin-Daten")]
    [SerializeField] private int skinIndex; // Welche Nummer hat der Skin?

    private void Start()
    {
        // Skin aus dem Manager holen
        CharacterSkin skin = CharacterSkinManager._.AllSkins[skinIndex];

        skinImage.sprite = skin.previewImage;
        
        if(nameText != null)
        {
            nameText.text = skin.skinName;
        }

        // Shows the border on load when this button matches the current selection.
        SetSelected(CharacterSkinManager._.CurrentSkinIndex == skinIndex);
    }

    public void OnButtonClicked()
    {
        CharacterSkinManager._.SelectSkin(skinIndex);
        // Refreshes every SkinButton in the scene, so only the one matching the new current index
        // keeps its border.
        foreach (SkinButton button in FindObjectsByType<SkinButton>(FindObjectsSortMode.None))
            button.SetSelected(CharacterSkinManager._.CurrentSkinIndex == button.skinIndex);
    }

    public void SetSelected(bool selected)
    {
        if (selectionBorder != null)
            selectionBorder.gameObject.SetActive(selected);
    }
}
