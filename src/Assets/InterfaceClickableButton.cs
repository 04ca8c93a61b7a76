/*
 * Exposes the component's world position as a read-only Position property; assignments are
 * discarded.
 */
using UnityEngine;
using UnityEngine.UI;
using EduUtils.Events;
using EduUtils.Interface.Events;
using EduUtils.Interface.Navigation;

public class InterfaceClickableButton : MonoBehaviour
{
    public Vector3 Position { get { return transform.position; } private set { } }
}
