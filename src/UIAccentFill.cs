/*
 * Drives a _Fill shader value on this Image's own material copy: pointer and selection events,
 * plus a latch set by code or a parent Toggle, pick a goal in Refresh, and Update eases the value
 * toward it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIAccentFill : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] private float fillSpeed = 8f;
    [SerializeField] private float fillTarget = 1f;
    [SerializeField] private bool reflectToggleState = false; // optional: auto-import Toggle.isOn

    static readonly int FillID = Shader.PropertyToID("_Fill");
    Material mat;
    float current, goal;
    /// <summary>
    /// Any one of these flags raises the goal to fillTarget; all false drops it to 0.
    /// </summary>
    bool hovered, selected, latched;

    void Awake()
    {
        var img = GetComponent<Image>();
        var shared = img.material;
        // Without a material exposing _Fill the component turns itself off, leaving mat null so
        // OnEnable and Update return early.
        if (shared == null || !shared.HasProperty(FillID)) { enabled = false; return; }
        mat = new Material(shared);   // unique per-instance: shader lives on this material
        img.material = mat;           // Image renders with it
    }

    void OnEnable()
    {
        if (mat == null) return;
        var toggle = reflectToggleState ? GetComponentInParent<Toggle>() : null;
        latched = toggle != null && toggle.isOn;
        hovered = selected = false;
        current = 0f;                // snap on enable, no replay of last state
        mat.SetFloat(FillID, 0f);
        Refresh();                   // rolling lists: enable while highlighted
    }

    void OnDestroy() { if (mat != null) Destroy(mat); }   // the per-instance copy goes with it

    public void OnPointerEnter(PointerEventData e) { hovered = true;  Refresh(); }
    public void OnPointerExit (PointerEventData e) { hovered = false; Refresh(); }
    public void OnSelect      (BaseEventData     e) { selected = true;  Refresh(); }
    public void OnDeselect    (BaseEventData     e) { selected = false; Refresh(); }

    public void SetLatched(bool on) { latched = on; Refresh(); }
    public void ToggleLatched()     { latched = !latched; Refresh(); }

    void Refresh() => goal = (hovered || selected || latched) ? fillTarget : 0f;

    void Update()
    {
        if (mat == null) return;
        // Unscaled time keeps the fill moving while timeScale is 0; at speed 8 and target 1, a
        // full fill takes 0.125 s.
        float next = Mathf.MoveTowards(current, goal, fillSpeed * Time.unscaledDeltaTime);
        // Writes only on change, so an idle fill sets nothing on the material.
        if (next != current) { current = next; mat.SetFloat(FillID, current); }
    }
}
