/*
 * Plays this object's AudioSource while its Rigidbody2D moves at or above Threshold, and fades it
 * out once it slows. No sound plays in the first second after Start, and with PlayOnce the clip
 * plays only once.
 */
using MelviNor.NinjaWorm.Core;
using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Sürüklenen objenin hareket sesini kontrol eder
    /// </summary>
    public class Draggable : MonoBehaviour
    {
        public float Threshold = 1f;
        public bool PlayOnce;
        private bool _isCollisionEnter;
        private bool _isCollisionExit;
        private bool _isPlayed;
        private AudioSource _audio;
        private float _volume;
        private Rigidbody2D _body;
        private bool _start;

        private void Awake()
        {
            _audio = transform.GetComponent<AudioSource>();
            _audio.clip.LoadAudioData();
            _body = transform.GetComponent<Rigidbody2D>();
            _volume = _audio.volume;
            _start = true;
        }
        private void Start()
        {
            // Until InitializeSounds clears _start one second later, no sound plays, so movement
            // while the scene settles stays silent.
            Invoke("InitializeSounds", 1f);
        }
        private void FixedUpdate()
        {
            if (PlayerProfile.Instance.VolumeOn && !_start && !_isPlayed)
            {
                if (_body.velocity.magnitude >= Threshold && !_audio.isPlaying)
                {
                    // Restores the volume captured in Awake, since the fade below lowers it.
                    _audio.volume = _volume;
                    _audio.Play();
                    if (PlayOnce) { _isPlayed = true; }
                }
                else if (_body.velocity.magnitude < Threshold)
                {
                    // Fades at one volume unit per second. From 0.5 with 0.02-second steps, the
                    // clip stops after 25 steps.
                    _audio.volume -= Time.deltaTime; // Sesi kapat
                    if (_audio.volume <= 0)
                    {
                        _audio.Stop();
                    }
                }
            }
        }
        private void InitializeSounds()
        {
            CancelInvoke("InitializeSounds");
            _start = false;
        }
    }
}
