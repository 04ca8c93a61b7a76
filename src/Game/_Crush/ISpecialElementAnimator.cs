/*
 * Base for animators that carry a bottomed-out special to a target. Subclasses call dispatchDone
 * when finished, which raises animDone.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class ISpecialElementAnimator : MonoBehaviour
{
    #region Events
    public event UnityAction<CrushCandyElement> animDone;

    public void dispatchDone(CrushCandyElement element)
    {
        if (animDone != null)
            animDone(element);
    }

    #endregion

    public abstract void moveSpecialToTarget(CrushCandyElement element, Transform target);
}
