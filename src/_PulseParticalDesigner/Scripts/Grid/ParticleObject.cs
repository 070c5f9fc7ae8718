/*
 * Shows one particle cell of the grid for a stored layer and frame. The cell's sprite is loaded
 * from Resources by the particle's enum name, and its game object stays active only while it has a
 * sprite or is selected. Each MasterUpdate call rescales the sprite to the size the UI reports,
 * except while a selection scale animation runs. Start subscribes to the animation controller's
 * scale event, and ScaleComplete ends that pause once this sprite's own transform finishes.
 * ToggleCurrentPreviousState redraws the cell as current, previous or hidden, using the option
 * chosen in the custom dropdown.
 */
using System;
using _PulseParticalDesigner.Scripts.UI;
using _PulseParticalDesigner.Scripts.Enums;
using _PulseParticalDesigner.Scripts.Particless;
using Newtonsoft.Json.Linq;
using WeldeRen.Scripts.Animations;
using UnityEngine;

namespace _PulseParticalDesigner.Scripts.Grid
{
    public class ParticleObject : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private GameObject selectionGameObject;
        [SerializeField] private Color normalColor;
        /// <summary>
        /// previousColor tints cells drawn in the PREVIOUS state; normalColor is used in every
        /// other branch.
        /// </summary>
        [SerializeField] private Color previousColor;
        
        private bool isSelected;
        [SerializeField] private Particles particles;
        /// <summary>
        /// Set by PlaySelectionAnimation and cleared by ScaleComplete; while true, MasterUpdate
        /// leaves the scale alone so it does not override the animation.
        /// </summary>
        private bool animationPlaying;

        private int layerNumber;
        private int frameNumber;

        private void Start()
        {
            // Every ParticleObject receives every scale completion, so ScaleComplete filters by
            // transform.
            AnimationController.Instance.UnityEventScale += ScaleComplete;
        }

        public void MasterUpdate()
        {
            if (spriteRenderer == null || animationPlaying)
            {
                return;
            }
            float newSpriteSize = UIController.UIControllerInstance.ReturnSpriteSize();
            spriteRenderer.transform.localScale = new Vector3(newSpriteSize, newSpriteSize, newSpriteSize);
        }

        public Particles ReturnParticle()
        {
            return particles;
        }
        
        public int ReturnLayer()
        {
            return layerNumber;
        }
        
        public int ReturnFrame()
        {
            return frameNumber;
        }
        
        /// <summary>
        /// Parse throws if "particles" is missing or is not a Particles member. No sound is played,
        /// and deselecting also settles visibility.
        /// </summary>
        public void ToggleData(JObject jObject, int layerNumber, int frameNumber)
        {
            this.layerNumber = layerNumber;
            this.frameNumber = frameNumber;
            
            string particleStr = (string) jObject["particles"];
            Particles particles = (Particles)Enum.Parse(typeof(Particles), particleStr);
            ToggleParticle(particles, false);
            
            ToggleSelected(false);
        }
        
        public void ToggleData(int layerNumber, int frameNumber)
        {
            this.layerNumber = layerNumber;
            this.frameNumber = frameNumber;
            ToggleGameObject();
        }
        
        /// <summary>
        /// Expects "layer:frame", for example "2:5" gives layer 2 and frame 5. A missing part or
        /// non-numeric text throws, and visibility is not touched.
        /// </summary>
        public void ToggleData(string storedData)
        {
            string[] dataArray = storedData.Split(":");
            layerNumber = int.Parse(dataArray[0]);
            frameNumber = int.Parse(dataArray[1]);
        }

        public void ScaleComplete(Transform transform)
        {
            // Completions for other animated transforms are ignored, so only this sprite's
            // animation re-enables MasterUpdate scaling.
            if (transform == null || spriteRenderer == null || transform != spriteRenderer.transform)
            {
                return;
            }

            animationPlaying = false;
        }

        public void ToggleSelected(bool isSelected)
        {
            this.isSelected = isSelected;
            selectionGameObject.SetActive(isSelected);
            ToggleGameObject();
        }

        /// <summary>
        /// Reapplies the stored particle without sound, reloading its sprite and replaying the grow
        /// animation.
        /// </summary>
        public void DropdownToggleParticle()
        {
            ToggleParticle(particles, false);
        }

        public void ToggleParticle(Particles particles, bool playSound)
        {
            this.particles = particles;
            // Off clears the sprite, so ToggleGameObject hides the cell unless it is selected.
            if (particles == Particles.Off)
            {
                spriteRenderer.sprite = null;
            }
            else
            {
                if (playSound)
                {
                    ParticleCreatorSettings.ParticleCreatorSettingsInstance.PlayChangeParticle();
                }
                // For example, a member named X loads "Images/Particles/Upscaled/X". If
                // Resources.Load finds nothing, the sprite is null and the cell counts as empty.
                spriteRenderer.sprite = Resources.Load<Sprite>("Images/Particles/Upscaled/" + particles.ToString());
                PlaySelectionAnimation();
            }
            
            ToggleGameObject();
        }

        public void ToggleCurrentPreviousState(SpriteRendState spriteRendState)
        {
            string disableOption = UIController.UIControllerInstance.ReturnCustomDropdownCurrentOption();
            // Any of these cases hides the drawing and resets color and order, whatever the state.
            if (disableOption.Equals("Off") || particles == Particles.Off || spriteRendState == SpriteRendState.NONE)
            {
                spriteRenderer.color = normalColor;
                spriteRenderer.sortingOrder = 0;
                spriteRenderer.sprite = null;
                ToggleGameObject();
                return;
            }

            // For example, "Previous Only" with CURRENT matches neither branch below and falls to
            // the final else, which clears the sprite.
            bool hasPrevious = disableOption.Equals("Previous & Current") || disableOption.Equals("Previous Only");
            bool hasCurrent = disableOption.Equals("Previous & Current") || disableOption.Equals("Current Only");

            if (spriteRendState == SpriteRendState.CURRENT && hasCurrent)
            {
                spriteRenderer.color = normalColor;
                spriteRenderer.sprite = Resources.Load<Sprite>("Images/Particles/Upscaled/" + particles.ToString());
                spriteRenderer.sortingOrder = 0;
            }
            else if (spriteRendState == SpriteRendState.PREVIOUS && hasPrevious)
            {
                spriteRenderer.color = previousColor;
                spriteRenderer.sprite = Resources.Load<Sprite>("Images/Particles/Upscaled/" + particles.ToString());
                // Sorting order 1 draws previous-state cells above current ones at 0.
                spriteRenderer.sortingOrder = 1;
            }
            else
            {
                spriteRenderer.color = normalColor;
                spriteRenderer.sprite = null;
                spriteRenderer.sortingOrder = 0;
            }
            ToggleGameObject();
        }

        private void PlaySelectionAnimation()
        {
            animationPlaying = true;
            AnimationController.AnimateTransform()
                .AnimationType(AnimationType.ScaleTargetToOrigin)
                .AnimationSpeed(ParticleCreatorSettings.ParticleCreatorSettingsInstance.spriteRendGrowSpeed)
                .Animate(spriteRenderer.transform, true);
        }
        
        /// <summary>
        /// Keeps a selected empty cell active so its selection marker stays visible.
        /// </summary>
        private void ToggleGameObject()
        {
            if (spriteRenderer.sprite == null && !isSelected)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
            }
        }
    }
}
