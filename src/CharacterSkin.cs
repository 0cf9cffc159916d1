using UnityEngine;

/// <summary>
/// One selectable skin: its name and the image its button shows.
/// </summary>
[System.Serializable]
public class CharacterSkin
{
    public string skinName;
    public Sprite previewImage;
}
