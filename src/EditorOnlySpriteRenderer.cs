using UnityEngine;

[DisallowMultipleComponent]
public class EditorOnlySpriteRenderer : MonoBehaviour
{
    [SerializeField] private SpriteRenderer targetRenderer;

    // If false, only hides in builds (development or release)
    [SerializeField] private bool hideInEditorPlayMode = false;

    private void Awake()
    {
        if (!hideInEditorPlayMode)
        {
            // If we *shouldn't* hide in the editor’s play mode, skip Awake
            if (Application.isEditor)
                return;
        }

        // Hide immediately in Awake
        if (targetRenderer == null)
            targetRenderer = GetComponent<SpriteRenderer>();

        if (targetRenderer != null)
            targetRenderer.enabled = false;
    }
}
