using System.Collections.Generic;
using System.IO;
using System.Linq;
using _PulseParticalDesigner.Scripts.Grid;
using _PulseParticalDesigner.Scripts.JSON;
using _PulseParticalDesigner.Scripts.UI;
using Michsky.UI.ModernUIPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WeldeRen.Scripts.Grid;
using UnityEngine;
using Cinemachine;
using WeldeRen.Scripts.Music;

namespace _PulseParticalDesigner.Scripts.Particless
{
    /// <summary>
    /// Holds shared editor state read by the grid, UI and export code; the static instance is set
    /// in Awake.
    /// </summary>
    public class ParticleCreatorSettings : MonoBehaviour
    {
        public static ParticleCreatorSettings ParticleCreatorSettingsInstance;
        public CinemachineVirtualCamera orbitalCamera;

        #region Camera Settings

        [Header("Camera Settings")]
        public bool canCameraMove = true;
        public bool allowZoomOnCamera = true;
        public bool allowRotateOnCamera = true;

        #endregion

        #region Camera Clamp

        [Header("Clamps")]
        [SerializeField] private float minZoom = -15.12363f;
        [SerializeField] private float maxZoom = 57.98077f;

        #endregion

        #region Grid Settings

        [Header("Grid Settings")]
        [HideInInspector] public Vector3 gridSize;

        #endregion

        #region Movement Keys

        [Header("Hold Movement key Settings")]
        public float selectionSpeed = 1.0f;

        #endregion

        #region Music Settings

        [Header("Music Settings")]
        [SerializeField] private PulseClip changePositionSound;
        [SerializeField] private PulseClip changeParticleSound;

        #endregion

        #region Prefabs

        [Header("Game Prefabs")]
        public GameObject particleObjectPrefab;
        public GameObject cellTexturePrefab;
        public GameObject spriteUIPrefab;
        public GameObject frameUIPrefab;

        [Header("Particle Origin Point")]
        [SerializeField] private GameObject particleOriginPoint;

        #endregion

        #region Animation Speeds

        public float animationSpeed = 10.0f;
        public float scrollAnimationSpeed = 10.0f;
        public float rotateAnimationSpeed = 10.0f;
        [Header("Animation Speeds")]
        public float spriteRendGrowSpeed = 10.0f;

        #endregion

        #region UI Settings

        [HideInInspector] public int cellSize = 4;
        [HideInInspector] public Vector2 currentCursorPosition = Vector2.zero;
        [HideInInspector] public int currentFrame;
        [HideInInspector] public int currentLayer;
        [HideInInspector] public int highestFrameCount;

        #endregion

        #region Serialisation Variables

        [Header("Serialisation Variables")]
        [HideInInspector] public string animationName = "Test Animation";
        [HideInInspector] public Vector3 currentAnimationOriginPoint = Vector3.zero;
        [HideInInspector] public float spaceBetween = 0.1f;
        [HideInInspector] public int ticksBetweenFrame = 1;

        #endregion

        #region Loaded File Settings

        [Header("Loaded File Settings")]
        [HideInInspector] public bool isFileLoaded;

        #endregion

        private void Awake()
        {
            ParticleCreatorSettingsInstance = this;
        }

        private void Start()
        {
            //Create Export Folder if it doesnt already exist
            Directory.CreateDirectory(Application.persistentDataPath + "/ExportedAnimation");

            //Load all files and show in dropdown
            LoadAllSavedFilesIntoDropdown();
        }

        private void Update()
        {
            // The origin is stored in cell units and scaled by cellSize for the marker, e.g.
            // origin (2,1,3) with cellSize 4 sits at (8,4,12).
            particleOriginPoint.transform.position = currentAnimationOriginPoint * cellSize;
        }

        /// <summary>
        /// Create new does all the setup with the Inputs in Create New UI Canvas
        /// </summary>
        public void CreateNew()
        {
            //Parse all setup inputs into ints
            int gridHeight = int.Parse(UIController.UIControllerInstance.gridHeightInput.text);
            // All three fields must hold integers or int.Parse throws before any state changes.
            int gridWidth = int.Parse(UIController.UIControllerInstance.gridWidthInput.text);
            int gridLayers = int.Parse(UIController.UIControllerInstance.gridLayersInput.text);
            
            //Setup Grid size
            gridSize = new Vector3(gridHeight, gridLayers, gridWidth);
            
            //Setup animation name
            animationName = UIController.UIControllerInstance.animationNameInput.text;
            
            //Stupid code but works, if we dont swap windows we cannot interact with grid elements so lets quickly
            //change window while we create new grid so we can flip back after
            isFileLoaded = true;
            UIController.UIControllerInstance.LoadMainWindow();
            
            //If an earlier project left a grid, wipe its frames and cells as loading does
            if (PulseParticalGridManager.PulseParticalGridManagerInstance.ReturnGrid() != null)
            {
                for (int i = highestFrameCount, j = 0; j <= i; j++)
                {
                    PulseParticalGridManager.PulseParticalGridManagerInstance.DeleteFrame(0, true);
                }
                
                foreach (GridObject gridObject in PulseParticalGridManager.PulseParticalGridManagerInstance.ReturnGrid().ReturnAll())
                {
                    gridObject.WipeGridObject();
                }
            }
            
            //Create Clear Grid
            PulseParticalGridManager.PulseParticalGridManagerInstance.CreateClearGrid();
        }

        /// <summary>
        /// Load Existing does all the loading in sequence so that it doesnt brick the world on load
        /// </summary>
        public void LoadExisting()
        {
            //Lets Grab the specific CustomDropdown
            CustomDropdown existingProjectsDropdown = UIController.UIControllerInstance.existingProjectsDropdown;

            //Grab we the customdropdown
            string currentOption = existingProjectsDropdown.dropdownItems[existingProjectsDropdown.selectedItemIndex].itemName;

            //Make sure we arent loading if the current option is no existing projects
            if (currentOption.Equals("No Existing Projects")) return;

            //Lets set isFileLoaded to true, this is so we dont try and update anything in
            //particle creator settings while nothing is setup
            isFileLoaded = true;
            animationName = currentOption;
            
            using (StreamReader streamReader = new StreamReader(
                       $"{Application.persistentDataPath}/ExportedAnimation/{currentOption}.json"))
            {
                //Grab all text from stream
                string text = streamReader.ReadToEnd();

                //Grab Json so we can lookup tags and reapply the textures
                JObject jObject = (JObject)JsonConvert.DeserializeObject<Dictionary<string, object>>(text)[currentOption];

                //Setup the Grid Size
                string[] gridSizeSplit = ((string)jObject["gridSize"]).Split(":");
                // Reads the x:y:z string written by AnimationJSON; a value written with a decimal,
                // e.g. "20.5", would fail int.Parse.
                gridSize = new Vector3(int.Parse(gridSizeSplit[0]), int.Parse(gridSizeSplit[1]), int.Parse(gridSizeSplit[2]));
                
                //If we already have a grid so we load multiple files, lets wipe the old data
                if (PulseParticalGridManager.PulseParticalGridManagerInstance.ReturnGrid() != null)
                {
                    //First delete the folders
                    for (int i = highestFrameCount, j = 0; j <= i; j++)
                    {
                        PulseParticalGridManager.PulseParticalGridManagerInstance.DeleteFrame(0, true);
                    }
                    
                    //Now delete em anyway
                    foreach (GridObject gridObject in PulseParticalGridManager.PulseParticalGridManagerInstance.ReturnGrid().ReturnAll())
                    {
                        // Destroying the cell object also destroys the particle objects parented
                        // under it.
                        gridObject.WipeGridObject();
                    }
                }


                //Create the new Grid
                PulseParticalGridManager.PulseParticalGridManagerInstance.CreateClearGrid();

                //Stupid part of tech again, delete first frame
                PulseParticalGridManager.PulseParticalGridManagerInstance.DeleteFrame(0, false);
                
                //Now Grab a copy our grid
                GridXZ<GridObject> grid = PulseParticalGridManager.PulseParticalGridManagerInstance.ReturnGrid();
                
                //Setup the starting point for the animation
                string[] originSplit = ((string)jObject["currentAnimationOriginPoint"]).Split(":");
                currentCursorPosition = Vector2.zero;
                // Origin x, y and z come from the file; y is the layer.
                currentAnimationOriginPoint = new Vector3(int.Parse(originSplit[0]), int.Parse(originSplit[1]), int.Parse(originSplit[2]));
                
                //Lets setup the higest frame count
                highestFrameCount = (int)jObject["highestFrameCount"];
                
                //Setup the space between value
                spaceBetween = (float)jObject["spaceBetween"];
                //Setup the ticks between frame value
                ticksBetweenFrame = (int)jObject["ticksBetweenFrame"];

                //Fill in gridobjects
                foreach (JToken animationGridObject in (JArray)jObject["animationObjects"])
                {
                    //Grab the x & z value from the loaded data
                    int x = (int)animationGridObject["x"];
                    int z = (int)animationGridObject["z"];
                    
                    //Grab the gridobject from the grid
                    GridObject gridObject = grid.GetGridObject(x, z);
                    
                    //Overwrite the Grid Object With loaded data
                    gridObject.OverwriteGridObject((JObject)animationGridObject, currentLayer, cellSize);
                }

                //Manage the creation and destroy of the frames in the new grid
                for (int l = 0; l <= highestFrameCount; l++)
                {
                    PulseParticalGridManager.PulseParticalGridManagerInstance.CreateFrame(l);
                }
                
                //Select the starting frame
                PulseParticalGridManager.PulseParticalGridManagerInstance.SelectFrame(0);
                
                //Setup the UI Element Change
                UIController.UIControllerInstance.LoadMainWindow();
            }
        }

        /// <summary>
        /// Set origin point based on currenly selected cell and currently selected layer
        /// </summary>
        public void SetCurrentAnimationOriginPoint()
        {
            // Cursor y is the grid z axis and the current layer becomes the origin height.
            currentAnimationOriginPoint = new Vector3(currentCursorPosition.x, currentLayer, currentCursorPosition.y);
        }

        /// <summary>
        /// Export animation to Json Called from Unity Event
        /// </summary>
        public void ExportToJson()
        {
            //Create our Animation Json Class
            AnimationJSON animationJSON = new AnimationJSON(PulseParticalGridManager.PulseParticalGridManagerInstance.ReturnGrid(), currentAnimationOriginPoint, highestFrameCount, spaceBetween, ticksBetweenFrame);
            
            //Build the export path
            string animationJSONPath =
                Application.persistentDataPath + $"/ExportedAnimation/{animationName}.json";
            
            //Serialise animationJSON into a string so we can write to file
            string animationJSONString = JsonConvert.SerializeObject(animationJSON.Serialise(animationName));
            
            //Write to Json
            File.WriteAllText(animationJSONPath, animationJSONString);
            
            //Open Folder for Easy Access
            Application.OpenURL(Application.persistentDataPath + $"/ExportedAnimation");
        }

        public void PlayChangePosition()
        {
            PulseMusicPlayer.PlayMusicClip(changePositionSound);
        }

        public void PlayChangeParticle()
        {
            PulseMusicPlayer.PlayMusicClip(changeParticleSound);
        }

        /// <summary>
        /// This subroutine atomises all the names of each saved file into the existing projects dropdown
        /// </summary>
        private void LoadAllSavedFilesIntoDropdown()
        {
            //Grab the names of all saved json files
            string[] allExistingAnimations = new DirectoryInfo(Application.persistentDataPath + "/ExportedAnimation")
                .GetFiles("*.json")
                .Select(f => f.Name).ToArray();

            //Clear SubRoutine Wipes all previously created buttons
            UIController.UIControllerInstance.existingProjectsDropdown.dropdownItems.Clear();

            //Make sure there is an output, if not lets throw with a single button no existing projects
            if (allExistingAnimations.Length == 0)
            {
                // The placeholder text must match the check in LoadExisting exactly.
                UIController.UIControllerInstance.existingProjectsDropdown.CreateNewItem("No Existing Projects", null);
            }
            else
            {
                //Loop the project names
                foreach (string animationFileName in allExistingAnimations)
                {
                    UIController.UIControllerInstance.existingProjectsDropdown
                        .CreateNewItem(animationFileName.Replace(".json", ""), null);
                }
            }
            
            //Setup the dropdown again, very important
            UIController.UIControllerInstance.existingProjectsDropdown.SetupDropdown();
        }
    }
}
