using System.Collections.Generic;
using _PulseParticalDesigner.Scripts.Grid;
using Example;
using UnityEngine;
using WeldeRen.Scripts.Animations;
using WeldeRen.Scripts.Gameobjectt;
using Xunit;

namespace Tests
{
    /// <summary>The author's reusable components, run on the engine stand-in as a scene would use them.</summary>
    public class ComponentTests : World
    {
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
            GameObject template = Engine.Prefab("Particle Object");
            SpriteRenderer templateSprite = Scenes.Make<SpriteRenderer>("Sprite", template.transform);
            Scenes.Set(template.AddComponent<ParticleObject>(), "spriteRenderer", templateSprite);
            Transform parent = new GameObject("Parent").transform;
            parent.position = new Vector3(10, 0, 0);

            GameObject spawned = CustomInstantiate.SpawnGameObject().Parent(parent).Position(new Vector3(1, 2, 3))
                .Scale(new Vector3(2, 2, 2)).Name("Spawned").Spawn(template);

            Assert.Same(parent, spawned.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), spawned.transform.position);
            Assert.Equal(new Vector3(2, 2, 2), spawned.transform.localScale);
            Assert.Equal("Spawned", spawned.name);
            object spriteRenderer = Scenes.Get(spawned.GetComponent<ParticleObject>(), "spriteRenderer");
            Assert.Same(spawned.transform.GetChild(0).GetComponent<SpriteRenderer>(), spriteRenderer);
            Assert.NotSame(templateSprite, spriteRenderer);
        }
    }
}
