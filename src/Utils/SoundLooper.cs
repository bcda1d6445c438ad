using UnityEngine;

namespace Utils
{
    // Plays the sound of its source in a loop until stopped
    public class SoundLooper : MonoBehaviour
    {
        private AudioSource m_source;

        //=====================================================
        void Awake()
        {
            m_source = GetComponent<AudioSource>();
            m_source.loop = true;
            m_source.Play();
        }
        //=====================================================
        public void Stop()
        {
            m_source.Stop();
        }
    }
}
