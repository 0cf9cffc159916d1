/*
 * Carries fill settings for a sprite object and registers itself with VFXManager while enabled; if
 * no manager instance exists, the ?. skips registration.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class DangerObject : MonoBehaviour
{
    public Texture2D fillMask;

    public enum FillAxis { TowardScreenCenter, Up, Down, Radial, FromApproach }
    public FillAxis fillAxis = FillAxis.FromApproach;

    [Range(0.25f, 3f)]
    public float edgeScale = 1f;

    public bool styled = true;

    void OnEnable()  => VFXManager.Instance?.Register(gameObject, this);
    void OnDisable() => VFXManager.Instance?.Unregister(gameObject);
}
