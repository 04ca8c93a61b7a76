using UnityEngine;

using EduUtils.GameUtil;

/// <summary>
/// Base for every board piece; subclasses supply explosion, selection feedback and the BottomedOut
/// check.
/// </summary>
public abstract class CrushCandyElement : MonoBehaviour
{
    public GridPoint position;

    public bool matchable;

    public bool movable;

    public int type;

    public GridPoint target;

    //fase de caer
    public bool isFalling;

    //ficha plana no se puede mover
    public bool isBlocking;
    //ficha que va a llegar a un match, no tomar en cuenta para estadisticas
    public bool willMoveToMatch;

    public abstract void Explode();

    public abstract void Selected();

    public abstract void UnSelected();

    public abstract bool BottomedOut();

    /// <summary>
    /// Debug text combining type and grid position.
    /// </summary>
    public override string ToString()
    {
        return "Type=" + type + " Location=" + position.ToString();
    }
}
