using System.Collections.Generic;
using _PulseParticalDesigner.Scripts.Grid;
using _PulseParticalDesigner.Scripts.Particless;

namespace _PulseParticalDesigner.Scripts.JSON
{
    /// <summary>
    /// Serialisable view of one grid cell; the parameterless constructor leaves particleObjects
    /// null, so Serialise would throw on such an instance.
    /// </summary>
    public class AnimationGridObject
    {
        /// <summary>
        /// CLASS_TYPE is used to identify which serialisable class type belongs to each object
        /// "CLASS_TYPE": "com.welderen.pulseparticaldesigner.Configs.JSON.AnimationGridObject",
        ///
        /// "x": 1,
        /// "z": 1
        /// particleObjects
        /// </summary>
        private Dictionary<string, ParticleObject> particleObjects;
        private int x;
        private int z;

        public AnimationGridObject()
        {
            
        }
        
        public AnimationGridObject(GridObject gridObject)
        {
            // Keeps a reference to the cell's live dictionary, so the snapshot is only stable if
            // Serialise runs before further edits.
            particleObjects = gridObject.ReturnAll();
            x = gridObject.X();
            z = gridObject.Z();
        }
        
        public Dictionary<string, object> Serialise()
        {
            Dictionary<string, object> serializableDictionary = new Dictionary<string, object>();
            
            //Set Class Type
            serializableDictionary["CLASS_TYPE"] =
                "com.welderen.pulseparticaldesigner.Configs.JSON.AnimationGridObject";
            
            //Set Object Position
            serializableDictionary["x"] = x;
            serializableDictionary["z"] = z;
            
            //Lets setup up our list
            Dictionary<string, object> serializeableParticleObjects = new Dictionary<string, object>();
            
            //Start looping the particle objects
            foreach (string key in particleObjects.Keys)
            {
                //Get our dictionary items, do both so we can see in Json whats going on,
                //slightly redundant but I want to be able to see it and extend it if I ever need to
                serializeableParticleObjects[key] =
                    new AnimationParticleObject().Serialise(particleObjects[key]);
            }
            
            //Add it to our dictionary
            serializableDictionary["particleObjects"] = serializeableParticleObjects;
            
            return serializableDictionary;
        }
    }
}
