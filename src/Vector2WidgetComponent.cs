/*
 * Only stores a public direction vector and has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class Vector2WidgetComponent : MonoBehaviour
{
    public Vector2 DirectionVector;

}
