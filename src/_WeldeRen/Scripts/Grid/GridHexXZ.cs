/*
 * Stores a generic object for each cell of a hex grid laid out on the XZ plane, and converts
 * between cell coordinates and world positions. The nested GridBuilder collects size, cell size,
 * origin, row offsets and an optional prefab and parent. Its build method then allocates the array
 * and fills every cell through a factory the caller supplies. Lookups by world position first
 * guess a cell by rounding, then pick the nearest of that cell and its six neighbours. Coordinates
 * outside the grid are ignored on set and return default on get.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _WeldeRen.Scripts.Grid
{
    public class GridHexXZ<TGridObject>
    {
        #region Variables

        /// <summary>
        /// Fraction of cellSize between rows along z; the builder's default is 0.85.
        /// </summary>
        private float _verticalOffset;
        /// <summary>
        /// Fraction of cellSize by which odd rows are shifted along x; the builder's default is
        /// 0.5.
        /// </summary>
        private float _horizontalOffset;
        private int _gridWidth;
        private int _gridHeight;
        private int _cellSize;
        private Vector3 _originPosition;
        private Transform _cellParent;
        private GameObject _cellPrefab;

        private TGridObject[,] _gridArray;

        #endregion

        #region Getters

        public int GetWidth()
        {
            return _gridWidth;
        }

        public int GetHeight()
        {
            return _gridHeight;
        }

        public float GetCellSize()
        {
            return _cellSize;
        }

        /// <summary>
        /// Returns the backing array itself, so writes to it change the grid directly.
        /// </summary>
        public TGridObject[,] Loop()
        {
            return _gridArray;
        }

        #endregion

        #region Setters

        /// <summary>
        /// Calls the factory once per cell with the grid, the coordinates, the prefab and the
        /// parent; a null factory leaves every cell at its default value.
        /// </summary>
        public void SetAllGridValues(Func<GridHexXZ<TGridObject>, int, int, GameObject, Transform, TGridObject>
            createGridObject)
        {
            if (createGridObject == null)
            {
                return;
            }

            for (int x = 0; x < _gridArray.GetLength(0); x++)
            {
                for (int z = 0; z < _gridArray.GetLength(1); z++)
                {
                    _gridArray[x, z] = createGridObject(this, x, z, _cellPrefab, _cellParent);
                }
            }
        }

        #endregion

        #region Main

        /// <summary>
        /// Each row steps z by cellSize times the vertical offset, and odd rows shift x by cellSize
        /// times the horizontal offset. With cellSize 2 and offsets 0.85 and 0.5, cell (3, 1) lands
        /// at (7, 0, 1.7) plus the origin.
        /// </summary>
        public Vector3 GetWorldPosition(int x, int z)
        {
            return new Vector3(x, 0, 0) * _cellSize + new Vector3(0, 0, z) * _cellSize * _verticalOffset
                   + ((z % 2 == 1) ? new Vector3(1, 0, 0) * _cellSize * _horizontalOffset : Vector3.zero)
                   + _originPosition;
        }

        /// <summary>
        /// Rounding gives only a rectangular guess, so the six hex neighbours are tested and the
        /// closest world position wins. Odd rows are shifted right, so their diagonal neighbours
        /// sit at x+1 and even rows' at x-1. The comparison is strict, so on a tie the earlier
        /// candidate, starting with the guess, is kept. The result can lie outside the grid.
        /// </summary>
        public void GetXZ(Vector3 worldPosition, out int x, out int z)
        {
            int x1 = Mathf.RoundToInt((worldPosition - _originPosition).x / _cellSize);
            int z1 = Mathf.RoundToInt((worldPosition - _originPosition).z / _cellSize / _verticalOffset);

            var startingValue = new Vector3Int(x1, 0, z1);

            bool isZOdd = z1 % 2 == 1;

            var list = new List<Vector3Int>();

            list.Add(startingValue + new Vector3Int(-1, 0, 0));
            list.Add(startingValue + new Vector3Int(+1, 0, 0));
            list.Add(startingValue + new Vector3Int(isZOdd ? 1 : -1, 0, +1));
            list.Add(startingValue + new Vector3Int(0, 0, +1));
            list.Add(startingValue + new Vector3Int(isZOdd ? 1 : -1, 0, -1));
            list.Add(startingValue + new Vector3Int(0, 0, -1));

            Vector3Int closestValue = startingValue;

            foreach (var pos in list)
            {
                if (Vector3.Distance(worldPosition, GetWorldPosition(pos.x, pos.z)) <
                    Vector3.Distance(worldPosition, GetWorldPosition(closestValue.x, closestValue.z)))
                {
                    closestValue = pos;
                }
            }

            x = closestValue.x;
            z = closestValue.z;
        }

        /// <summary>
        /// Coordinates outside the grid are ignored without any error.
        /// </summary>
        public void SetGridObject(int x, int z, TGridObject value)
        {
            if (x >= 0 && z >= 0 && x < _gridWidth && z < _gridHeight)
            {
                _gridArray[x, z] = value;
            }
        }

        public void SetGridObject(Vector3 worldPosition, TGridObject value)
        {
            int x, z;
            GetXZ(worldPosition, out x, out z);
            SetGridObject(x, z, value);
        }

        public bool IsGridPosition(int x, int z)
        {
            return x >= 0 && z >= 0 && x < _gridWidth && z < _gridHeight;
        }

        /// <summary>
        /// Outside the grid this returns default(TGridObject), which is null for reference types,
        /// the same as a cell that was never filled.
        /// </summary>
        public TGridObject GetGridObject(int x, int z)
        {
            if (x >= 0 && z >= 0 && x < _gridWidth && z < _gridHeight)
            {
                return _gridArray[x, z];
            }
            else
            {
                return default(TGridObject);
            }
        }

        public TGridObject GetGridObject(Vector3 worldPosition)
        {
            int x, z;
            GetXZ(worldPosition, out x, out z);
            return GetGridObject(x, z);
        }

        /// <summary>
        /// Clamps each axis into the grid: on a 10 by 5 grid, (12, -3) becomes (9, 0). The vector's
        /// y is used as the z index.
        /// </summary>
        public Vector2Int ValidateGridPosition(Vector2Int gridPosition)
        {
            return new Vector2Int(
                Mathf.Clamp(gridPosition.x, 0, _gridWidth - 1),
                Mathf.Clamp(gridPosition.y, 0, _gridHeight - 1)
            );
        }

        #endregion

        #region Builder

        public static GridBuilder Builder()
        {
            return new GridBuilder();
        }

        /// <summary>
        /// With no setters called, the builder gives a 1 by 1 grid with cell size 1 at the world
        /// origin.
        /// </summary>
        public class GridBuilder
        {
            private float _verticalOffset = 0.85f;
            private float _horizontalOffset = 0.5f;
            private int _gridWidth = 1;
            private int _gridHeight = 1;
            private int _cellSize = 1;
            private Vector3 _originPosition = Vector3.zero;
            private GameObject _cellPrefab;
            private Transform _cellParent;

            public GridBuilder GridWidth(int gridWidth)
            {
                _gridWidth = gridWidth;
                return this;
            }

            public GridBuilder GridHeight(int gridHeight)
            {
                _gridHeight = gridHeight;
                return this;
            }

            public GridBuilder CellSize(int cellSize)
            {
                _cellSize = cellSize;
                return this;
            }

            public GridBuilder OriginPosition(Vector3 originPosition)
            {
                _originPosition = originPosition;
                return this;
            }

            public GridBuilder VerticalOffset(float verticalOffset)
            {
                _verticalOffset = verticalOffset;
                return this;
            }

            public GridBuilder HorizontalOffset(float horizontalOffset)
            {
                _horizontalOffset = horizontalOffset;
                return this;
            }

            public GridBuilder CellPrefab(GameObject cellPrefab, Transform cellParent)
            {
                _cellPrefab = cellPrefab;
                _cellParent = cellParent;
                return this;
            }

            /// <summary>
            /// Copies every setting before filling cells, so the factory can already call
            /// GetWorldPosition on the grid it receives.
            /// </summary>
            public GridHexXZ<TGridObject> build(
                Func<GridHexXZ<TGridObject>, int, int, GameObject, Transform, TGridObject> createGridObject)
            {
                var grid = new GridHexXZ<TGridObject>();

                grid._verticalOffset = _verticalOffset;
                grid._horizontalOffset = _horizontalOffset;
                grid._gridWidth = _gridWidth;
                grid._gridHeight = _gridHeight;
                grid._cellSize = _cellSize;
                grid._originPosition = _originPosition;
                grid._cellParent = _cellParent;
                grid._cellPrefab = _cellPrefab;

                grid._gridArray = new TGridObject[grid._gridWidth, grid._gridHeight];

                grid.SetAllGridValues(createGridObject);

                return grid;
            }
        }

        #endregion
    }
}
