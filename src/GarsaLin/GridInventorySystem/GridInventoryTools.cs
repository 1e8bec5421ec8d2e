namespace GarsaLin.GridInventorySystem
{
    using UnityEngine;

    /// <summary>
    /// The cell grid behind inventories and storages, and the item record that storages keep.
    /// </summary>
    public static class GridInventoryTools
    {
        /// <summary>
        /// Tells which cells are occupied. array is indexed [x, y]: its first length is the columns,
        /// its second the rows.
        /// </summary>
        public class Grid
        {
            private bool[,] _array; // true where an item occupies the cell
            private int _slots;

            public bool[,] array { get { return _array; } }
            public int width { get { return _array.GetLength(0); } }
            public int height { get { return _array.GetLength(1); } }
            public int slots { get { return _slots; } }

            /// <summary>
            /// Rows are rounded up, as GridInventory sizes its layout: 62 slots in 6 columns give
            /// 6x11 cells, the last 4 of them blank.
            /// </summary>
            public Grid(int columns, int slots)
            {
                _slots = slots;
                _array = new bool[columns, Mathf.CeilToInt((float)slots / (float)columns)];
            }

            /// <summary>
            /// A cell is free only inside the grid, among the first slots cells in row order, and
            /// not occupied. The blank end of the last row is never free.
            /// </summary>
            public bool IsCoordinatesFree(int x, int y)
            {
                if (!IsSlot(x, y)) return false;
                return !_array[x, y];
            }

            public bool IsCoordinatesHasItem(int x, int y)
            {
                if (!IsInside(x, y)) return false;
                return _array[x, y];
            }

            public bool CanItemBePlacedInCoordinates(Vector2Int coordinate, int width, int height)
            {
                for (int x = coordinate.x; x < coordinate.x + width; x++)
                {
                    for (int y = coordinate.y; y < coordinate.y + height; y++)
                    {
                        if (!IsCoordinatesFree(x, y)) return false;
                    }
                }
                return true;
            }

            public void OccupyCells(Vector2Int coordinate, int width, int height)
            {
                SetCells(coordinate, width, height, true);
            }

            public void FreeCells(Vector2Int coordinate, int width, int height)
            {
                SetCells(coordinate, width, height, false);
            }

            private void SetCells(Vector2Int coordinate, int width, int height, bool occupied)
            {
                for (int x = coordinate.x; x < coordinate.x + width; x++)
                {
                    for (int y = coordinate.y; y < coordinate.y + height; y++)
                    {
                        // Callers may pass an unchecked position (GridInventory._Add with
                        // coordinatesHasBeenChecked), so cells outside the grid are skipped.
                        if (IsInside(x, y)) _array[x, y] = occupied;
                    }
                }
            }

            private bool IsInside(int x, int y)
            {
                return x >= 0 && y >= 0 && x < width && y < height;
            }

            private bool IsSlot(int x, int y)
            {
                return IsInside(x, y) && y * width + x < _slots;
            }
        }

        /// <summary>
        /// A stored item: its library id, top-left cell, amount and rotation. Storages key their
        /// dictionaries by the record itself, so equality is by reference.
        /// </summary>
        public class ItemData
        {
            public string id;
            public int x;
            public int y;
            public int amount; // changed in place by GridInventoryStorage.SetAmount
            public bool rotated;

            public ItemData(string id, int x, int y, int amount, bool rotated)
            {
                this.id = id;
                this.x = x;
                this.y = y;
                this.amount = amount;
                this.rotated = rotated;
            }
        }
    }
}
