/*
 * Drives the editor's menus and properties panel through a static instance set in Awake. Start
 * fills the fields with defaults, spawns one palette button per particle enum value and opens the
 * first menu, which clears the loaded flag. While a project is loaded, Update copies cursor, frame
 * and layer from the settings into their text fields and copies typed spacing and tick values back
 * into the settings. LoadMainWindow swaps panels and refreshes those two fields from the settings,
 * so loaded values are shown before Update reads them back.
 */
using System.Globalization;
using Michsky.UI.ModernUIPack;
using WeldeRen.Scripts.Gameobjectt;
using TMPro;
using UnityEngine;
using _PulseParticalDesigner.Scripts.Enums;
using _PulseParticalDesigner.Scripts.Particless;

namespace _PulseParticalDesigner.Scripts.UI
{
    public class UIController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; other components, such as the settings class when creating or loading,
        /// reach the UI only through this.
        /// </summary>
        public static UIController UIControllerInstance;
        
        [Header("Main Menu")]
        public GameObject loadNewMenu;
        public GameObject createNewMenu;
        public GameObject mainGameUI;
        
        [Header("Create New & Load UI")]
        public TMP_InputField animationNameInput;
        public TMP_InputField gridHeightInput;
        public TMP_InputField gridWidthInput;
        public TMP_InputField gridLayersInput;
        public CustomDropdown existingProjectsDropdown;
        
        [Header("Properties Menu")]
        [SerializeField] private TMP_InputField currentPositionInputField;
        [SerializeField] private TMP_InputField currentFrameInputField;
        [SerializeField] private TMP_InputField currentLayerInputField;
        [SerializeField] private TMP_InputField spaceBetweenTilesInputField;
        [SerializeField] private TMP_InputField ticksBetweenFrameInputField;
        [SerializeField] private CustomDropdown customDropdown;

        [Header("Particle Menu")]
        [SerializeField] private Transform particleMenuParent;
        
        [Header("Sprite Menu")]
        [SerializeField] private SliderManager spriteSizeScaleBar;

        #region Unity Methods

        private void Awake()
        {
            UIControllerInstance = this;
        }

        private void Start()
        {
            //Grab current Defaults for already set UI
            float spaceBetween = ParticleCreatorSettings.ParticleCreatorSettingsInstance.spaceBetween;
            // The settings instance is set in its own Awake, which Unity runs before any Start for
            // objects present at load, so it is ready here.
            int ticksBetweenFrame = ParticleCreatorSettings.ParticleCreatorSettingsInstance.ticksBetweenFrame;
            
            //Set default values for fields so it doesnt show as empty field
            currentPositionInputField.text = "0 : 0";
            currentFrameInputField.text = "0";
            currentLayerInputField.text = "0";
            // Written with the invariant culture so Update's invariant parse reads it back; a
            // comma culture would write 0,1, which that parse rejects.
            spaceBetweenTilesInputField.text = spaceBetween.ToString(CultureInfo.InvariantCulture);
            ticksBetweenFrameInputField.text = $"{ticksBetweenFrame}";

            //Setup Particle Menu
            foreach (Particles particle in System.Enum.GetValues(typeof(Particles)))
            {
                // One button per enum value in enum order, each given its particle so pressing it
                // sends that type.
                CustomInstantiate.SpawnGameObject()
                    .Position(Vector3.zero)
                    .Parent(particleMenuParent)
                    .Scale(ParticleCreatorSettings.ParticleCreatorSettingsInstance.spriteUIPrefab.transform.localScale)
                    .Name(particle.ToString())
                    .Spawn(ParticleCreatorSettings.ParticleCreatorSettingsInstance.spriteUIPrefab)
                    .GetComponent<SpriteUI>()
                    .ToggleParticle(particle);
            }
            
            //Set to first menu
            LoadFirstMenu();
        }

        private void Update()
        {
            //Don't update any connected buttons etc if no project is loaded
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded) return;
            
            Vector2 currentCursorPosition = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition;
            int currentFrame = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentFrame;
            int currentLayer = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer;
            
            // These three fields are overwritten every frame, so anything typed into them does not
            // last; the settings hold the real values.
            currentPositionInputField.text = $"{currentCursorPosition.x} : {currentCursorPosition.y}";
            currentFrameInputField.text = $"{currentFrame}";
            currentLayerInputField.text = $"{currentLayer}";
            // Parsed every frame from the text fields, with a decimal point whatever the culture; a
            // blank or non-numeric entry leaves its setting as it was.
            if (float.TryParse(spaceBetweenTilesInputField.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float spaceBetween))
            {
                ParticleCreatorSettings.ParticleCreatorSettingsInstance.spaceBetween = spaceBetween;
            }
            // Parsed with the current culture, unlike the spacing value above.
            if (int.TryParse(ticksBetweenFrameInputField.text, out int ticksBetweenFrame))
            {
                ParticleCreatorSettings.ParticleCreatorSettingsInstance.ticksBetweenFrame = ticksBetweenFrame;
            }
        }

        #endregion

        public string ReturnCustomDropdownCurrentOption()
        {
            // Throws if the dropdown is empty or its selected index is out of range.
            return customDropdown.dropdownItems[customDropdown.selectedItemIndex].itemName;
        }

        public float ReturnSpriteSize()
        {
            return spriteSizeScaleBar.mainSlider.value;
        }

        public void LoadFirstMenu()
        {
            // With the flag false, Update stops syncing fields until creating or loading a project
            // sets it back to true.
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded = false;
            loadNewMenu.SetActive(true);
            createNewMenu.SetActive(false);
            mainGameUI.SetActive(false);
        }

        public void CreateNew()
        {
            loadNewMenu.SetActive(false);
            // Only the two menus swap; the main UI keeps whatever state it had.
            createNewMenu.SetActive(true);
        }

        public void LoadMainWindow()
        {
            loadNewMenu.SetActive(false);
            createNewMenu.SetActive(false);
            mainGameUI.SetActive(true);
            // Refreshed here because Update parses these fields back every frame; with stale text,
            // a just-loaded spacing or tick count would be overwritten.
            spaceBetweenTilesInputField.text = ParticleCreatorSettings.ParticleCreatorSettingsInstance.spaceBetween.ToString(CultureInfo.InvariantCulture);
            ticksBetweenFrameInputField.text = $"{ParticleCreatorSettings.ParticleCreatorSettingsInstance.ticksBetweenFrame}";
        }
    }
}
