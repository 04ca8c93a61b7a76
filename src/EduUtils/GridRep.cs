/*
 * Reads a grid from the hierarchy: the object's children are the rows and each row's children are
 * its cells. It answers bounds and neighbour questions for GridPoints, with x as the row and y as
 * the column.
 */
using System.Collections.Generic;
using EduUtils.GameUtil;
using UnityEngine;

namespace EduUtils.mijUtil
{
    /// <summary>
    /// A grid whose children are the rows and whose rows' children are the cells
    /// </summary>
    public class GridRep : MonoBehaviour
    {
        public int rows
        {
            get { return transform.childCount; }
        }

        public int cols
        {
            // The column count comes from the first row alone, so rows are taken to be of equal
            // length, and a grid with no rows fails on GetChild(0).
            get { return transform.GetChild(0).childCount; }
        }

        public GameObject[] this[int row]
        {
            get
            {
                Transform rowTransform = transform.GetChild(row);
                GameObject[] cells = new GameObject[rowTransform.childCount];
                for (int i = 0; i < cells.Length; i++)
                {
                    cells[i] = rowTransform.GetChild(i).gameObject;
                }
                return cells;
            }
        }

        public bool hasAbove(GridPoint p) { return p.x > 0; }

        public bool hasBelow(GridPoint p) { return p.x < rows - 1; }

        public bool hasToLeft(GridPoint p) { return p.y > 0; }

        public bool hasToRight(GridPoint p) { return p.y < cols - 1; }

        public bool isNeighbor(GridPoint a, GridPoint b)
        {
            // A Manhattan distance of exactly 1, so only the four side cells count, never a
            // diagonal or the cell itself.
            return System.Math.Abs(a.x - b.x) + System.Math.Abs(a.y - b.y) == 1;
        }

        public List<GridPoint> getNeighbors(GridPoint p, bool diagonals)
        {
            List<GridPoint> neighbors = new List<GridPoint>();
            for (int x = p.x - 1; x <= p.x + 1; x++)
            {
                for (int y = p.y - 1; y <= p.y + 1; y++)
                {
                    bool diagonal = x != p.x && y != p.y;
                    // The centre is skipped and cells off the grid are dropped. Corner (0,0) of a
                    // 3×3 grid gives (0,1) and (1,0), plus (1,1) with diagonals.
                    if ((x != p.x || y != p.y) && (diagonals || !diagonal) && x >= 0 && x < rows && y >= 0 && y < cols)
                    {
                        neighbors.Add(new GridPoint(x, y));
                    }
                }
            }
            return neighbors;
        }
    }
}
