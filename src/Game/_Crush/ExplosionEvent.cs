/*
 * Lets an explosion animation report its end, passing its own GameObject.
 */
using UnityEngine;

public class ExplosionEvent : MonoBehaviour
{
    public delegate void GameObjectDelegate(GameObject target);

    #region Events

    public event GameObjectDelegate AnimDone;
    public void dispatchAnimDoneEvent()
    {
        if (AnimDone != null)
            AnimDone(this.gameObject);
    }

    #endregion
}
