/*
 * Returns a uniformly random candy; the integer Random.Range excludes its upper bound.
 */
using UnityEngine;

public class RandomCandyGenerator : ICandyGenerator
{
    public CrushCandyElement[] candies;

    public override CrushCandyElement getElement()
    {
        return candies[Random.Range(0, candies.Length)];
    }
}
