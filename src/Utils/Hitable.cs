/*
 * Plays its AudioSource when a collider tagged HitObjectTag enters its trigger while sound is on.
 * A clip that is already playing is not restarted.
 */
using MelviNor.NinjaWorm.Core;
using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Belirlenen etiketteki obje temas ettiğinde sesi çalar
    /// </summary>
    public class Hitable : MonoBehaviour
    {
        public string HitObjectTag;
        private AudioSource _audio;
        
        private void Awake()
        {
            _audio = transform.GetComponent<AudioSource>();
            // Loads the clip data up front, so the first hit does not wait on loading.
            _audio.clip.LoadAudioData();
        }
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.tag == HitObjectTag && PlayerProfile.Instance.VolumeOn)
            {
                PlayAudio();
            }
        }
        private void PlayAudio()
        {
            if (_audio != null && !_audio.isPlaying)
            {
                _audio.Play();
            }
        }
    }
}
