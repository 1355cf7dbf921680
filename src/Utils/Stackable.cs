/*
 * Plays its AudioSource when it collides with another object carrying the same tag as itself. It
 * plays only while sound is on and the clip is not already playing.
 */
using MelviNor.NinjaWorm.Core;
using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Aynı etiketteki objeler çarpıştığında sesi çalar
    /// </summary>
    public class Stackable : MonoBehaviour
    {
        private AudioSource _audio;
        private void Start()
        {
            _audio = transform.GetComponent<AudioSource>();
            _audio.clip.LoadAudioData();
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.tag == transform.tag && PlayerProfile.Instance.VolumeOn)
            {
                if(!_audio.isPlaying)
                    _audio.Play();
            }
        }
    }
}
