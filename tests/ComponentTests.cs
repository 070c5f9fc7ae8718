/*
 * Runs the project's own components on the Engine-driven world: each test builds objects with
 * Scenes helpers, often inside Engine.Build, sets private serialized fields by name with
 * Scenes.Set, then advances time with Engine.Frame or Engine.Run and checks what a player would
 * see. Input is fed through Engine.Hover, Engine.MoveMouse, Engine.Press and Engine.Release. The
 * Media stubs do the work behind the checks: rays for raycasts, AudioSource.isPlaying for music,
 * and a local HTTP server with Texture2D.FromPng for image downloads. Each test depends on the
 * Engine's order of steps: building first, then waking, then frames, with destruction at the end
 * of each frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using _PulseParticalDesigner.Scripts.Grid;
using _WeldeRen.Scripts.Grid;
using _WeldeRen.Scripts.UI;
using Example;
using Michsky.UI.Shift;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WeldeRen.Scripts.Animations;
using WeldeRen.Scripts.Enums;
using WeldeRen.Scripts.Gameobjectt;
using WeldeRen.Scripts.Grid;
using WeldeRen.Scripts.Image;
using WeldeRen.Scripts.Menus;
using WeldeRen.Scripts.Music;
using WeldeRen.Scripts.Raycast;
using WeldeRen.Scripts.Scene;
using WeldeRen.Scripts.Textures;
using WeldeRen.Scripts.Transformm;
using Xunit;

namespace Tests
{
    /// <summary>The author's reusable components, run on the engine stand-in as a scene would use them.</summary>
    public class ComponentTests : World
    {
        /// <summary>
        /// Three builders each target a different transform with speed 10. One frame moves Moved
        /// only partway along x (strictly between 0.1 and 3.9), and no event fires yet. After
        /// Run(3), each transform is within 0.1 of its target, and each kind's event has fired
        /// exactly once. The names are sorted because the test does not fix the order in which the
        /// three finish.
        /// </summary>
        [Fact]
        public void AnimationControllerStepsEachKindUntilWithinCancelDistanceThenRaisesItsEvent()
        {
            var controller = new GameObject("Animator").AddComponent<AnimationController>();
            Transform moved = new GameObject("Moved").transform, turned = new GameObject("Turned").transform, scaled = new GameObject("Scaled").transform;
            var finished = new List<string>();
            controller.UnityEventMove += t => finished.Add("move " + t.name);
            controller.UnityEventRotate += t => finished.Add("rotate " + t.name);
            controller.UnityEventScale += t => finished.Add("scale " + t.name);

            AnimationController.AnimateTransform().AnimationType(AnimationType.MoveOriginToTargetWorld)
                .SetVector3Target(new Vector3(4, 0, 0)).AnimationSpeed(10).Animate(moved, false);
            AnimationController.AnimateTransform().AnimationType(AnimationType.RotateOriginToTargetLocal)
                .SetVector3Target(new Vector3(0, 90, 0)).AnimationSpeed(10).Animate(turned, false);
            AnimationController.AnimateTransform().AnimationType(AnimationType.ScaleOriginToTarget)
                .SetVector3Target(new Vector3(2, 2, 2)).AnimationSpeed(10).Animate(scaled, false);

            Engine.Frame();
            Assert.InRange(moved.position.x, 0.1f, 3.9f);
            Assert.Empty(finished);

            Engine.Run(3);
            Assert.InRange(Vector3.Distance(moved.position, new Vector3(4, 0, 0)), 0f, 0.1f);
            Assert.InRange(Quaternion.Angle(turned.localRotation, Quaternion.Euler(0, 90, 0)), 0f, 0.1f);
            Assert.InRange(Vector3.Distance(scaled.localScale, new Vector3(2, 2, 2)), 0f, 0.1f);
            finished.Sort();
            Assert.Equal(new[] { "move Moved", "rotate Turned", "scale Scaled" }, finished.ToArray());
        }

        /// <summary>
        /// The second Animate on the same transform passes true, so the builder heading to (10,0,0)
        /// is dropped. Only one move event fires, and the transform ends at (0,0,5) rather than
        /// anywhere on the way to x = 10.
        /// </summary>
        [Fact]
        public void AnimateWithOverrideTasksDropsTheEarlierBuilderOfThatTransform()
        {
            var controller = new GameObject("Animator").AddComponent<AnimationController>();
            Transform moved = new GameObject("Moved").transform;
            int moves = 0;
            controller.UnityEventMove += _ => moves++;

            AnimationController.AnimateTransform().AnimationType(AnimationType.MoveOriginToTargetWorld)
                .SetVector3Target(new Vector3(10, 0, 0)).AnimationSpeed(10).Animate(moved, false);
            AnimationController.AnimateTransform().AnimationType(AnimationType.MoveOriginToTargetWorld)
                .SetVector3Target(new Vector3(0, 0, 5)).AnimationSpeed(10).Animate(moved, true);
            Engine.Run(3);

            Assert.InRange(Vector3.Distance(moved.position, new Vector3(0, 0, 5)), 0f, 0.1f);
            Assert.Equal(1, moves);
        }

        [Fact]
        public void SpawnGameObjectClonesUnderTheParentAndPointsSerializedReferencesAtTheCopy()
        {
            // Engine.Prefab gives a template that sits outside the live world. Its ParticleObject
            // points, through the private field spriteRenderer, at the SpriteRenderer on the
            // template's child.
            GameObject template = Engine.Prefab("Particle Object");
            SpriteRenderer templateSprite = Scenes.Make<SpriteRenderer>("Sprite", template.transform);
            Scenes.Set(template.AddComponent<ParticleObject>(), "spriteRenderer", templateSprite);
            Transform parent = new GameObject("Parent").transform;
            parent.position = new Vector3(10, 0, 0);

            GameObject spawned = CustomInstantiate.SpawnGameObject().Parent(parent).Position(new Vector3(1, 2, 3))
                .Scale(new Vector3(2, 2, 2)).Name("Spawned").Spawn(template);

            // The parent sits at (10,0,0), yet the spawned position reads (1,2,3) in world space,
            // so Position sets a world position. Scale, by contrast, is read back as localScale.
            Assert.Same(parent, spawned.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), spawned.transform.position);
            Assert.Equal(new Vector3(2, 2, 2), spawned.transform.localScale);
            Assert.Equal("Spawned", spawned.name);
            // The copy's reference must point at its own child's SpriteRenderer, not the
            // template's; otherwise every spawn would share and edit the template's sprite.
            object spriteRenderer = Scenes.Get(spawned.GetComponent<ParticleObject>(), "spriteRenderer");
            Assert.Same(spawned.transform.GetChild(0).GetComponent<SpriteRenderer>(), spriteRenderer);
            Assert.NotSame(templateSprite, spriteRenderer);
        }

        [Fact]
        public void TabMenuClickShowsOnlyThatMenuColoursTheTabsAndRaisesTheTabEvents()
        {
            Color selected = new(1, 0, 0), normal = new(0.5f, 0.5f, 0.5f);
            CustomTabMenu tabMenu = null;
            var tabs = new List<CustomTab>();
            var menus = new List<CustomMenu>();
            // Inside Build, Engine.building is set, so AddComponent does not wake components and
            // SetActive does not activate them. The lists and colours are therefore in place
            // before CustomTabMenu first runs.
            Engine.Build(() =>
            {
                tabMenu = Scenes.Make<CustomTabMenu>("Tab Menu");
                for (int i = 0; i < 3; i++)
                {
                    tabs.Add(Scenes.Make<CustomTab>("Tab " + i, tabMenu.transform));
                    menus.Add(Scenes.Make<CustomMenu>("Menu " + i, tabMenu.transform));
                }
                Scenes.Set(tabMenu, "customTabs", tabs);
                Scenes.Set(tabMenu, "customMenus", menus);
                Scenes.Set(tabMenu, "selectedTabColor", selected);
                Scenes.Set(tabMenu, "normalTabColor", normal);
            });
            var events = new List<string>();
            tabMenu.tabClickEvent.AddListener(i => events.Add("click " + i));
            tabMenu.tabEnterEvent.AddListener(i => events.Add("enter " + i));
            tabMenu.tabLeaveEvent.AddListener(i => events.Add("leave " + i));

            // Clicking tab 1 leaves only menu 1 active and colours only that tab as selected.
            // Hovering tab 2 and leaving it adds the enter and leave events after the click, in
            // that order.
            tabs[1].GetComponent<Button>().onClick.Invoke();
            Engine.Hover(tabs[2].gameObject);
            Engine.Hover(null);

            Assert.Equal(new[] { false, true, false }, menus.Select(m => m.gameObject.activeSelf));
            Assert.Equal(new[] { normal, selected, normal }, tabs.Select(t => t.GetComponent<Image>().color));
            Assert.Equal(new[] { "click 1", "enter 2", "leave 2" }, events);
            // The index 2 picks the third menu as the parent of the new item, and the given string
            // becomes the item's name.
            GameObject item = tabMenu.SpawnMenuItem(Engine.Prefab("Item"), "Item A", 2);
            Assert.Equal("Item A", item.name);
            Assert.Same(menus[2].transform, item.transform.parent);
        }

        [Fact]
        public void LoadLevelLoadsAfterTheDelayKeepsTheLoaderAndANewerLoaderReplacesTheOlder()
        {
            // The loader waits delayStartLoading (0.5 s) before it loads. At 0.4 s the menu is
            // still present; by 0.6 s it is gone and the level is loaded, and the loader object
            // itself survives the change.
            Engine.RegisterScene("Menu", () =>
            {
                Scenes.Set(Scenes.Make<CustomScene>("Loader"), "delayStartLoading", 0.5f);
                Scenes.Make("Menu Panel");
            });
            Engine.RegisterScene("Level", () => Scenes.Make("Level Ground"));
            Engine.LoadFirstScene();
            CustomScene first = CustomScene.Instance;

            first.LoadLevel("Level");
            Engine.Run(0.4f);
            Assert.NotNull(GameObject.Find("Menu Panel"));
            Engine.Run(0.2f);
            Assert.Null(GameObject.Find("Menu Panel"));
            Assert.NotNull(GameObject.Find("Level Ground"));
            Assert.True(first);

            // Loading the menu scene by index creates a new loader. The older one is destroyed, so
            // it compares equal to null through Object's destroyed flag. Only one Loader stays
            // among the roots.
            first.LoadLevel(0);
            Engine.Run(1);
            Assert.NotNull(GameObject.Find("Menu Panel"));
            Assert.True(first == null);
            Assert.True(CustomScene.Instance);
            Assert.Single(Engine.Roots, r => r.name == "Loader");

            // With no listener on the started and finished actions.
            CustomScene.Instance.LoadLevelAsync(1);
            Engine.Run(2);
            Assert.NotNull(GameObject.Find("Level Ground"));
        }

        [Fact]
        public void DownloadImageGivesTheDefaultThenTheDownloadedSpriteAndDownloadsAgainOnOverride()
        {
            // A small PNG; the assertion on the downloaded sprite's size further down checks the
            // size read from its header.
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAEElEQVR4nGP4z8AAQQxwFgBB0gX7h/C5SAAAAABJRU5ErkJggg==");
            // Binding a listener to port 0 lets the system pick a free port; the listener is
            // closed at once so that HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port, requests = 0;
            probe.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // The server counts every request and answers /missing.png with 404. Any other path
            // gets the PNG bytes, which lets the test tell cache hits from fresh downloads.
            Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context = await server.GetContextAsync();
                    Interlocked.Increment(ref requests);
                    if (context.Request.Url.AbsolutePath == "/missing.png") context.Response.StatusCode = 404;
                    else await context.Response.OutputStream.WriteAsync(png);
                    context.Response.Close();
                }
            });
            Sprite defaultImage = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            ImageDownload images = null;
            Engine.Build(() => images = Scenes.Set(Scenes.Make<ImageDownload>("Images"), "defaultImage", defaultImage));
            var cache = (Dictionary<string, Sprite>)Scenes.Get(images, "downloadedImages");
            string url = $"http://127.0.0.1:{port}/logo.png";
            // The download runs on another thread, so frames are pumped every millisecond until
            // the condition holds; the loop fails after 10 seconds instead of hanging.
            void RunUntil(Func<bool> done)
            {
                for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(1))
                {
                    Assert.True(clock.ElapsedMilliseconds < 10000, "download timed out");
                    Engine.Frame();
                }
            }

            // The first call returns the default sprite at once and starts the download. Once the
            // url is cached, the same call returns a 3 by 2 sprite, and the count stays at one
            // request.
            Assert.Same(defaultImage, images.DownloadImage(url, false));
            RunUntil(() => cache.ContainsKey(url));
            Sprite downloaded = images.DownloadImage(url, false);
            Assert.Equal((3f, 2f), (downloaded.rect.width, downloaded.rect.height));
            Assert.Equal(1, requests);

            string missing = $"http://127.0.0.1:{port}/missing.png";
            // A failed download also returns the default sprite, and nothing is cached for it, as
            // the final check shows. Passing true for an already cached url returns the default
            // again and downloads once more: the third request.
            Assert.Same(defaultImage, images.DownloadImage(missing, false));
            RunUntil(() => requests == 2);
            Assert.Same(defaultImage, images.DownloadImage(url, true));
            RunUntil(() => cache[url] != downloaded);
            Assert.Equal(3, requests);
            Assert.False(cache.ContainsKey(missing));
            server.Stop();
        }

        [Fact]
        public void CustomRaycastHitsTheMaskedBoxUnderThePointerWithinDistanceElseGivesTheDefault()
        {
            CustomRaycast raycast = null;
            Engine.Build(() =>
            {
                // The camera sits at z = -10 with the default 60° field of view. The screen is
                // fixed at 1920 by 1080, so the centre pixel (960,540) gives 2·960/1920 − 1 = 0 on
                // both axes, and the ray runs straight along +z.
                Scenes.MainCamera().transform.position = new Vector3(0, 0, -10);
                BoxCollider target = Scenes.Make<BoxCollider>("Target");
                target.size = new Vector3(2, 2, 2);
                target.gameObject.layer = 8;
                // This box sits nearer the camera at z = -5 but on layer 0. The mask (1 << 8)
                // leaves it out, so the ray reaches Target instead.
                Scenes.Make<BoxCollider>("Other Layer").transform.position = new Vector3(0, 0, -5);
                raycast = Scenes.Set(Scenes.Make<CustomRaycast>("Raycast"), "layerMask", (LayerMask)(1 << 8));
                Scenes.Set(raycast, "distanceRaycast", 20f);
            });
            Engine.Frame();

            Engine.MoveMouse(new Vector2(960, 540));
            // Target is size 2 at the origin, so its front face is at z = -1. That is 9 units from
            // the camera, within the 20 allowed.
            Assert.Equal(new Vector3(0, 0, -1), raycast.GetMouseWorldPosition(true));
            Assert.Equal("Target", raycast.GetCurrentHitTransform().name);
            // At pixel (0,0) the direction is about (−1.03, −0.58, 1). By z = -1 the ray is about
            // 9.2 to the left, so it misses the box. The calls then give (-1,-1,-1) with true and
            // zero with false.
            Engine.MoveMouse(Vector2.zero);
            Assert.Equal(new Vector3(-1, -1, -1), raycast.GetMouseWorldPosition(true));
            Assert.Equal(Vector3.zero, raycast.GetMouseWorldPosition(false));
            Assert.Null(raycast.GetCurrentHitTransform());
            Engine.MoveMouse(new Vector2(960, 540));
            // At a distance of 5 the hit 9 units away is out of range, so the same centre pixel
            // now finds nothing.
            Scenes.Set(raycast, "distanceRaycast", 5f);
            Assert.Null(raycast.GetCurrentHitTransform());
        }

        [Fact]
        public void MakeColorTextureFillsEveryPixelAndClearAllChildrenRemovesThemAtTheEndOfTheFrame()
        {
            Color colour = new(0.5f, 0.25f, 1f);
            Texture2D texture = PulseTextures.MakeColorTexture(3, 2, colour);
            Assert.Equal((3, 2), (texture.width, texture.height));
            for (int x = 0; x < 3; x++)
            for (int y = 0; y < 2; y++) Assert.Equal(colour, texture.GetPixel(x, y));

            Transform parent = Scenes.Make("Parent").transform;
            GameObject[] children = { Scenes.Make("A", parent), Scenes.Make("B", parent), Scenes.Make("C", parent) };
            GameObject grandchild = Scenes.Make("Grandchild", children[2].transform);
            // ClearAllChildren uses the deferred Destroy. All three children are still counted
            // until the frame ends; after that they are gone, and so is the grandchild. The parent
            // itself remains.
            TransformHelper.ClearAllChildren(parent);
            Assert.Equal(3, parent.childCount);
            Engine.Frame();
            Assert.Equal(0, parent.childCount);
            Assert.All(children.Append(grandchild), c => Assert.True(c == null));
            Assert.True(parent);
        }

        [Fact]
        public void GridsPlaceCellsFindTheCellOfAWorldPositionAndGiveDefaultOutside()
        {
            // The grid has 3 by 2 cells of size 2 from origin (1,0,0). Cell (2,1) is at (1 + 2·2,
            // 1·2, 0) = (5,2,0). For (5.9, 2.9, 7) the cell is ((5.9−1)/2, 2.9/2) = (2.45, 1.45) →
            // (2,1), and z is ignored.
            var xy = new GridXY<string>(3, 2, 2f, new Vector3(1, 0, 0), null, null, false, (_, x, y, _, _, _) => $"{x},{y}");
            Assert.Equal(new Vector3(5, 2, 0), xy.GetWorldPosition(2, 1));
            Assert.Equal("2,1", xy.GetGridObject(new Vector3(5.9f, 2.9f, 7)));
            // For (1.9, −0.9) the cell is (0.45, −0.45). The test expects cell (0,0), so the
            // fraction is cut toward zero. Likewise x = −1.1 gives −1.05 → −1, which is outside
            // and returns null. Writes outside the grid are dropped.
            xy.SetGridObject(new Vector3(1.9f, -0.9f, 0), "set");
            xy.SetGridObject(3, 0, "outside");
            Assert.Equal("set", xy.GetGridObject(0, 0));
            Assert.Null(xy.GetGridObject(3, 0));
            Assert.Null(xy.GetGridObject(new Vector3(-1.1f, 0, 0)));

            // The XZ grid places cell (1,2) at (1·2, 1, 2·2) = (2,1,4) and passes its parent to
            // each cell's factory. ReturnAll lists the cells with x in the outer loop.
            var xz = new GridXZ<string>(2, 3, 2, new Vector3(0, 1, 0), new GameObject("Cells").transform, (_, x, z, parent) => $"{x},{z} {parent.name}");
            Assert.Equal(new Vector3(2, 1, 4), xz.GetWorldPosition(1, 2));
            Assert.Equal("1,2 Cells", xz.GetGridObject(1, 2));
            Assert.Null(xz.GetGridObject(2, 0));
            Assert.Equal(new[] { "0,0", "0,1", "0,2", "1,0", "1,1", "1,2" }, xz.ReturnAll().Select(c => c.Split(' ')[0]));

            // Rows 1.7 apart along Z, odd rows shifted 1 along X.
            GridHexXZ<string> hex = GridHexXZ<string>.Builder().GridWidth(3).GridHeight(12).CellSize(2)
                .OriginPosition(new Vector3(10, 0, 0)).build((_, x, z, _, _) => $"{x},{z}");
            // Cell (2,1) is at x = 10 + 2·2 + 1 = 15 and z = 1.7. For (10.9, 0, 0.75), the centre
            // of (0,1) at (11, 0, 1.7) is about 0.96 away, against 1.17 for (0,0) at (10,0,0). The
            // expected (0,1) is therefore the nearer centre.
            Assert.Equal(new Vector3(15, 0, 1.7f), hex.GetWorldPosition(2, 1));
            Assert.Equal("0,1", hex.GetGridObject(new Vector3(11.9f, 0, 1.7f)));
            Assert.Equal("0,1", hex.GetGridObject(new Vector3(10.9f, 0, 0.75f)));
            Assert.Equal("1,10", hex.GetGridObject(hex.GetWorldPosition(1, 10)));
            hex.SetGridObject(hex.GetWorldPosition(2, 11), "set");
            hex.SetGridObject(-1, 0, "outside");
            Assert.Equal("set", hex.GetGridObject(2, 11));
            Assert.Null(hex.GetGridObject(3, 0));
        }

        [Fact]
        public void AnimateTransformStepsEachActionTowardsItsTargetUntilWithinCancelDistance()
        {
            // The parent is moved and turned 90°, so local and world positions and rotations
            // differ. The world and local actions are then checked against different values.
            Transform parent = Scenes.Make("Parent").transform;
            parent.position = new Vector3(10, 0, 0);
            parent.rotation = Quaternion.Euler(0, 90, 0);
            Transform Child(string name) => Scenes.Make(name, parent).transform;
            Vector3 scale = new(2, 2, 2), place = new(0, 0, 3);
            Quaternion local = Quaternion.Euler(0, 90, 0), world = Quaternion.Euler(0, 45, 0);
            var cases = new (AnimationTransform step, float cancel, Func<Transform, float> left)[]
            {
                (new(TransformAction.ScaleTransform, Child("Scale"), scale, 10, 0.01f), 0.01f, t => Vector3.Distance(t.localScale, scale)),
                (new(TransformAction.MoveTransformLocal, Child("Move Local"), place, 10, 0.01f), 0.01f, t => Vector3.Distance(t.localPosition, place)),
                (new(TransformAction.MoveTransformWorld, Child("Move World"), place, 10, 0.01f), 0.01f, t => Vector3.Distance(t.position, place)),
                (new(TransformAction.RotateTransformLocal, Child("Turn Local"), local, 10, 0.5f), 0.5f, t => Quaternion.Angle(t.localRotation, local)),
                (new(TransformAction.RotateTransformWorld, Child("Turn World"), world, 10, 0.5f), 0.5f, t => Quaternion.Angle(t.rotation, world))
            };

            // For each action, the first step must leave less than 95% of the starting gap without
            // yet reaching the cancel distance. Later steps must end inside that distance within
            // 300 steps.
            foreach ((AnimationTransform step, float cancel, Func<Transform, float> left) in cases)
            {
                float start = left(step.animatedTransform);
                Assert.False(step.AnimateTransform());
                Assert.InRange(left(step.animatedTransform), cancel, start * 0.95f);
                int steps = 1;
                while (!step.AnimateTransform()) Assert.True(++steps < 300, step.transformAction + " never finished");
                Assert.InRange(left(step.animatedTransform), 0f, cancel);
            }
        }

        [Fact]
        public void PlayMusicClipSendsMusicToTheMusicSourceAndOthersToEffectsFromStartPointAfterStartDelay()
        {
            PulseMusicPlayer player = null;
            Engine.Build(() => player = Scenes.MusicPlayer());
            // The music clip is 60 s long, starts at 5 s and is delayed 0.5 s. The unflagged
            // one-second Click goes to the effect source.
            PulseClip music = Scenes.Set(Scenes.Set(Scenes.Clip("Theme", 60, true), "startPoint", 5f), "startDelay", 0.5f);
            var musicSource = (AudioSource)Scenes.Get(player, "audioMusic");
            var effectSource = (AudioSource)Scenes.Get(player, "audioEffect");

            PulseMusicPlayer.PlayMusicClip(music);
            PulseMusicPlayer.PlayMusicClip(Scenes.Clip("Click", 1, false));

            Assert.Equal(("Theme", 5f), (musicSource.clip.name, musicSource.time));
            Assert.Equal(("Click", 0f), (effectSource.clip.name, effectSource.time));
            Assert.True(effectSource.isPlaying);
            // The music source's play time is Time.time + 0.5, so it is still silent at 0.4 s and
            // playing at 0.6 s. The effect source plays at once from 0.
            Engine.Run(0.4f);
            Assert.False(musicSource.isPlaying);
            Engine.Run(0.2f);
            Assert.True(musicSource.isPlaying);
        }

        [Fact]
        public void MenuControllerKeepsTheHoveredMenuOpenAndLookAtCameraFacesTheMainCamera()
        {
            MenuController controller = null;
            GameObject settings = null, shop = null, settingsButton = null;
            LookAtCamera looking = null, still = null;
            Engine.Build(() =>
            {
                Scenes.Make<EventSystem>("EventSystem");
                controller = Scenes.Make<MenuController>("Menus");
                controller.menus.Add("Settings", settings = Scenes.Make("Settings Menu", controller.transform));
                controller.menus.Add("Shop", shop = Scenes.Make("Shop Menu", controller.transform));
                PointerEnterEvents button = Scenes.Make<PointerEnterEvents>("Settings Button", controller.transform);
                // The persistent listener calls ToggleMenu with "Settings" when the button's enter
                // event fires. Hovering opens only that menu, and leaving closes it again after a
                // frame.
                UnityEventTools.AddStringPersistentListener(button.enterEvent, controller.ToggleMenu, "Settings");
                settingsButton = button.gameObject;
                Scenes.MainCamera().transform.position = new Vector3(0, 0, 10);
                looking = Scenes.Set(Scenes.Make<LookAtCamera>("Label"), "lookAtMainCamera", true);
                looking.transform.position = new Vector3(10, 0, 0);
                still = Scenes.Make<LookAtCamera>("Still Label");
            });
            Engine.Frame();
            Assert.False(settings.activeSelf || shop.activeSelf);

            Engine.Hover(settingsButton);
            Engine.Run(0.5f);
            Assert.True(settings.activeSelf);
            Assert.False(shop.activeSelf);
            Engine.Hover(null);
            Engine.Frame();
            Assert.False(settings.activeSelf);

            // The camera is at (0,0,10) and the label at (10,0,0), so the label faces
            // (−10,0,10)/|…| = (−1,0,1)/√2. The label without lookAtMainCamera keeps the identity
            // rotation.
            Assert.Equal(new Vector3(-1, 0, 1).normalized, looking.transform.forward);
            Assert.Equal(Quaternion.identity, still.transform.rotation);
        }

        [Fact]
        public void ShiftPressKeyFiresOncePerPressHoldKeyFiresEachFrameThenOnceOnReleaseAndPointerEventsFollowThePointer()
        {
            var events = new List<string>();
            PressKeyEvent escape = null, anyKey = null, atStart = null;
            HoldKeyEvent hold = null;
            PointerEnterEvents pointer = null;
            Engine.Build(() =>
            {
                escape = Scenes.Make<PressKeyEvent>("Escape");
                escape.hotkey = KeyCode.Escape;
                anyKey = Scenes.Make<PressKeyEvent>("Any Key");
                anyKey.hotkey = KeyCode.Escape;
                anyKey.pressAnyKey = true;
                atStart = Scenes.Make<PressKeyEvent>("At Start");
                atStart.invokeAtStart = true;
                hold = Scenes.Make<HoldKeyEvent>("Hold");
                hold.hotkey = KeyCode.Space;
                pointer = Scenes.Make<PointerEnterEvents>("Pointer");
            });
            escape.pressAction.AddListener(() => events.Add("escape"));
            anyKey.pressAction.AddListener(() => events.Add("any"));
            atStart.pressAction.AddListener(() => events.Add("start"));
            hold.holdAction.AddListener(() => events.Add("hold"));
            hold.releaseAction.AddListener(() => events.Add("release"));
            pointer.enterEvent.AddListener(() => events.Add("enter"));
            pointer.exitEvent.AddListener(() => events.Add("exit"));
            List<string> Take()
            {
                var taken = events.ToList();
                events.Clear();
                return taken;
            }

            // invokeAtStart fires once on the first frame. A press of Escape then fires each
            // PressKeyEvent once over the whole 0.05 s, not once per frame.
            Engine.Frame();
            Assert.Equal(new[] { "start" }, Take());
            Engine.Press(KeyCode.Escape);
            Engine.Run(0.05f);
            Assert.Equal(new[] { "escape", "any" }, Take());
            Engine.Release(KeyCode.Escape);
            // A also fires the any-key handler, although its hotkey is Escape. While Space is
            // held, holdAction fires on each frame of Run(0.05), and the frame after the release
            // gives one releaseAction.
            Engine.Press(KeyCode.A);
            Engine.Press(KeyCode.Space);
            Engine.Run(0.05f);
            Engine.Release(KeyCode.Space);
            Engine.Frame();
            Assert.Equal(new[] { "any", "hold", "hold", "hold", "release" }, Take());
            Engine.Hover(pointer.gameObject);
            Engine.Hover(null);
            Assert.Equal(new[] { "enter", "exit" }, Take());
        }
    }
}
