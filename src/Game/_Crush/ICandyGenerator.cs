/*
 * Base for components that supply the candy prefab Crush instantiates.
 */
using UnityEngine;

public abstract class ICandyGenerator : MonoBehaviour
{
    public abstract CrushCandyElement getElement();
}
