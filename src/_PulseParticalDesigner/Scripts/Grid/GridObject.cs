using System;
using System.Collections.Generic;
using _PulseParticalDesigner.Scripts.Enums;
using _PulseParticalDesigner.Scripts.Particless;
using _PulseParticalDesigner.Scripts.UI;
using Newtonsoft.Json.Linq;
using WeldeRen.Scripts.Gameobjectt;
using WeldeRen.Scripts.Grid;
using UnityEngine;

namespace _PulseParticalDesigner.Scripts.Grid
{
    /*
     Class so we are storing multiple objects across multiple layers & frames. I put this together using dictionaries 
     to make it more manageable in the future however, this means it is going to be very hard to visualy grab what 
     objects are created/destroyed each frame and each layer (nightmare)
     ...............................
     Updated to have an order for the dictionary above
    */
    public class GridObject
    {
        //These are both needed for the info we need on the grids
        private readonly GridXZ<GridObject> grid;
        private readonly int x;
        private readonly int z;
        
        //Lets store the gridObject so if we need to delete it we can wipe sprites held underneath too...

        private Dictionary<string, ParticleObject> particleObjects = new Dictionary<string, ParticleObject>();
        private GameObject cellGameObject;
        private Transform cellParent;
        private ParticleObject lastParticleObject;

        public GridObject(GridXZ<GridObject> grid, int x, int z, Transform cellParent)
        {
            //Fill local data with inputs
            this.grid = grid;
            this.x = x;
            this.z = z;
            
            //Grab our texture prefab and spawn it into the world
            GameObject cellPrefab = ParticleCreatorSettings.ParticleCreatorSettingsInstance.cellTexturePrefab;
            // The spawned cell object is the parent of all particle objects, so destroying it
            // removes them too.
            cellGameObject = CustomInstantiate.SpawnGameObject()
                .Position(grid.GetWorldPosition(x, z))
                .Parent(cellParent)
                .Scale(cellPrefab.transform.localScale)
                .Name($"{this.x}:{this.z}")
                .Spawn(cellPrefab);
            
            //Store the parent the cell was spawned under
            this.cellParent = cellParent;
        }


        /// <summary>
        /// Overwrite Grid Object When loading a project from file
        /// </summary>
        /// <param name="jObject"></param>
        /// <param name="currentLayer"></param>
        public void OverwriteGridObject(JObject jObject, int currentLayer, int cellSize)
        {
            //Loop the particle objects (layers)
            foreach (JProperty particleObjectJProperties in ((JObject)jObject["particleObjects"]).Properties())
            {
                //Grab name and value so we can spawn them at correct locations with correct data
                string key = particleObjectJProperties.Name;
                JObject value = (JObject)particleObjectJProperties.Value;

                //Setup the world position for the particle object (Layer)
                Vector3 worldPosition = grid.GetWorldPosition(x, z) + new Vector3(0.0f,  int.Parse(key.Split(":")[1]) * cellSize, 0.0f);
                
                //Spawn in a new Particle Object (Layer)
                ParticleObject particleObject = CustomInstantiate.SpawnGameObject()
                    .Position(worldPosition)
                    .Parent(cellGameObject.transform)
                    .Scale(Vector3.one)
                    .Name(key)
                    .Spawn(ParticleCreatorSettings.ParticleCreatorSettingsInstance.particleObjectPrefab)
                    .GetComponent<ParticleObject>();
                
                //Set the object data
                particleObject.ToggleData(key);
                
                //Toggle off the selected state
                particleObject.ToggleSelected(false);
                
                //Switch the texture on the current created object
                Particles particles = (Particles)Enum.Parse(typeof(Particles), (string)value["particles"]);
                particleObject.ToggleParticle(particles, false);

                //Store the Particle Object into the dictionary
                particleObjects[key] = particleObject;
            }
        }

        /// <summary>
        /// Return dictionary of particle objects for this particular grid object (Will be layers), will have frame counts, 
        /// each particle object == a layer
        /// </summary>
        /// <returns>Dictionary</returns>
        public Dictionary<string, ParticleObject> ReturnAll()
        {
            // Returns the live dictionary, not a copy; callers that change it change this cell.
            return particleObjects;
        }

        /// <summary>
        /// X
        /// </summary>
        /// <returns>int</returns>
        public int X()
        {
            return x;
        }

        /// <summary>
        /// Z
        /// </summary>
        /// <returns>int</returns>
        public int Z()
        {
            return z;
        }

        /// <summary>
        /// Call this at any point to destroy your grid object
        /// </summary>
        public void WipeGridObject()
        {
            // Only the scene object is destroyed; the dictionary still holds references to
            // destroyed objects.
            GameObject.Destroy(cellGameObject);
        }
        
        /// <summary>
        ///
        /// When a row of layers get duplicated for the next frame ex. You have the following layers in index 0 going top to bottom, 
        /// -3, Sparkle, FireLevelTwo, LightLevelThree, 0 and then you 
        /// create a new Frame, what this classes method will do is loop the particleobjects based on the height(Y) property of the grid 
        /// size and duplicate them into the new index in dictionary going top to bottom, ex.
        /// 1 -3, Sparkle, FireLevelTwo, LightLevelThree, 0
        /// Then it can be edited without affecting the old frame
        /// </summary>
        /// <param name="oldFrame"></param>
        /// <param name="newFrame"></param>
        public void DuplicateFrame(int oldFrame, int newFrame)
        {
            //Grab the size off the grid, we will use this to loop the dictionary object below 
            float gridSizeY = ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.y;
            
            //Loop the number of layers in (Y) grid objects height
            for (int i = 0; i < gridSizeY; i++)
            {
                //Grab the current key in old frame
                string oldFrameCurrentKey = $"{oldFrame}:{i}";
                
                //Make sure it is in the dictionary so we dont cause errors
                if (particleObjects.ContainsKey(oldFrameCurrentKey))
                {
                    //Create new key for the new frame so we can duplicate
                    string newFrameCurrentKey = $"{newFrame}:{i}";
                    
                    //Grab the current particle object
                    ParticleObject currentParticleObject = particleObjects[oldFrameCurrentKey];
                    
                    //Spawn in new Object
                    GameObject spawnedInParticleObjectGameObject = CustomInstantiate.SpawnGameObject()
                        .Position(currentParticleObject.transform.position)
                        .Parent(currentParticleObject.transform.parent)
                        .Scale(currentParticleObject.transform.localScale)
                        .Name(newFrameCurrentKey)
                        .Spawn(currentParticleObject.gameObject);
                    
                    //Add to the dictionary, this will over overwrite undo any errors as this is an override
                    particleObjects[newFrameCurrentKey] = spawnedInParticleObjectGameObject.GetComponent<ParticleObject>();
                    
                    //Update the object data
                    particleObjects[newFrameCurrentKey].ToggleData(i, newFrame);
                    
                    //Update it when its up and running to match the original
                    particleObjects[newFrameCurrentKey].ToggleParticle(currentParticleObject.ReturnParticle(), false);
                }
            }
        }

        /// <summary>
        /// When deleting a frame we need to store the frame number which will be used to fetch
        /// all dictionary entries with the same frame number to destroy them, these will be inceremented 
        /// index 2 and above which will of course will decrement these frame numbers ones to so we will need 
        /// to be able to look up the same object for up to whatever the grid size(Y) is for the height
        /// </summary>
        /// <param name="frameNumber"></param>
        public void DeleteFrame(int frameNumber)
        {
            //Grab the size off the grid, we will use this to loop the dictionary object below 
            float gridSizeY = ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.y;
            
            //Loop the number of layers in (Y) grid objects height
            for (int i = 0; i < gridSizeY; i++)
            {
                //Grab the current key in old frame
                string currentKey = $"{frameNumber}:{i}";
                
                //Make sure it is in the dictionary so we dont cause errors
                if (particleObjects.ContainsKey(currentKey))
                {
                    //Destroy the spawned in object
                    GameObject.Destroy(particleObjects[currentKey].gameObject);
                    
                    //Remove it from the dictionary
                    particleObjects.Remove(currentKey);
                }
            }
        }

        /// <summary>
        /// MasterUpdate loops every particle object (layer) and updates every sprite in the children of the particle objects for
        /// each object in every class respectively through a range of singal methods.
        /// </summary>
        public void MasterUpdate()
        {
            foreach (ParticleObject particleObject in particleObjects.Values)
            {
                particleObject.MasterUpdate();
            }
        }

        public void DropdownToggleParticle()
        {
            foreach (ParticleObject particleObject in particleObjects.Values)
            {
                particleObject.DropdownToggleParticle();
            }
        }

        /// <summary>
        /// Create an Object on different layers, will always be same xz place but newly created objects will spawn x units on Y based upon
        /// the cellsize height
        /// </summary>
        /// <param name="currentLayer"></param>
        /// <param name="currentFrame"></param>
        /// <param name="cellSize"></param>
        public void CreateLayersForFrame(int currentLayer, int currentFrame, int cellSize)
        {
            // Does nothing if this frame and layer already exist, so repeated calls keep existing
            // content.
            string key = $"{currentFrame}:{currentLayer}";

            //Make sure the key isnt already in the dictionary
            if (particleObjects.ContainsKey(key))
            {
                return;
            }

            //Setup the world position for the particle object (Layer)
            Vector3 worldPosition = grid.GetWorldPosition(x, z) + new Vector3(0.0f,  currentLayer * cellSize, 0.0f);
                
            //Spawn in a new Particle Object (Layer)
            ParticleObject particleObject = CustomInstantiate.SpawnGameObject()
                .Position(worldPosition)
                .Parent(cellGameObject.transform)
                .Scale(Vector3.one)
                .Name(key)
                .Spawn(ParticleCreatorSettings.ParticleCreatorSettingsInstance.particleObjectPrefab)
                .GetComponent<ParticleObject>();
                
            //Set the object data
            particleObject.ToggleData(currentLayer, currentFrame);
                
            //Toggle off the selected state
            particleObject.ToggleSelected(false);
                
            //Switch the texture on the current created object
            particleObject.ToggleParticle(Particles.nothing, false);

            //Store the Particle Object into the dictionary
            particleObjects[key] = particleObject;
        }

        /// <summary>
        /// Called from spritesui, this method triggers particle masterupdate off the last selection made
        /// </summary>
        /// <param name="particles"></param>
        public void SetParticle(Particles particles)
        {
            // Throws if no selection has been made on this cell yet.
            lastParticleObject.ToggleParticle(particles, true);
        }

        /// <summary>
        /// Turns off the selected state of the last selected particle object, if there is one
        /// </summary>
        public void TurnOffLastSelection()
        {
            if (lastParticleObject != null)
            {
                lastParticleObject.ToggleSelected(false);
            }
        }

        /// <summary>
        /// This method loops the key values of the dictionary for every particle object and then based on the current layer value, 
        /// we will set it active and inactive all other layers that need to be on the same frame number will be set to true but all 
        /// other ones will be hidden, this will make it easier for artists to see whats only lives on that layer
        /// </summary>
        /// <param name="currentLayer"></param>
        /// <param name="currentFrame"></param>
        /// <param name="selectionState"></param>
        public void TurnOnNextSelection(int currentLayer, int currentFrame, bool selectionState)
        {
            //Grab currently selected particle Object and store it so we can use the MasterUpdate in the SetParticle method
            string currentParticleObjectKey = $"{currentFrame}:{currentLayer}";
            // The current frame's layer becomes the target of SetParticle only if it exists.
            if (particleObjects.ContainsKey(currentParticleObjectKey))
            {
                ParticleObject particleObject = particleObjects[currentParticleObjectKey];
                particleObject.ToggleSelected(selectionState);
                particleObject.ToggleCurrentPreviousState(SpriteRendState.CURRENT);
                lastParticleObject = particleObject;
            }
            
            //Grab previous particle object, may or may not exist, but needs to change state if it does i.e a key of 0
            //wont exist, luckily i have already catered for this
            string previousParticleObjectKey = $"{currentFrame - 1}:{currentLayer}";
            if (particleObjects.ContainsKey(previousParticleObjectKey))
            {
                ParticleObject previousParticleObject = particleObjects[previousParticleObjectKey];
                previousParticleObject.ToggleCurrentPreviousState(SpriteRendState.PREVIOUS);
            }

            //Loop the particle objects and set other than current and previous to off
            for (int i = currentFrame - 2; i >= 0; i--)
            {
                string currentKey = $"{i}:{currentLayer}";
                if (particleObjects.ContainsKey(currentKey))
                {
                    particleObjects[currentKey].ToggleCurrentPreviousState(SpriteRendState.OFF);
                }
            }
            
            //Loop the particle objects and set other than current and previous to off
            for (int i = currentFrame + 1; i <= ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount; i++)
            {
                string currentKey = $"{i}:{currentLayer}";
                if (particleObjects.ContainsKey(currentKey))
                {
                    particleObjects[currentKey].ToggleCurrentPreviousState(SpriteRendState.OFF);
                }
            }
        }
    }
}
