using System.Collections.Generic;
using _PulseParticalDesigner.Scripts.Grid;
using _PulseParticalDesigner.Scripts.Particless;
using WeldeRen.Scripts.Grid;
using UnityEngine;

namespace _PulseParticalDesigner.Scripts.JSON
{
    /// <summary>
    /// Builds the export dictionary for one animation; gridSize comes from the settings singleton
    /// rather than the passed grid.
    /// </summary>
    public class AnimationJSON
    {
        private Dictionary<string, object> serializableDictionary = new Dictionary<string, object>();

        public AnimationJSON(GridXZ<GridObject> gridXZ, Vector3 currentAnimationOriginPoint, int highestFrameCount, float spaceBetween, int ticksBetweenFrame)
        {
            //Set OriginPoint
            serializableDictionary["currentAnimationOriginPoint"] =
                $"{currentAnimationOriginPoint.x}:{currentAnimationOriginPoint.y}:{currentAnimationOriginPoint.z}";

            //Set Highestframe Count
            serializableDictionary["highestFrameCount"] = highestFrameCount;
            
            //Setup the space between value
            serializableDictionary["spaceBetween"] = spaceBetween;
            // Both timing values are written as numbers and read back with numeric casts.
            serializableDictionary["ticksBetweenFrame"] = ticksBetweenFrame;

            //Setup Grid Size
            Vector3 gridSize = ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize;
            serializableDictionary["gridSize"] = $"{gridSize.x}:{gridSize.y}:{gridSize.z}";
            
            //Create a Serializable List
            List<Dictionary<string, object>> serializableGridObjects = new List<Dictionary<string, object>>();
            
            //Loop all the elements in the grid we have owned
            foreach (GridObject gridObject in gridXZ.ReturnAll())
            {
                //Create an AnimationGridObject (Serializable GridObject)
                AnimationGridObject animationGridObject = new AnimationGridObject(gridObject);

                //Add to our List for Serializable Grid Objects
                serializableGridObjects.Add(animationGridObject.Serialise());
            }
            
            //Add to our main dictionary
            serializableDictionary["animationObjects"] = serializableGridObjects;
        }

        /// <summary>
        /// Serialisable Dictionary
        ///
        /// "gridSize": "20:20:20",
        ///
        /// "currentAnimationOriginPoint": "10:10:10",
        ///
        /// "animationObjects": [][]
        /// </summary>
        /// <returns>Dictionary</returns>
        public Dictionary<string, object> Serialise(string animationName)
        {
            //Append all data to file
            return new Dictionary<string, object> { { animationName, serializableDictionary } };
        }
    }
}
