/*
 * Moves a special piece to its slot in three stages. It spends 0.2 s sliding vertically to the
 * slot's height, then makes a straight move timed by distance while wobbling 30° back and forth in
 * an endless loop, then resets its rotation and calls dispatchDone.
 */
using DG.Tweening;
using EduUtils.Visual;
using UnityEngine;

public class EggAnimator : ISpecialElementAnimator
{
    public TimeCalculator tCalc = new TimeCalculator(1, 0.5f);

    public override void moveSpecialToTarget(CrushCandyElement element, Transform target)
    {
        element.transform.DOMove(new Vector3(element.transform.position.x, target.position.y,
            element.transform.position.z), 0.2f)
            .SetEase(Ease.Linear);

        element.transform.DOMove(target.position, tCalc.calcTime(element.transform.position, target.position))
            .SetEase(Ease.Linear)
            .SetDelay(0.2f)
            .OnComplete(() =>
            {
                reachedTarget(element);
            });

        element.transform.DOBlendableLocalRotateBy(new Vector3(0, 0, 30), 0.1f)
            .SetLoops(-1, LoopType.Yoyo)
            .SetDelay(0.2f);
    }

    private void reachedTarget(CrushCandyElement element)
    {
        // Stops the endless wobble so the reset rotation is not overridden.
        element.transform.DOKill(false);

        element.transform.DORotate(Vector3.zero, 0.3f)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                dispatchDone(element);
            });
    }
}
