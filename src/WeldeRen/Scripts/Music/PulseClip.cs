using UnityEngine;

namespace WeldeRen.Scripts.Music
{
    /// <summary>
    /// Audio settings that a PulseMusicPlayer routes to its music or effect source.
    /// </summary>
    [CreateAssetMenu(fileName = "PlayerClass", menuName = "WeldeRen/Music/PulseClip")]
    public class PulseClip : ScriptableObject
    {
        [SerializeField] private float startPoint;
        [SerializeField] private float startDelay;
        [SerializeField] private AudioClip audioClip;
        [SerializeField] private bool isMusic;

        public void PlayCLip(AudioSource audioSource)
        {
            // startPoint is the offset in seconds into the clip, set after the clip since a new
            // clip starts from zero. startDelay is the wait in seconds before playback begins.
            audioSource.clip = audioClip;
            audioSource.time = startPoint;
            audioSource.PlayDelayed(startDelay);
        }

        public bool IsMusic() => isMusic;
    }
}
