using System;
using System.Collections.Generic;
using UnityEngine;

namespace WeldeRen.Scripts.Grid
{
    /// <summary>
    /// Grid of width by height cells in the XZ plane. Cell (x,z) sits at origin + (x,0,z) * cellSize;
    /// the XZ twin of GridXY.
    /// </summary>
    public class GridXZ<TGridObject>
    {
        private readonly int _width;
        private readonly int _height;
        private readonly int _cellSize;
        private readonly Vector3 _originPosition;
        private readonly TGridObject[,] _gridArray;

        public GridXZ(int gridWidth, int gridHeight, int cellSize, Vector3 originPosition, Transform gridObjectParent, Func<GridXZ<TGridObject>, int, int, Transform, TGridObject> createGridObject)
        {
            _width = gridWidth;
            _height = gridHeight;
            _cellSize = cellSize;
            _originPosition = originPosition;

            _gridArray = new TGridObject[_width, _height];

            for (int x = 0; x < _gridArray.GetLength(0); x++)
            {
                for (int z = 0; z < _gridArray.GetLength(1); z++)
                {
                    _gridArray[x, z] = createGridObject(this, x, z, gridObjectParent);
                }
            }
        }

        public TGridObject GetGridObject(int x, int z)
        {
            // Out-of-range coordinates return default instead of throwing.
            return x < 0 || z < 0 || x >= _width || z >= _height ? default : _gridArray[x, z];
        }

        public Vector3 GetWorldPosition(int x, int z) => new Vector3(x, 0, z) * _cellSize + _originPosition;

        /// <summary>
        /// Every cell, x outer and z inner.
        /// </summary>
        public IEnumerable<TGridObject> ReturnAll()
        {
            foreach (TGridObject gridObject in _gridArray)
            {
                yield return gridObject;
            }
        }
    }
}
