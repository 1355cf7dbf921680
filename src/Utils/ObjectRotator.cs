/*
 * Spins this object about z by Speed degrees per second each physics step, and keeps its
 * AudioSource looping while sound is on. With a positive Period, it counts degrees turned in
 * Total. Once Total passes Period, it resets the count, stays enabled only if Again, and calls
 * StopAudio(true) if the audio was not already stopped. MovingPlatform rescales Speed and KillZone
 * resets Total from outside.
 */
using MelviNor.NinjaWorm.Core;
using UnityEngine;

namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Belirlenen objeyi sürekli hareket ettirmeye yarayan script
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class ObjectRotator : MonoBehaviour
    {
        public float Speed;
        public float Period;
        public bool Again;
        public float Total;
        // This field is for repetitive audio loop time
        public float AudioTime; 
        private AudioSource _audio;
        private bool _audioStopped;

        private void Awake()
        {
            _audio = GetComponent<AudioSource>();
            if(_audio != null)
            {
                _audio.clip.LoadAudioData();
            }
        }
        private void FixedUpdate()
        {
            float step = Speed * Time.deltaTime;
            PlayAudio();            

            if (Period > 0)
            {
                if( Total <= Period)
                {
                    // Total grows by the absolute step, so negative speeds count too. The check
                    // runs before the turn, so a period can end up to one step past Period; for
                    // example, Period 90 with 1.8-degree steps ends a little past 90 degrees.
                    Total += Mathf.Abs(step);
                    transform.Rotate(0, 0, step);
                }
                else if(Total > Period)
                {
                    // Total is reset before disabling, so a re-enabled rotator starts a full
                    // period again.
                    Total = 0;
                    gameObject.GetComponent<ObjectRotator>().enabled = Again;
                    if (!_audioStopped)
                    {
                        StopAudio(true);
                    }
                }
            } 
            else
            {
                transform.Rotate(0, 0, step);
            }
        }
        private void PlayAudio()
        {
            if (_audio != null)
            {
                if (PlayerProfile.Instance.VolumeOn)
                {
                    if (!_audio.isPlaying)
                    {
                        if (!_audioStopped)
                        {
                            // Each time the clip finishes, it restarts from AudioTime, which is
                            // how the sound loops.
                            _audio.time = this.AudioTime;
                            _audio.Play();
                        }
                        else
                        {
                            // Once _audioStopped is set, the clip is kept stopped until
                            // StopAudio(false) clears the flag.
                            _audio.Stop();
                        }
                    }
                }
                else
                {
                    if (_audio.isPlaying)
                    {
                        _audio.Pause();
                    }
                }
            }
        }
        public void StopAudio(bool audioStopped)
        {
            // Has no effect when AudioTime is above 0.1, so rotators that loop from a later offset
            // keep playing and never set the flag.
            if (_audio != null && AudioTime <= 0.1f)
            {
                _audioStopped = audioStopped;
                _audio.Stop();
            }
        }
    }
}
