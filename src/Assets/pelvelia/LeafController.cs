/*
 * Per-leaf settings read when a bug lands on a special leaf.
 */
using UnityEngine;

public class LeafController : MonoBehaviour
{
    public GameObject arrow;
    public int positionChange;
    public bool changeDirection;
}
