/*
 * Shuffles arrays and lists in place with a Fisher–Yates pass driven by Unity's random generator.
 * It also gives Unity a serializable row type for building two-dimensional object arrays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EduUtils.Common
{
    public static class ArrayUtils
    {
        public static void randomize<T>(ref T[] array)
        {
            shuffle(array);
        }

        public static void randomizeList<T>(ref List<T> list)
        {
            shuffle(list);
        }

        static void shuffle<T>(IList<T> items)
        {
            for (int i = items.Count - 1; i > 0; i--)
            {
                // The int overload of Random.Range excludes its max, so j runs from 0 to i. With i
                // = 2, j is 0, 1 or 2, so an item may stay where it is.
                int j = Random.Range(0, i + 1);
                T item = items[i];
                items[i] = items[j];
                items[j] = item;
            }
        }
    }
}

namespace EduUtils
{
    /// <summary>
    /// One row of a two dimensional array that Unity can serialize
    /// </summary>
    [System.Serializable]
    public class MultiDimensionalGameObjectArray
    {
        public GameObject[] elements;

        public GameObject this[int index]
        {
            get { return elements[index]; }
        }
    }
}
