/*
 * A crush element that, on Explode, stops matching, marks itself falling and shrinks to nothing
 * over 0.3 s before signalling explosionEvent. Selection scales it to 1.2. A special one detaches
 * from its parent when it bottoms out.
 */
using DG.Tweening;
using UnityEngine;

public class AiurelCrushElement : CrushCandyElement
{
    public ExplosionEvent explosionEvent;

    //huevo: no hace match, sale del tablero al llegar abajo
    public bool special;

    public override void Explode()
    {
        matchable = false;
        isFalling = true;
        transform.DOScale(0, 0.3f).OnComplete(explosionEvent.dispatchAnimDoneEvent);
    }

    public override void Selected()
    {
        transform.localScale = Vector3.one * 1.2f;
    }

    public override void UnSelected()
    {
        transform.localScale = Vector3.one;
    }

    public override bool BottomedOut()
    {
        if (special)
            transform.parent = null;
        return special;
    }
}
