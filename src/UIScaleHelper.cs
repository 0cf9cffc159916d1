using UnityEngine;
using UnityEngine.UI;

public class UIScaleHelper : MonoBehaviour
{
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private float heightOffset;

    private void Update()
    {
        // Width/height ratio, e.g. 1920x1080 gives 1.78, so a width of 178 gives 100.
        float ratio = (float)Screen.width / Screen.height;
        float newHeight = rectTransform.rect.width / ratio;
        // The computed height is applied to the Vertical axis; the width stays as it is.
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight + heightOffset);
    }
}
