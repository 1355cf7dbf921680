using UnityEngine;

namespace MelviNor.NinjaWorm.Core
{
    /// <summary>
    /// Plays the game's sound effects. Each effect is an AudioSource on a child named as the effect.
    /// </summary>
    public class SfxManager : Singleton<SfxManager>
    {
        /// <summary>
        /// A time of 0 or more starts the clip there; -1 starts it where it stands. A playing
        /// effect is left alone unless restart is set.
        /// </summary>
        public void PlaySfx(string sfxName, bool stopOthers, bool restart, float time)
        {
            if (!PlayerProfile.Instance.VolumeOn) return;

            if (stopOthers)
            {
                foreach (Transform sfx in transform)
                {
                    if (sfx.name != sfxName) sfx.GetComponent<AudioSource>().Stop();
                }
            }

            AudioSource source = Sfx(sfxName);
            if (source.isPlaying)
            {
                if (!restart) return;
                source.Stop();
            }

            if (time >= 0) source.time = time;
            source.Play();
        }

        public void PlaySfxAtTime(string sfxName, float time)
        {
            PlaySfx(sfxName, false, true, time);
        }

        public void StopSfx(string sfxName)
        {
            Sfx(sfxName).Stop();
        }

        private AudioSource Sfx(string sfxName)
        {
            return transform.Find(sfxName).GetComponent<AudioSource>();
        }
    }
}
