/*
 * Palette button for one particle type: it shows that type's sprite and, when pressed, sends the
 * type to the grid manager.
 */
using _PulseParticalDesigner.Scripts.Enums;
using _PulseParticalDesigner.Scripts.Grid;
using UnityEngine;
using UnityEngine.UI;

namespace _PulseParticalDesigner.Scripts.UI
{
    [RequireComponent(typeof(Image))]
    public class SpriteUI : MonoBehaviour
    {
        private Particles particles;
        
        public void ToggleParticle(Particles particles)
        {
            this.particles = particles;
            // Sprites load from Resources by enum name, except the nothing value, which uses its
            // own nothing_ui image.
            GetComponent<Image>().sprite = particles == Particles.nothing ? Resources.Load<Sprite>("Images/Particles/Upscaled/nothing_ui") : Resources.Load<Sprite>($"Images/Particles/Upscaled/{particles}");
        }

        public void SetParticle()
        {
            PulseParticalGridManager.PulseParticalGridManagerInstance.SetParticle(particles);
        }
    }
}
