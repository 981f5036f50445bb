// Stand-in for UnityEngine audio: AudioSource keeps its clip; nothing sounds.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        [field: SerializeField]
        public AudioClip clip { get; set; }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
