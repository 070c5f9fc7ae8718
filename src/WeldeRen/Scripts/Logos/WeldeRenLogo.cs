/*
 * Plays a logo intro as a three-stage state machine kept in logoStage. Start subscribes
 * TriggerNextStage to the AnimationController's UnityEventScale and, when playOnStart is set, runs
 * the first stage on logo directly. Later stages run each time that event is raised. Stage 0
 * zeroes the scale and animates to sizeBig, stage 1 animates to sizeNormal, and both play
 * pulseClip; stage 2 unsubscribes and raises logoFinished.
 */
using WeldeRen.Scripts.Animations;
using WeldeRen.Scripts.Music;
using UnityEngine;
using UnityEngine.Events;

namespace WeldeRen.Scripts.Logos
{
    [RequireComponent(typeof(AnimationController))]
    public class WeldeRenLogo : MonoBehaviour
    {
        private AnimationController animationController;

        [Header("Unity Event")]
        [SerializeField] private UnityEvent logoFinished;
        
        [Header("Music")]
        [SerializeField] private PulseClip pulseClip;
        
        [SerializeField] private bool playOnStart = true;
        [Header("Logo Settings")]
        [SerializeField] private Transform logo;
        [SerializeField] private float transformSpeed;
        [SerializeField] private float cancelDistance;
        [SerializeField] private Vector3 sizeBig = new(7, 7, 1);
        [SerializeField] private Vector3 sizeNormal = new(5, 5, 1);
        /// <summary>
        /// This is serialized, so the intro can start from a later stage. Values above 2 match no
        /// case and do nothing.
        /// </summary>
        [SerializeField] private int logoStage;

        private void Awake()
        {
            animationController = GetComponent<AnimationController>();
        }

        private void Start()
        {
            // Subscribing in Start ensures the component fetched in Awake is already in place.
            animationController.UnityEventScale += TriggerNextStage;
            if (playOnStart)
            {
                TriggerNextStage(logo);
            }
        }

        private void TriggerNextStage(Transform logoTransform)
        {
            switch (logoStage)
            {
                case 0:
                    // Starting from zero makes the first animation grow the logo from nothing up
                    // to sizeBig.
                    logoTransform.localScale = new Vector3(0, 0, 0);
                    
                    AnimationController.AnimateTransform()
                                       .AnimationType(AnimationType.ScaleOriginToTarget)
                                       .AnimationSpeed(transformSpeed)
                                       .AnimationCancelDistance(cancelDistance)
                                       .SetVector3Target(sizeBig)
                                       .Animate(logoTransform, false);
                    // The stage advances as soon as the animation is started, so the next raise of
                    // the event moves on to the next case.
                    logoStage++;
                    
                    PulseMusicPlayer.PlayMusicClip(pulseClip);
                    break;
                case 1:
                    AnimationController.AnimateTransform()
                                       .AnimationType(AnimationType.ScaleOriginToTarget)
                                       .AnimationSpeed(transformSpeed)
                                       .AnimationCancelDistance(cancelDistance)
                                       .SetVector3Target(sizeNormal)
                                       .Animate(logoTransform, false);
                    logoStage++;
                    
                    PulseMusicPlayer.PlayMusicClip(pulseClip);
                    break;
                case 2:
                    // Unsubscribing here keeps later raises of the event from invoking
                    // logoFinished again.
                    animationController.UnityEventScale -= TriggerNextStage;
                    logoFinished.Invoke();
                    break;
            }
        }
    }
}
