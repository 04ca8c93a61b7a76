/*
 * Attaches a mouse listener to its own object on Start and, on a click while the navigator isn't
 * already loading, loads the "Interface" level.
 */
using UnityEngine;
using EduUtils.GameUtil;
using EduUtils.Events;
using EduUtils.Interface.Navigation;

public class FendeTo_GameCloseButton : MonoBehaviour
{
    void Start()
    {
        gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnClose;
    }

    void OnClose(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && !Navigator.getInstance().isLoading)
        {
            Navigator.getInstance().LoadLevel("Interface");
        }
    }
}
