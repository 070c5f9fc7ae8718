/*
 * Holds a fixed width-by-height array of cells on the XY plane and maps between cell indices and
 * world positions using a cell size and an origin. The constructor fills every cell through the
 * caller's factory, passing it the grid itself, the indices, the prefab, the parent and the
 * material flag, so a cell object can look back into the grid. World-position reads and writes
 * convert through GetXY first, and indices outside the grid are ignored rather than thrown.
 */
using System;
using UnityEngine;

namespace WeldeRen.Scripts.Grid
{
    public class GridXY<TGridObject>
    {
        private readonly int _width;
        private readonly int _height;
        private readonly float _cellSize;
        private readonly Vector3 _originPosition;
        private readonly TGridObject[,] _gridArray;

        public GridXY(int gridWidth, int gridHeight, float cellSize, Vector3 originPosition, GameObject cellTexturePrefab, Transform textureParent, bool changeGridMaterialOnBuild, Func<GridXY<TGridObject>, int, int, GameObject, Transform, bool, TGridObject> createGridObject)
        {
            _width = gridWidth;
            _height = gridHeight;
            _cellSize = cellSize;
            _originPosition = originPosition;

            _gridArray = new TGridObject[_width, _height];

            for (int x = 0; x < _gridArray.GetLength(0); x++)
            {
                for (int y = 0; y < _gridArray.GetLength(1); y++)
                {
                    // The grid is handed to the factory before it is filled, column by column, so
                    // a factory that reads other cells sees default for those not yet created.
                    _gridArray[x, y] = createGridObject(this, x, y, cellTexturePrefab, textureParent, changeGridMaterialOnBuild);
                }
            }
        }
        
        public TGridObject GetGridObject(int x, int y)
        {
            // Out of range returns default(TGridObject), which is null for reference types.
            return x < 0 || y < 0 || x >= _width || y >= _height ? default : _gridArray[x, y];
        }
        
        public TGridObject GetGridObject(Vector3 worldPosition)
        {
            GetXY(worldPosition, out int x, out int y);
            return GetGridObject(x, y);
        }

        public int GetWidth() => _width;
        public int GetHeight() => _height;
        public float GetCellSize() => _cellSize;
        public Vector3 GetWorldPosition(int x, int y) => new Vector3(x, y) * _cellSize + _originPosition;

        public Vector3 ReturnGridWorldPosition(Vector3 worldMousePosition)
        {
            GetXY(worldMousePosition, out int x, out int y);
            return GetWorldPosition(x, y);
        }

        private void GetXY(Vector3 worldPosition, out int x, out int y)
        {
            // Rounds to the nearest index, so each index marks a cell's centre. With origin zero
            // and cell size 2, x 2.9 gives 1.45 and cell 1, while x 3.1 gives 1.55 and cell 2. Z
            // is ignored.
            x = Mathf.RoundToInt((worldPosition - _originPosition).x / _cellSize);
            y = Mathf.RoundToInt((worldPosition - _originPosition).y / _cellSize);
        }

        public void SetGridObject(int x, int y, TGridObject value)
        {
            // Writes outside the grid are silently dropped.
            if (x >= 0 && y >= 0 && x < _width && y < _height)
            {
                _gridArray[x, y] = value;
            }
        }

        public void SetGridObject(Vector3 worldPosition, TGridObject value)
        {
            GetXY(worldPosition, out int x, out int y);
            SetGridObject(x, y, value);
        }
    }
}
