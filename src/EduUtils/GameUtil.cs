using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EduUtils.GameUtil
{
    /// <summary>
    /// The numbers from min to max (inclusive) that are not blocked
    /// </summary>
    public class RandomRule
    {
        readonly int min;
        readonly int max;
        readonly List<int> blocks = new List<int>();

        public RandomRule(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        public void Reset()
        {
            blocks.Clear();
        }

        public bool hasNumbersLeft()
        {
            return numbersLeft().Count > 0;
        }

        public int getLastBlock()
        {
            return blocks[blocks.Count - 1];
        }

        public void addBlock(int number)
        {
            blocks.Add(number);
        }

        internal List<int> numbersLeft()
        {
            return Enumerable.Range(min, max - min + 1).Where(n => !blocks.Contains(n)).ToList();
        }
    }

    /// <summary>
    /// Picks random numbers without repeating them until its rule runs out
    /// </summary>
    public class Randomizer
    {
        public RandomRule randomRule;

        readonly bool debug;

        /// <summary>
        /// Over the indexes of the elements
        /// </summary>
        public Randomizer(System.Array elements, bool debug = false) : this(0, elements.Length - 1, debug)
        {
        }

        public Randomizer(int min, int max, bool debug = false)
        {
            randomRule = new RandomRule(min, max);
            this.debug = debug;
        }

        public int getRandom(bool block = true)
        {
            if (!randomRule.hasNumbersLeft())
            {
                randomRule.Reset();
            }
            List<int> numbers = randomRule.numbersLeft();
            int number = numbers[Random.Range(0, numbers.Count)];
            if (block)
            {
                randomRule.addBlock(number);
            }
            if (debug)
            {
                Debug.Log("Randomizer picked " + number);
            }
            return number;
        }
    }

    /// <summary>
    /// The life icons are its children
    /// </summary>
    public class LifeHUD : MonoBehaviour
    {
        /// <summary>
        /// Hides one life and returns the lifes left
        /// </summary>
        public int decreaseLifes()
        {
            List<GameObject> lifes = new List<GameObject>();
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.activeSelf)
                {
                    lifes.Add(transform.GetChild(i).gameObject);
                }
            }
            if (lifes.Count == 0)
            {
                return 0;
            }
            lifes[lifes.Count - 1].SetActive(false);
            return lifes.Count - 1;
        }
    }

    /// <summary>
    /// A cell of a grid: x is the row, y the column
    /// </summary>
    [System.Serializable]
    public struct GridPoint
    {
        public int x;
        public int y;

        public GridPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
