/*
 * Turns one particle object into a two-entry dictionary for export: a fixed class-type tag and its
 * current particle's enum name, which loading turns back with Enum.Parse.
 */
using System.Collections.Generic;
using _PulseParticalDesigner.Scripts.Grid;

namespace _PulseParticalDesigner.Scripts.JSON
{
    public class AnimationParticleObject
    {
        public Dictionary<string, object> Serialise(ParticleObject particleObject)
        {
            //Add to serializable dictionary
            return new Dictionary<string, object>
            {
                ["CLASS_TYPE"] = "com.welderen.pulseparticaldesigner.Configs.JSON.AnimationParticleObject",
                ["particles"] = particleObject.ReturnParticle().ToString()
            };
        }
    }
}
