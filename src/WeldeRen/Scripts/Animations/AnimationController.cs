/*
 * Runs eased scale, position and rotation animations on transforms, driven by one scene-wide
 * controller. Callers get a builder from AnimateTransform, chain settings onto it and call
 * Animate, which records the starting value, may snap the transform to the target, and registers
 * the builder in the controller's shared list. Each frame Update ticks every registered builder;
 * once a tick reports completion, the matching scale, move or rotate callback gets the transform
 * and the builder leaves the list. AnimationTransform is a separate per-frame lerp step for a
 * single transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace WeldeRen.Scripts.Animations
{
    public class AnimationController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; with several controllers the last to wake wins, and every builder
        /// registers with that one, so Awake must run before any Animate call.
        /// </summary>
        public static AnimationController Instance;

        /// <summary>
        /// Raised once with the transform when an animation of the matching kind finishes; the
        /// null-conditional calls mean having no subscribers is fine.
        /// </summary>
        [Header("Unity Events")] 
        public UnityAction<Transform> UnityEventScale;
        public UnityAction<Transform> UnityEventMove;
        public UnityAction<Transform> UnityEventRotate;
        
        /// <summary>
        /// Active animations. Builders add themselves in Animate; Update removes them when
        /// finished, and Animate removes those on the same transform when overriding.
        /// </summary>
        private List<AnimationControllerBuilder> _builders = new();

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            if (_builders.Count <= 0) return;
            // Iterates a snapshot, so removing finished builders, or callbacks that start new
            // animations, don't disturb the loop; builders added during this pass first tick next
            // frame.
            foreach (var builder in _builders.ToList())
            {
                // A false tick means still running, so the builder stays registered for the next
                // frame.
                if (!builder.TickAnimation()) continue;
                
                var returnAnimationType = builder.ReturnAnimationType();

                if (returnAnimationType is WeldeRen.Scripts.Animations.AnimationType.ScaleOriginToTarget
                    or WeldeRen.Scripts.Animations.AnimationType.ScaleTargetToOrigin)
                {
                    UnityEventScale?.Invoke(builder.ReturnTransform());
                } 
                else if (returnAnimationType is WeldeRen.Scripts.Animations.AnimationType.MoveOriginToTargetLocal 
                         or WeldeRen.Scripts.Animations.AnimationType.MoveTargetToOriginLocal
                         or WeldeRen.Scripts.Animations.AnimationType.MoveOriginToTargetWorld
                         or WeldeRen.Scripts.Animations.AnimationType.MoveTargetToOriginWorld)
                {
                    UnityEventMove?.Invoke(builder.ReturnTransform());
                }
                else if (returnAnimationType is WeldeRen.Scripts.Animations.AnimationType.RotateOriginToTargetLocal 
                         or WeldeRen.Scripts.Animations.AnimationType.RotateTargetToOriginLocal
                         or WeldeRen.Scripts.Animations.AnimationType.RotateOriginToTargetWorld
                         or WeldeRen.Scripts.Animations.AnimationType.RotateTargetToOriginWorld)
                {
                    UnityEventRotate?.Invoke(builder.ReturnTransform());
                }
                _builders.Remove(builder);
            }
        }

        /// <summary>
        /// Only creates an unregistered builder; nothing moves until Animate is called on it.
        /// </summary>
        public static AnimationControllerBuilder AnimateTransform()
        {
            return new AnimationControllerBuilder();
        }


        #region Builder

        /// <summary>
        /// Fluent settings object that also holds the running state; this same instance sits in the
        /// controller's list while it animates.
        /// </summary>
        public class AnimationControllerBuilder
        {
            /// <summary>
            /// Left as DontAnimate, Animate registers nothing.
            /// </summary>
            private AnimationType _animationType = WeldeRen.Scripts.Animations.AnimationType.DontAnimate;

            private Vector3 _vector3Target = Vector3.zero;
            /// <summary>
            /// Captured in Animate from the transform's current value; while ticking, only the
            /// TargetToOrigin kinds read it, as the value to return to.
            /// </summary>
            private Vector3 _vector3Origin;

            private Transform _animationTransform;

            /// <summary>
            /// The per-frame lerp fraction is speed times deltaTime; at 2 and 60 fps that is about
            /// 0.033, so each frame covers roughly 3.3% of the remaining gap.
            /// </summary>
            private float _animationSpeed = 2f;
            /// <summary>
            /// Finish threshold, in units for moves and scales but in degrees for rotations, since
            /// those ticks compare with Quaternion.Angle; the lerp only closes a share of the gap
            /// each frame, so this is what ends it.
            /// </summary>
            private float _animationCancelDistance = 0.1f;

            public AnimationType ReturnAnimationType()
            {
                return _animationType;
            }

            public Transform ReturnTransform()
            {
                return _animationTransform;
            }

            /// <summary>
            /// Each setter stores one value and returns this so calls chain; the values are read
            /// only by Animate and the ticks after it.
            /// </summary>
            public AnimationControllerBuilder AnimationType(AnimationType animationType)
            {
                _animationType = animationType;
                return this;
            }
            
            public AnimationControllerBuilder SetVector3Target(Vector3 vector3Target)
            {
                _vector3Target = vector3Target;
                return this;
            }
            
            public AnimationControllerBuilder AnimationSpeed(float animationSpeed)
            {
                _animationSpeed = animationSpeed;
                return this;
            }
            
            public AnimationControllerBuilder AnimationCancelDistance(float animationCancelDistance)
            {
                _animationCancelDistance = animationCancelDistance;
                return this;
            }

            /// <summary>
            /// With overrideTasks, every running animation on the same transform is dropped without
            /// raising its callback, even if this builder then registers nothing.
            /// </summary>
            public void Animate(Transform animationTransform, bool overrideTasks)
            {
                if (overrideTasks)
                {
                    foreach (var builder in Instance._builders.ToList().Where(builder => builder._animationTransform == animationTransform))
                    {
                        Instance._builders.Remove(builder);
                    }
                }
                
                // Runs after the override removal, so a DontAnimate builder can serve just to
                // cancel a transform's animations.
                if(_animationType == WeldeRen.Scripts.Animations.AnimationType.DontAnimate) return;
                _animationTransform = animationTransform;

                // TargetToOrigin kinds save the current value as origin, snap to the target and
                // ease back; OriginToTarget kinds save the origin and ease forward. Example:
                // localPosition (0,0,0), target (0,5,0), MoveTargetToOriginLocal jumps to (0,5,0)
                // and glides back to (0,0,0).
                switch (_animationType)
                {
                    case WeldeRen.Scripts.Animations.AnimationType.MoveTargetToOriginLocal:
                        _vector3Origin = _animationTransform.localPosition;
                        _animationTransform.localPosition = _vector3Target;
                        break;
                    case WeldeRen.Scripts.Animations.AnimationType.MoveTargetToOriginWorld:
                        _vector3Origin = _animationTransform.position;
                        _animationTransform.position = _vector3Target;
                        break;
                    case WeldeRen.Scripts.Animations.AnimationType.MoveOriginToTargetLocal:
                        _vector3Origin = _animationTransform.localPosition;
                        break;
                    case WeldeRen.Scripts.Animations.AnimationType.MoveOriginToTargetWorld:
                        _vector3Origin = _animationTransform.position;
                        break;
                    case WeldeRen.Scripts.Animations.AnimationType.RotateTargetToOriginLocal:
                        _vector3Origin = _animationTransform.localRotation.eulerAngles;
                        _animationTransform.localRotation = Quaternion.Euler(_vector3Target);
                        break;
                    case WeldeRen.Scripts.Animations.AnimationType.RotateTargetToOriginWorld:
                        _vector3Origin = _animationTransform.rotation.eulerAngles;
                        _animationTransform.rotation = Quaternion.Euler(_vector3Target);
                        break;
                    case WeldeRen.Scripts.Animations.AnimationType.RotateOriginToTargetLocal :
                        _vector3Origin = _animationTransform.localRotation.eulerAngles;
                        break;
                    case WeldeRen.Scripts.Animations.AnimationType.RotateOriginToTargetWorld:
                        _vector3Origin = _animationTransform.localRotation.eulerAngles;
                        break;
                    case WeldeRen.Scripts.Animations.AnimationType.ScaleOriginToTarget:
                        _vector3Origin = _animationTransform.localScale;
                        break;
                    case WeldeRen.Scripts.Animations.AnimationType.ScaleTargetToOrigin:
                        _vector3Origin = _animationTransform.localScale;
                        _animationTransform.localScale = _vector3Target;
                        break;
                }
            
                Instance._builders.Add(this);
            }

            /// <summary>
            /// Advances one frame and returns true when finished: a missing transform or
            /// DontAnimate counts as finished at once, handled kinds finish within the cancel
            /// distance, and any other kind returns false.
            /// </summary>
            public bool TickAnimation()
            {
                // Unity's null check also matches a destroyed transform, so its animation ends
                // instead of throwing, and Update still raises the kind's callback with that
                // reference.
                if(_animationTransform == null) return true;
                
                if(_animationType == WeldeRen.Scripts.Animations.AnimationType.DontAnimate) return true;
                
                if (_animationType is WeldeRen.Scripts.Animations.AnimationType.MoveTargetToOriginLocal
                    or WeldeRen.Scripts.Animations.AnimationType.MoveOriginToTargetLocal)
                {
                    // The goal is the saved origin for TargetToOrigin and the set target for
                    // OriginToTarget.
                    var target = _animationType == WeldeRen.Scripts.Animations.AnimationType.MoveTargetToOriginLocal
                        ? _vector3Origin : _vector3Target;
                    
                    // Lerp clamps its fraction to [0,1], so a frame where speed times deltaTime
                    // reaches 1 lands exactly on the goal. Moving 5 units at speed 2 and 60 fps
                    // reaches the 0.1 default after about 115 frames, near 1.9 seconds.
                    _animationTransform.localPosition = Vector3.Lerp(_animationTransform.localPosition, target,
                        _animationSpeed * Time.deltaTime);
                    
                    return Vector3.Distance(_animationTransform.localPosition, target) <= _animationCancelDistance;
                }

                if (_animationType is WeldeRen.Scripts.Animations.AnimationType.MoveTargetToOriginWorld
                    or WeldeRen.Scripts.Animations.AnimationType.MoveOriginToTargetWorld)
                {
                    var target = _animationType == WeldeRen.Scripts.Animations.AnimationType.MoveTargetToOriginWorld
                        ? _vector3Origin : _vector3Target;
                    
                    _animationTransform.position = Vector3.Lerp(_animationTransform.position, target,
                        _animationSpeed * Time.deltaTime);
                    
                    return Vector3.Distance(_animationTransform.position, target) <= _animationCancelDistance;
                }

                if (_animationType is WeldeRen.Scripts.Animations.AnimationType.RotateTargetToOriginLocal
                    or WeldeRen.Scripts.Animations.AnimationType.RotateOriginToTargetLocal)
                {
                    var target = _animationType == WeldeRen.Scripts.Animations.AnimationType.RotateTargetToOriginLocal
                        ? Quaternion.Euler(_vector3Origin) : Quaternion.Euler(_vector3Target);
                    
                    _animationTransform.localRotation = Quaternion.Lerp(_animationTransform.localRotation,
                        target,
                        _animationSpeed * Time.deltaTime);
                    
                    // Quaternion.Angle is in degrees, so the default 0.1 cancel distance means a
                    // tenth of a degree here.
                    return Quaternion.Angle(_animationTransform.localRotation, target) <= _animationCancelDistance;
                }

                if (_animationType is WeldeRen.Scripts.Animations.AnimationType.RotateTargetToOriginWorld
                    or WeldeRen.Scripts.Animations.AnimationType.RotateOriginToTargetWorld)
                {
                    var target = _animationType == WeldeRen.Scripts.Animations.AnimationType.RotateTargetToOriginWorld
                        ? Quaternion.Euler(_vector3Origin) : Quaternion.Euler(_vector3Target);
                    
                    _animationTransform.rotation = Quaternion.Lerp(_animationTransform.rotation,
                        target,
                        _animationSpeed * Time.deltaTime);

                    return Quaternion.Angle(_animationTransform.rotation, target) <= _animationCancelDistance;
                }

                if (_animationType is WeldeRen.Scripts.Animations.AnimationType.ScaleTargetToOrigin
                    or WeldeRen.Scripts.Animations.AnimationType.ScaleOriginToTarget)
                {
                    var target = _animationType ==
                                 WeldeRen.Scripts.Animations.AnimationType.ScaleTargetToOrigin
                        ? _vector3Origin
                        : _vector3Target;

                    _animationTransform.localScale = Vector3.Lerp(_animationTransform.localScale, target,
                        _animationSpeed * Time.deltaTime);

                    return Vector3.Distance(_animationTransform.localScale, target) <= _animationCancelDistance;
                }

                // A kind not matched above never finishes, so its builder stays in the list and is
                // ticked every frame.
                return false;
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Standalone lerp step for one transform with its own target, speed and cancel distance; the
    /// caller must call AnimateTransform each frame until it returns true.
    /// </summary>
    [Serializable]
    public class AnimationTransform
    {
        /// <summary>
        /// Chooses both the transform property driven and the stored target read: scale and moves
        /// use targetVector, rotations use targetRotation.
        /// </summary>
        public Enums.TransformAction transformAction;
        public Transform animatedTransform;

        private Vector3 targetVector;
        private Quaternion targetRotation;

        private float transformSpeed;
        private float cancelDistance;

        /// <summary>
        /// Sets only targetVector, so pair it with a scale or move action.
        /// </summary>
        public AnimationTransform(Enums.TransformAction transformAction, Transform animatedTransform, Vector3 targetVector,
            float transformSpeed, float cancelDistance)
        {
            this.transformAction = transformAction;
            this.animatedTransform = animatedTransform;
            this.targetVector = targetVector;
            this.transformSpeed = transformSpeed;
            this.cancelDistance = cancelDistance;
        }
        
        /// <summary>
        /// Sets only targetRotation, so pair it with a rotation action.
        /// </summary>
        public AnimationTransform(Enums.TransformAction transformAction, Transform animatedTransform, Quaternion targetRotation,
            float transformSpeed, float cancelDistance)
        {
            this.transformAction = transformAction;
            this.animatedTransform = animatedTransform;
            this.targetRotation = targetRotation;
            this.transformSpeed = transformSpeed;
            this.cancelDistance = cancelDistance;
        }

        public bool IsTransform(Transform checkTransform)
        {
            return animatedTransform == checkTransform;
        }

        /// <summary>
        /// Moves the chosen property a fraction speed times deltaTime of the way and returns true
        /// once within cancelDistance (degrees for rotations), or at once for a missing transform
        /// or an action not listed.
        /// </summary>
        public bool AnimateTransform()
        {
            if (animatedTransform == null) return true;
            
            switch (transformAction)
            {
                case Enums.TransformAction.ScaleTransform:
                    animatedTransform.localScale =
                        Vector3.Lerp(animatedTransform.localScale, targetVector, transformSpeed * Time.deltaTime);
                    return Vector3.Distance(animatedTransform.localScale, targetVector) <= cancelDistance;
                
                case Enums.TransformAction.MoveTransformLocal:
                    animatedTransform.localPosition =
                        Vector3.Lerp(animatedTransform.localPosition, targetVector, transformSpeed * Time.deltaTime);
                    return Vector3.Distance(animatedTransform.localPosition, targetVector) <= cancelDistance;
                
                case Enums.TransformAction.MoveTransformWorld:
                    animatedTransform.position =
                        Vector3.Lerp(animatedTransform.position, targetVector, transformSpeed * Time.deltaTime);
                    return Vector3.Distance(animatedTransform.position, targetVector) <= cancelDistance;
                
                case Enums.TransformAction.RotateTransformLocal:
                    animatedTransform.localRotation =
                        Quaternion.Lerp(animatedTransform.localRotation, targetRotation, transformSpeed * Time.deltaTime);
                    return Quaternion.Angle(animatedTransform.localRotation, targetRotation) <= cancelDistance;
                
                case Enums.TransformAction.RotateTransformWorld:
                    animatedTransform.rotation =
                        Quaternion.Lerp(animatedTransform.rotation, targetRotation, transformSpeed * Time.deltaTime);
                    return Quaternion.Angle(animatedTransform.rotation, targetRotation) <= cancelDistance;
            }

            return true;
        }
    }
}
