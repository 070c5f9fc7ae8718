/*
 * Routes a PulseClip to the music or effect AudioSource according to its IsMusic flag. It works
 * through the static Instance set in Awake, so an instance must have woken before PlayMusicClip is
 * called.
 */
using UnityEngine;

namespace WeldeRen.Scripts.Music
{
    public class PulseMusicPlayer : MonoBehaviour
    {
        public static PulseMusicPlayer Instance;
        
        [SerializeField] private AudioSource audioEffect;
        [SerializeField] private AudioSource audioMusic;

        private void Awake()
        {
            Instance = this;
        }

        public static void PlayMusicClip(PulseClip pulseClip)
        {
            pulseClip.PlayCLip(pulseClip.IsMusic() ? Instance.audioMusic : Instance.audioEffect);
        }
    }
}
