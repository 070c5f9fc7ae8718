/*
 * Builds and drives the particle grid, with frames, cursor and layer all stored on the
 * ParticleCreatorSettings singleton. CreateClearGrid has to run first: it builds the GridXZ of
 * GridObjects, adds the first frame, resets the cursor and starts the repeating hold-movement
 * coroutine. Each Update reads single key clicks to move the cursor and calls MasterUpdate on
 * every cell. Frames are kept in two places, as FrameUI children under the frame menu and as
 * per-cell data, and the create, duplicate and delete methods update both along with
 * highestFrameCount. Every cursor change goes through DisplayCursorOnFrame, which clears the old
 * cell's selection, stores the new position, makes sure the layer exists, moves the camera and
 * refreshes every cell's selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _PulseParticalDesigner.Scripts.Camera;
using _PulseParticalDesigner.Scripts.UI;
using _PulseParticalDesigner.Scripts.Enums;
using _PulseParticalDesigner.Scripts.Particless;
using _PulseParticalDesigner.Scripts.PlayerInput;
using WeldeRen.Scripts.Gameobjectt;
using WeldeRen.Scripts.Grid;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _PulseParticalDesigner.Scripts.Grid
{
    public class PulseParticalGridManager : MonoBehaviour
    { 
        /// <summary>
        /// Assigned in Awake, so the last instance to wake is the one other classes reach.
        /// </summary>
        public static PulseParticalGridManager PulseParticalGridManagerInstance;

        /// <summary>
        /// Null until CreateClearGrid runs. Only DeleteFrame checks it; the other methods assume it
        /// exists.
        /// </summary>
        private GridXZ<GridObject> _gridXZ;
        
        [Header("Frame Menu")]
        [SerializeField] private Transform frameMenuTransform;
        
        private void Awake()
        {
            PulseParticalGridManagerInstance = this;
        }

        private void Update()
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }
            
            // False means only single clicks move the cursor here; held keys are handled at a
            // slower rate by HoldMoveLoop.
            HandleCameraControls(false);
            
            for (int x = 0; x < ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.x; x++)
            {
                for (int z = 0; z < ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.z; z++)
                {
                    _gridXZ.GetGridObject(x, z).MasterUpdate();
                }
            }
        }
        
        /// <summary>
        /// Restarts itself after each wait, so it keeps running indefinitely. Each CreateClearGrid
        /// call starts another chain alongside any already running.
        /// </summary>
        private IEnumerator HoldMoveLoop()
        {
            HandleCameraControls(true);
            // Repeats selectionSpeed times per second, e.g. 4 gives a 0.25 second wait.
            yield return new WaitForSeconds(1 / ParticleCreatorSettings.ParticleCreatorSettingsInstance.selectionSpeed);
            StartCoroutine(HoldMoveLoop());
        }

        public GridXZ<GridObject> ReturnGrid()
        {
            return _gridXZ;
        }
        
        public void CreateClearGrid()
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }
            
            // The x and z sizes are cast to int. The lambda builds each GridObject from the grid,
            // its coordinates and this transform as parent.
            _gridXZ = new GridXZ<GridObject>((int)ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.x, (int)ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.z, ParticleCreatorSettings.ParticleCreatorSettingsInstance.cellSize, Vector3.zero, transform, 
                    (GridXZ<GridObject> grid, int x, int z, Transform t) => new GridObject(grid, x, z, t));
            
            // Adds the FrameUI for the current frame and raises highestFrameCount if that frame is
            // higher.
            CreateFrame(ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentFrame);
            // A new grid starts the cursor on its first cell and layer, which every grid has.
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition = Vector2.zero;
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer = 0;
            // Override is true because the reset position may equal the stored one, yet the new
            // grid still needs the cursor shown.
            DisplayCursorOnFrame(ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition, ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer, true);
            StartCoroutine(HoldMoveLoop());
        }

        public void SetParticle(Particles particles)
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }
            
            // Makes sure the cursor cell has data for the current layer and frame before the
            // particle is written into it.
            CreateLayerObject();
            
            Vector2 currentCursorPosition = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition;
            // The cursor's y component holds the grid z index.
            _gridXZ.GetGridObject((int)currentCursorPosition.x, (int)currentCursorPosition.y).SetParticle(particles);
        }

        public void SetViewToOriginPoint()
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }

            Vector3 originPoint = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentAnimationOriginPoint;
            // The origin point stores layer in y; for example (3, 1, 5) selects cell (3, 5) on
            // layer 1.
            DisplayCursorOnFrame(new Vector2(originPoint.x, originPoint.z), (int)originPoint.y, true);
        }

        public void CreateFrame()
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }

            // For example, if the highest frame is 4, frame 5 is added and becomes current.
            CreateFrame(ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount + 1);
            DisplayCursorOnFrame(ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition, ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer, true);
        }
        
        public void SelectFrame(int frameNumber)
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }

            // No range check is made here; frameNumber is stored as given.
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentFrame = frameNumber;
            DisplayCursorOnFrame(ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition, ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer, true);
        }

        public void DuplicateFrame(int frameNumber)
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }
            
            int newFrameNumber = ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount + 1;
            // CreateFrame also makes the new frame current, so the copied data appears after the
            // redraw below.
            CreateFrame(newFrameNumber);
            
            for (int x = 0; x < ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.x; x++)
            {
                for (int z = 0; z < ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.z; z++)
                {
                    // Copies each cell's data from the source frame into the new frame number.
                    _gridXZ.GetGridObject(x, z).DuplicateFrame(frameNumber, newFrameNumber);
                }
            }
            
            DisplayCursorOnFrame(ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition, ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer, true);
        }

        public void DeleteFrame(int frameNumber, bool fillGap)
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded || _gridXZ == null)
            {
                return;
            }

            if (!fillGap)
            {
                // Without gap filling, later frame numbers keep their values, so the counter drops
                // by one only when the highest frame goes.
                DestroyImmediate(frameMenuTransform.GetChild(frameNumber).gameObject);

                foreach (GridObject gridObject in _gridXZ.ReturnAll())
                {
                    gridObject.DeleteFrame(frameNumber);
                }

                // For example, with the highest at 5, deleting 5 drops it to 4, while deleting 3
                // leaves it at 5.
                if (frameNumber == ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount)
                {
                    ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount =
                        Math.Max(0, ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount - 1);
                }
                return;
            }
            else
            {
                DestroyImmediate(frameMenuTransform.GetChild(frameNumber).gameObject);
                
                // CreateFrame keeps the menu's last child after every frame, so this loop stops
                // before it. Because DestroyImmediate already shifted the later frames down, each
                // one is renumbered to its new index.
                for (int frameID = frameNumber; frameID < frameMenuTransform.childCount - 1; frameID++)
                {
                    frameMenuTransform.GetChild(frameID).GetComponent<FrameUI>().SetID(frameID);
                }
                
                // Shifts frames down one: each frame x is cleared and then refilled from x + 1.
                // For example, deleting 1 with highest 3 makes frame 1 take frame 2's data and
                // frame 2 take frame 3's.
                for (int x = frameNumber; x <= ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount; x++)
                {
                    foreach (GridObject grid in _gridXZ.ReturnAll())
                    {
                        grid.DeleteFrame(x);
                    }

                    foreach (GridObject grid in _gridXZ.ReturnAll())
                    {
                        grid.DuplicateFrame(x + 1, x);
                    }
                }

                ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount =
                    Math.Max(0, ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount - 1);
                
                // After a gap-filling delete, the current frame moves to the new highest frame.
                ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentFrame =
                    ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount;
            }
            
            DisplayCursorOnFrame(ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition, ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer, true);
        }

        public void DropdownToggleParticle()
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }
            
            for (int x = 0; x < ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.x; x++)
            {
                for (int z = 0; z < ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.z; z++)
                {
                    _gridXZ.GetGridObject(x, z).DropdownToggleParticle();
                }
            }
            
            // Reapplies selection on every cell so the cursor and its state match the new dropdown
            // option.
            UpdateLayerSelection(ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition, ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer);
        }

        /// <summary>
        /// Also used for the first frame by CreateClearGrid; it skips the file-loaded check.
        /// </summary>
        public void CreateFrame(int newFrameNumber)
        {
            GameObject frameUIPrefab = ParticleCreatorSettings.ParticleCreatorSettingsInstance.frameUIPrefab;
            GameObject newFrameGameObject = CustomInstantiate.SpawnGameObject()
                .Position(Vector3.zero)
                .Parent(frameMenuTransform)
                .Scale(frameUIPrefab.transform.localScale)
                .Name($"{newFrameNumber}")
                .Spawn(frameUIPrefab);
            
            newFrameGameObject.GetComponent<FrameUI>().SetID(newFrameNumber);
            // For example, a frame spawned as the last child at index n moves to n - 1, so the
            // existing last child stays last.
            newFrameGameObject.transform.SetSiblingIndex(newFrameGameObject.transform.GetSiblingIndex() - 1);
            
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentFrame = newFrameNumber;
            if (newFrameNumber > ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount)
            {
                ParticleCreatorSettings.ParticleCreatorSettingsInstance.highestFrameCount = newFrameNumber;
            }
        }

        /// <summary>
        /// Comparisons truncate to int, so for example (2.0, 3) and (2.4, 3) count as the same
        /// cell.
        /// </summary>
        private bool HasCursorMoved(Vector2 newPosition, int newLayer, bool overrideCheck)
        {
            if (overrideCheck)
            {
                return true;
            }
            
            if ((int) newPosition.x != (int) ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition.x ||
                (int) newPosition.y != (int) ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition.y)
            {
                return true;
            }

            return ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer != newLayer;
        }
        
        private void CreateLayerObject()
        {
            Vector2 currentCursorPosition = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition;
            int currentLayer = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer;
            int currentFrame = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentFrame;
            int cellSize = ParticleCreatorSettings.ParticleCreatorSettingsInstance.cellSize;

            // cellSize is passed through so the cell can build its layer objects at grid scale.
            _gridXZ.GetGridObject((int)currentCursorPosition.x, (int)currentCursorPosition.y).CreateLayersForFrame(currentLayer, currentFrame, cellSize);
        }

        private void HandleCameraControls(bool handleHold)
        {
            // Ignores input while the pointer is over UI, so UI clicks do not move the cursor.
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.canCameraMove || 
                EventSystem.current.IsPointerOverGameObject() ||
                !ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }

            // Held keys count only when HoldMoveLoop passes true, so a held key repeats at the
            // selectionSpeed rate rather than every frame.
            bool isClickingUp = CustomPlayerInput.CustomPlayerInputInstance.wClick ||
                                (handleHold && CustomPlayerInput.CustomPlayerInputInstance.wHold);
            bool isClickingRight = CustomPlayerInput.CustomPlayerInputInstance.dClick ||
                                   (handleHold && CustomPlayerInput.CustomPlayerInputInstance.dHold);
            bool isClickingDown = CustomPlayerInput.CustomPlayerInputInstance.sClick ||
                                  (handleHold && CustomPlayerInput.CustomPlayerInputInstance.sHold);
            bool isClickingLeft = CustomPlayerInput.CustomPlayerInputInstance.aClick ||
                                  (handleHold && CustomPlayerInput.CustomPlayerInputInstance.aHold);
            
            Vector2 cameraMoveOffset = CameraController.CameraControllerInstance.ReturnMoveOffset(isClickingUp, isClickingRight, isClickingDown, isClickingLeft);
            Vector2 newCursorPosition = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition + cameraMoveOffset;
            // Clamps into the grid; for example, with gridSize.x of 10, 9 + 1 becomes 9 and -1
            // becomes 0.
            newCursorPosition.x = Math.Max(0, Math.Min(newCursorPosition.x, ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.x - 1));
            newCursorPosition.y = Math.Max(0, Math.Min(newCursorPosition.y, ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.z - 1));

            int newLayer = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer;
            
            // Up wins if both keys are clicked. For example, with gridSize.y of 4, layer 3 stays
            // at 3 when moving up.
            if (CustomPlayerInput.CustomPlayerInputInstance.upClick)
            {
                newLayer = Math.Max(0, Math.Min(ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer + 1, (int)ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.y - 1));
            }
            else if (CustomPlayerInput.CustomPlayerInputInstance.downClick)
            {
                newLayer = Math.Max(0, Math.Min(ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer - 1, (int)ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.y - 1));
            }

            DisplayCursorOnFrame(newCursorPosition, newLayer, false);
        }

        private void DisplayCursorOnFrame(Vector2 newCursorPosition, int newLayer, bool overrideCheck)
        {
            // Returning here avoids replaying the sound and redrawing on every Update when nothing
            // changed.
            if (!HasCursorMoved(newCursorPosition, newLayer, overrideCheck))
            {
                return;
            }
            
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.PlayChangePosition();
            
            Vector2 currentCursorPosition = ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition;
            // This has to run before the stored cursor position is overwritten, since it reads
            // that position.
            _gridXZ.GetGridObject((int) currentCursorPosition.x, (int) currentCursorPosition.y).TurnOffLastSelection();
            
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentLayer = newLayer;
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentCursorPosition = newCursorPosition; 
            
            CreateLayerObject();
            // The camera follows the new cell's world position, offset by its layer and cellSize.
            CameraController.CameraControllerInstance.UpdateFollowPosition(_gridXZ.GetWorldPosition((int)newCursorPosition.x, (int)newCursorPosition.y), newLayer, ParticleCreatorSettings.ParticleCreatorSettingsInstance.cellSize);
            UpdateLayerSelection(newCursorPosition, newLayer);
        }

        private void UpdateLayerSelection(Vector2 newCursorPosition, int newLayer)
        {
            for (int x = 0; x < ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.x; x++)
            {
                for (int z = 0; z < ParticleCreatorSettings.ParticleCreatorSettingsInstance.gridSize.z; z++)
                {
                    GridObject grid = _gridXZ.GetGridObject(x, z);

                    bool hasNextSelection = x == (int) newCursorPosition.x && z == (int) newCursorPosition.y;
                    // Every cell is updated with the current frame, and only the cell under the
                    // cursor gets true.
                    grid.TurnOnNextSelection(newLayer, ParticleCreatorSettings.ParticleCreatorSettingsInstance.currentFrame, hasNextSelection);
                }
            }
        }
    }
}
