/*
 * Drives the particle designer end to end. Each test loads a scene, sends text commands such as
 * click, type, key, hold, select, scroll and drag to a Host that writes to a shared StringWriter,
 * and then checks scene objects, input field text, the playing audio clip and the shared
 * ParticleCreatorSettings. Commands reach the host only through Run, which fails the test whenever
 * anything printed so far contains "error". CreateNew builds on OpenDesigner, so most tests start
 * from a fresh grid with frame 000 and the cursor at 0:0. Tests that restart call Engine.Reset and
 * then Scenes.Register again before opening a scene.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using _PulseParticalDesigner.Scripts.Enums;
using _PulseParticalDesigner.Scripts.Grid;
using _PulseParticalDesigner.Scripts.Particless;
using _PulseParticalDesigner.Scripts.UI;
using Cinemachine;
using Example;
using Michsky.UI.ModernUIPack;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The designer's jobs, run through the scenes the start builds, with a player's commands.</summary>
    public class DesignerTests : World
    {
        /// <summary>
        /// Collects everything the host prints and is never cleared, so Run's error check covers
        /// the whole test, not just the latest batch.
        /// </summary>
        private readonly StringWriter screen = new();
        private readonly Host host;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own screen and host;
        /// registration comes before the host is built.
        /// </summary>
        public DesignerTests()
        {
            Scenes.Register();
            host = new Host(screen);
        }

        /// <summary>
        /// Evaluated on every use rather than cached, so after Engine.Reset a test reads whichever
        /// instance is current at that moment.
        /// </summary>
        private static ParticleCreatorSettings Settings => ParticleCreatorSettings.ParticleCreatorSettingsInstance;

        /// <summary>
        /// The check runs once per batch, after all its commands, so a batch stops at the first
        /// failing assertion rather than at the first failing command.
        /// </summary>
        private void Run(params string[] commands)
        {
            foreach (string command in commands) host.Run(command);
            Assert.DoesNotContain("error", screen.ToString());
        }

        /// <summary>
        /// Two frames are stepped after the load request so that the lookups which follow can find
        /// the designer's objects.
        /// </summary>
        private static void OpenDesigner()
        {
            SceneManager.LoadScene("Designer");
            Engine.Frame();
            Engine.Frame();
        }

        /// <summary>
        /// Each number is typed into its field as text; for example, height 3, width 2 and layers 2
        /// yield the cells 0:0 through 2:1.
        /// </summary>
        private void CreateNew(string name, int height, int width, int layers)
        {
            OpenDesigner();
            Run("click Canvas/Load Menu/New", $"type Canvas/Create Menu/Name {name}", $"type Canvas/Create Menu/Height {height}",
                $"type Canvas/Create Menu/Width {width}", $"type Canvas/Create Menu/Layers {layers}", "click Canvas/Create Menu/Create");
        }

        /// <summary>
        /// Throws when nothing exists at that path, so a missing object fails the test at the
        /// lookup itself.
        /// </summary>
        private static T Find<T>(string path) => GameObject.Find(path).GetComponent<T>();

        /// <summary>
        /// Returns the displayed text, which is why positions are compared as strings like "1 : 0".
        /// </summary>
        private static string Field(string name) => Find<TMP_InputField>("Canvas/Main UI/" + name).text;

        private static AudioSource Effects => Find<AudioSource>("PulseMusicPlayer/Effects");

        /// <summary>The sprite of a cell's layer object "frame:layer", shown or hidden.</summary>
        private static SpriteRenderer Sprite(string cell, string key) =>
            GameObject.Find("Grid/" + cell).transform.Cast<Transform>().Single(t => t.name == key).GetChild(0).GetComponent<SpriteRenderer>();

        /// <summary>
        /// Child names are returned in sibling order, so after one added frame the list is { "000",
        /// "001", "Add Frame" }.
        /// </summary>
        private static string[] Frames() =>
            GameObject.Find("Canvas/Main UI/Frames").transform.Cast<Transform>().Select(t => t.name).ToArray();

        [Fact]
        public void IntroGrowsTheLogoSettlesItAndLoadsTheDesignerWithProgress()
        {
            Engine.LoadFirstScene();
            Transform logo = GameObject.Find("Logo").transform;
            // The loading panel is the first child of CustomScene, and the panel's own first child
            // carries the Scrollbar whose size tracks progress.
            GameObject loadingPanel = GameObject.Find("CustomScene").transform.GetChild(0).gameObject;
            var progress = loadingPanel.transform.GetChild(0).GetComponent<Scrollbar>();
            Engine.Frame();
            Assert.True(Effects.isPlaying);
            Assert.Equal("Logo Sound", Effects.clip.name);

            // The logo must overshoot to a peak scale of 6.9 to 7 before the panel shows and then
            // settle near 5. The 600 and 900 frame caps end the loops if a stage never completes.
            float biggest = 0;
            while (!loadingPanel.activeSelf && Time.frameCount < 600)
            {
                Engine.Frame();
                biggest = Mathf.Max(biggest, logo.localScale.x);
            }
            Assert.InRange(biggest, 6.9f, 7f);
            Assert.InRange(logo.localScale.x, 4.9f, 5.1f);

            var sizes = new List<float>();
            while (GameObject.Find("Canvas/Load Menu") == null && Time.frameCount < 900)
            {
                Engine.Frame();
                sizes.Add(progress.size);
            }
            Assert.NotNull(GameObject.Find("Canvas/Load Menu"));
            // At least one frame must show partial progress, strictly between 0 and 1, and the bar
            // must end full.
            Assert.Contains(sizes, size => size > 0 && size < 1);
            Assert.Equal(1f, progress.size);
        }

        [Fact]
        public void DesignerStartsOnTheFirstMenuWithNoProjectsAndAButtonPerParticle()
        {
            OpenDesigner();
            Assert.NotNull(GameObject.Find("Canvas/Load Menu"));
            Assert.Null(GameObject.Find("Canvas/Main UI"));
            // An empty project list still holds exactly one entry, the placeholder text.
            Assert.Equal("No Existing Projects", Find<CustomDropdown>("Canvas/Load Menu/Existing Projects").dropdownItems.Single().itemName);

            // Fetches the controller's particleMenuParent by name; its children must follow the
            // particle order, with the "nothing" button showing the nothing_ui sprite.
            var particleMenu = (Transform)Scenes.Get(UIController.UIControllerInstance, "particleMenuParent");
            Assert.Equal(new[] { "nothing:nothing_ui", "Off:Off", "Sparkle:Sparkle", "FireLevelTwo:FireLevelTwo", "LightLevelThree:LightLevelThree" },
                particleMenu.Cast<Transform>().Select(t => $"{t.name}:{t.GetComponent<Image>().sprite.name}").ToArray());
        }

        [Fact]
        public void CreateNewBuildsTheGridFrameZeroAndTheCursor()
        {
            CreateNew("Fresh", 3, 2, 2);

            Assert.Null(GameObject.Find("Canvas/Create Menu"));
            // Cells are named first index then second, so height 3 by width 2 gives six cells in
            // row order.
            Assert.Equal(new[] { "0:0", "0:1", "1:0", "1:1", "2:0", "2:1" }, GameObject.Find("Grid").transform.Cast<Transform>().Select(t => t.name).ToArray());
            // Cell 2:1 sits at (8, 0, 4), which is four units per index step: 2 × 4 and 1 × 4.
            Assert.Equal(new Vector3(8, 0, 4), GameObject.Find("Grid/2:1").transform.position);
            Assert.Equal(new[] { "000", "Add Frame" }, Frames());
            Assert.Equal(("0 : 0", "0", "0"), (Field("Position"), Field("Frame"), Field("Layer")));
            // The cursor marker is the Selection child of frame 0, layer 0 in the first cell.
            Assert.NotNull(GameObject.Find("Grid/0:0/0:0/Selection"));
        }

        [Fact]
        public void ANewOrLoadedProjectReplacesTheEarlierGridAndStartsTheCursorOnItsFirstCellAndLayer()
        {
            CreateNew("Small", 2, 2, 1);
            // Exporting Small before the reset leaves one saved project for the later load.
            Run("click Canvas/Main UI/Export");
            Engine.Reset();
            Scenes.Register();
            CreateNew("Big", 3, 3, 3);
            // Only Layers is retyped before Create; the nine-cell count below shows that the 3 by
            // 3 size carries over from the earlier entries.
            Run("click Canvas/Main UI/Frames/Add Frame", "click Canvas/Main UI/Frames/Add Frame", "click Canvas/Main UI/Main Menu",
                "click Canvas/Load Menu/New", "type Canvas/Create Menu/Layers 2", "click Canvas/Create Menu/Create");
            Assert.Equal(("0", "0"), (Field("Frame"), Field("Layer")));
            Assert.Equal(new[] { "000", "Add Frame" }, Frames());
            Engine.Frame();
            Assert.Equal(9, GameObject.Find("Grid").transform.childCount);

            // The cursor is moved off its start and up a layer first, so the load has to put it
            // back at 0 : 0, layer 0; the short wait lets the load finish.
            Run("key D", "key D", "key W", "key W", "key UpArrow", "click Canvas/Main UI/Main Menu",
                "select Canvas/Load Menu/Existing Projects 0", "click Canvas/Load Menu/Load", "wait 0.1");
            Assert.Equal(("0 : 0", "0"), (Field("Position"), Field("Layer")));
        }

        [Fact]
        public void CursorMovesByKeyAndHoldClampedToTheGridAndIgnoredOverTheUI()
        {
            CreateNew("Moves", 6, 2, 2);

            Run("key D");
            Assert.Equal("1 : 0", Field("Position"));
            Assert.True(Effects.isPlaying);
            Assert.Equal("Change Position", Effects.clip.name);
            // Width 2 allows z values of 0 and 1, so the second W is clamped. With 2 layers, the
            // second UpArrow likewise stops at layer 1.
            Run("key W", "key W", "key UpArrow", "key UpArrow");
            Assert.Equal(("1 : 1", "1"), (Field("Position"), Field("Layer")));
            Run("key DownArrow", "wait 1");
            Assert.Equal("0", Field("Layer"));
            Assert.InRange(Vector3.Distance(GameObject.Find("Camera Follow").transform.position, new Vector3(6, 0, 6)), 0f, 0.1f);

            // Holding D for 2.5 seconds from x 1 may land on 3 or 4, which allows for timing.
            Run("hold D 2.5");
            Assert.Contains(Field("Position"), new[] { "3 : 1", "4 : 1" });
            string held = Field("Position");
            // While the pointer is over the Export button, key A must not move the cursor.
            Run("hover Canvas/Main UI/Export", "key A");
            Assert.Equal(held, Field("Position"));
            // A hover with no target takes the pointer off the UI, so A moves the cursor again.
            Run("hover", "key A");
            Assert.NotEqual(held, Field("Position"));
        }

        [Fact]
        public void ParticleButtonSetsTheCurrentCellWithGrowAnimationAndOffClearsIt()
        {
            CreateNew("Paint", 2, 2, 1);

            Run("click Canvas/Main UI/Particles/Sparkle");
            SpriteRenderer sprite = Sprite("0:0", "0:0");
            Assert.Equal("Sparkle", sprite.sprite.name);
            // Just after the click, the sprite is still growing and its scale is below 0.9; after
            // a second it has reached exactly one.
            Assert.InRange(sprite.transform.localScale.x, 0f, 0.9f);
            Assert.Equal("Change Particle", Effects.clip.name);
            Run("wait 1");
            Assert.Equal(Vector3.one, sprite.transform.localScale);

            Run("click Canvas/Main UI/Particles/Off");
            // Off leaves the renderer with no sprite at all, not a blank image.
            Assert.Null(sprite.sprite);
        }

        [Fact]
        public void FramesAreAddedSelectedDuplicatedAndDeletedWithRenumbering()
        {
            CreateNew("Frames", 2, 2, 2);
            // Sparkle goes on frame 0, layer 1, and adding a frame selects the new frame 1.
            Run("key UpArrow", "click Canvas/Main UI/Particles/Sparkle", "click Canvas/Main UI/Frames/Add Frame");
            Assert.Equal(new[] { "000", "001", "Add Frame" }, Frames());
            Assert.Equal("1", Field("Frame"));

            Run("click Canvas/Main UI/Frames/000/Select");
            Assert.Equal("0", Field("Frame"));
            // Duplicating 000 appends frame 2 and selects it, with the copy placed one layer up at
            // y 4 (1 × 4).
            Run("click Canvas/Main UI/Frames/000/Duplicate");
            Assert.Equal("2", Field("Frame"));
            Assert.Equal("Sparkle", Sprite("0:0", "2:1").sprite.name);
            Assert.Equal(new Vector3(0, 4, 0), Sprite("0:0", "2:1").transform.position);

            // Deleting 001 renumbers frame 002 to 001, so its label, its "1:1" objects and the
            // current frame all follow.
            Run("click Canvas/Main UI/Frames/001/Delete");
            Assert.Equal(new[] { "000", "001", "Add Frame" }, Frames());
            Assert.Equal("001", Find<TextMeshProUGUI>("Canvas/Main UI/Frames/001/ID").text);
            Assert.Equal("Sparkle", Sprite("0:0", "1:1").sprite.name);
            Assert.Equal("1", Field("Frame"));

            Run("click Canvas/Main UI/Frames/001/Delete");
            Assert.Equal(new[] { "000", "Add Frame" }, Frames());
            // With only one frame left, no Delete button is offered.
            Assert.Null(GameObject.Find("Canvas/Main UI/Frames/000/Delete"));
        }

        [Fact]
        public void OnionSkinShowsWhatEachOptionNames()
        {
            CreateNew("Onion", 2, 2, 1);
            Run("click Canvas/Main UI/Particles/Sparkle", "click Canvas/Main UI/Frames/Add Frame", "click Canvas/Main UI/Particles/FireLevelTwo");
            SpriteRenderer previous = Sprite("0:0", "0:0"), current = Sprite("0:0", "1:0");

            // The earlier frame draws above the current one (sorting order 1) at alpha 0.4, while
            // the current frame uses order 0 and full alpha.
            Assert.Equal(("Sparkle", 1, 0.4f), (previous.sprite?.name, previous.sortingOrder, previous.color.a));
            Assert.Equal(("FireLevelTwo", 0, 1f), (current.sprite?.name, current.sortingOrder, current.color.a));
            // The starting option shows both frames; option 1 shows only the earlier frame, 2 only
            // the current one, and 3 neither.
            Run("select Canvas/Main UI/Onion Skin 1");
            Assert.Equal(("Sparkle", null), (previous.sprite?.name, current.sprite?.name));
            Run("select Canvas/Main UI/Onion Skin 2");
            Assert.Equal((null, "FireLevelTwo"), (previous.sprite?.name, current.sprite?.name));
            Run("select Canvas/Main UI/Onion Skin 3");
            Assert.Equal(((string)null, (string)null), (previous.sprite?.name, current.sprite?.name));
        }

        [Fact]
        public void SetOriginStoresTheCursorAndViewOriginReturnsToIt()
        {
            CreateNew("Origin", 3, 3, 2);
            // D, W and UpArrow give x 1, z 1 and layer 1, so the origin is (1, 1, 1) and its
            // marker sits at 4 × each, (4, 4, 4).
            Run("key D", "key W", "key UpArrow", "click Canvas/Main UI/Set Origin");
            Assert.Equal(new Vector3(1, 1, 1), Settings.currentAnimationOriginPoint);
            Assert.Equal(new Vector3(4, 4, 4), GameObject.Find("Origin Point").transform.position);

            Run("key D", "key DownArrow", "click Canvas/Main UI/View Origin");
            // View Origin restores both the position and the layer after the cursor has moved
            // away.
            Assert.Equal(("1 : 1", "1"), (Field("Position"), Field("Layer")));
        }

        [Fact]
        public void FieldsAndSpriteSizeFeedTheSettingsAndTheSprites()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma, so this run checks that "0.1" and "0.5"
            // are still shown and read with a point.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                CreateNew("Fields", 2, 2, 1);
                Assert.Equal("0.1", Field("Space Between"));
                Run("type Canvas/Main UI/Space Between 0.5", "type Canvas/Main UI/Ticks Between Frame 3",
                    "click Canvas/Main UI/Particles/Sparkle", "slide Canvas/Main UI/Sprite Size 2", "wait 1");

                Assert.Equal((0.5f, 3), (Settings.spaceBetween, Settings.ticksBetweenFrame));
                Assert.Equal(new Vector3(2, 2, 2), Sprite("0:0", "0:0").transform.localScale);

                // An entry that is not a number keeps its setting and stops no other.
                Run("type Canvas/Main UI/Space Between x", "type Canvas/Main UI/Ticks Between Frame 4", "wait 0.1");
                Assert.Equal((0.5f, 4), (Settings.spaceBetween, Settings.ticksBetweenFrame));
            }
            finally
            {
                // The culture is restored even when an assertion throws, so other tests keep their
                // own.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ExportWritesTheAnimationAndLoadRebuildsItAfterARestart()
        {
            CreateNew("Saved", 3, 2, 2);
            Run("key D", "key UpArrow", "click Canvas/Main UI/Set Origin", "click Canvas/Main UI/Particles/Sparkle",
                "click Canvas/Main UI/Frames/Add Frame", "click Canvas/Main UI/Particles/FireLevelTwo",
                "type Canvas/Main UI/Space Between 0.5", "type Canvas/Main UI/Ticks Between Frame 3", "wait 1", "click Canvas/Main UI/Export");

            // The file is named after the project, and its top-level key is that same name.
            JObject saved = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "ExportedAnimation", "Saved.json")))["Saved"];
            // Grid size reads height:width:layers. The origin from D then UpArrow is x 1, layer 1,
            // z 0, written as "1:1:0". Two frames give a highest frame index of 1.
            Assert.Equal(("3:2:2", "1:1:0", 1), ((string)saved["gridSize"], (string)saved["currentAnimationOriginPoint"], (int)saved["highestFrameCount"]));
            Assert.Equal((0.5f, 3), ((float)saved["spaceBetween"], (int)saved["ticksBetweenFrame"]));
            JToken cell = saved["animationObjects"].Single(o => (int)o["x"] == 1 && (int)o["z"] == 0);
            // Particles are keyed by frame:layer within the cell at x 1, z 0.
            Assert.Equal(("Sparkle", "FireLevelTwo"), ((string)cell["particleObjects"]["0:1"]["particles"], (string)cell["particleObjects"]["1:1"]["particles"]));

            Engine.Reset();
            Scenes.Register();
            OpenDesigner();
            Assert.Equal("Saved", Find<CustomDropdown>("Canvas/Load Menu/Existing Projects").dropdownItems.Single().itemName);
            Run("select Canvas/Load Menu/Existing Projects 0", "click Canvas/Load Menu/Load", "wait 1");

            // The reloaded grid has 3 × 2 = 6 cells.
            Assert.Equal(6, GameObject.Find("Grid").transform.childCount);
            Assert.Equal(new[] { "000", "001", "Add Frame" }, Frames());
            Assert.Equal(new Vector3(1, 1, 0), Settings.currentAnimationOriginPoint);
            Assert.Equal("Sparkle", Sprite("1:0", "0:1").sprite.name);
            // The sprite of cell 1:0 on layer 1 sits at (1 × 4, 1 × 4, 0).
            Assert.Equal(new Vector3(4, 4, 0), Sprite("1:0", "0:1").transform.position);
            Assert.Equal(Particles.FireLevelTwo, Sprite("1:0", "1:1").transform.parent.GetComponent<ParticleObject>().ReturnParticle());
            // Loading also refills the input fields from the saved settings.
            Assert.Equal((0.5f, 3, "0.5", "3"), (Settings.spaceBetween, Settings.ticksBetweenFrame, Field("Space Between"), Field("Ticks Between Frame")));
        }

        [Fact]
        public void ScrollZoomsDragTurnsTheFacingAndTheTogglesSwitchEachOff()
        {
            CreateNew("Camera", 3, 3, 1);
            var orbitalCamera = Find<CinemachineVirtualCamera>("Orbital Camera");
            Run("scroll 120");
            // Scrolling 120 lowers the field of view from 60 by exactly scrollAnimationSpeed.
            Assert.Equal(60f - Settings.scrollAnimationSpeed, orbitalCamera.m_Lens.FieldOfView);
            // With Zoom toggled off, scrolling back leaves the field of view unchanged.
            Run("click Canvas/Main UI/Zoom", "scroll -120");
            Assert.Equal(60f - Settings.scrollAnimationSpeed, orbitalCamera.m_Lens.FieldOfView);

            // Dragging from the left side turns the facing to about 86 degrees. After that, W
            // moves along x, giving "1 : 0", so the keys follow the facing.
            Run("mouse 100 540", "drag 1", "wait 1");
            Assert.InRange(GameObject.Find("Camera Follow").transform.rotation.eulerAngles.y, 85.5f, 86.5f);
            Run("key W");
            Assert.Equal("1 : 0", Field("Position"));

            // With Rotate toggled off, a drag from the right side leaves the facing where it was.
            Run("click Canvas/Main UI/Rotate", "mouse 1800 540", "drag 1", "wait 1");
            Assert.InRange(GameObject.Find("Camera Follow").transform.rotation.eulerAngles.y, 85.5f, 86.5f);
        }

        [Fact]
        public void MainMenuAndBackReturnToTheFirstMenuAndStopTheSync()
        {
            CreateNew("Menu", 2, 2, 1);
            Run("click Canvas/Main UI/Main Menu");
            Assert.NotNull(GameObject.Find("Canvas/Load Menu"));
            Assert.Null(GameObject.Find("Canvas/Main UI"));
            // After leaving the main UI, a frame change must no longer reach the frame field,
            // which stays "0".
            Settings.currentFrame = 5;
            Run("wait 0.1");
            Assert.Equal("0", ((TMP_InputField)Scenes.Get(UIController.UIControllerInstance, "currentFrameInputField")).text);

            Run("click Canvas/Load Menu/New", "click Canvas/Create Menu/Back");
            Assert.NotNull(GameObject.Find("Canvas/Load Menu"));
            Assert.Null(GameObject.Find("Canvas/Create Menu"));
        }
    }
}
