/*
 * Drives background music and sound effects through one shared AudioSource, gated by a mute flag
 * and separate music and effect switches. Music follows the source's Play and Stop, while effects
 * use PlayOneShot and can be held back until a clip's length has passed since it last played.
 */
using IXBERO.Core;
using UnityEngine;
using System.Collections.Generic;

namespace LanvoRix
{
    [RequireComponent(typeof(AudioSource))]
    public abstract class AudioManager<T> : SingletonMonobehaviour<T> where T : AudioManager<T>
    {
        [SerializeField, SelfReference]
        protected AudioSource _audioSource;
        
        /// <summary>
        /// These flags start false, so nothing plays until EnableMusic or EnableSFX turns it on.
        /// </summary>
        private bool _musicEnabled;
        private bool _sfxEnabled;
        private bool _muted;
        
        Dictionary<string, float> _clipLastPlayTime = new Dictionary<string, float>();
        
        public void Mute()
        {
            _muted = true;

            if (_musicEnabled)
            {
                _audioSource.Stop();
            }
        }

        public void Unmute()
        {
            _muted = false;

            if (_musicEnabled)
            {
                _audioSource.Play();
            }
        }
        
        public void EnableMusic(bool enabled)
        {
            _musicEnabled = enabled;

            if (!_muted && _musicEnabled && !_audioSource.isPlaying)
            {
                _audioSource.Play();
            }
            else if (_muted || !_musicEnabled)
            {
                if (_audioSource.isPlaying)
                {
                    _audioSource.Stop();
                }
            }
        }
        
        public void EnableSFX(bool enabled)
        {
            _sfxEnabled = enabled;
        }

        public void PlayClip(AudioClip clip, float volumeScale)
        {
            PlayClip(clip, volumeScale, false);
        }

        public void PlayClip(AudioClip clip, float volumeScale, bool playOneAtATime)
        {
            if (!_muted && _sfxEnabled)
            {
                float lastPlayTime;

                // With a 2-second clip last played at 10.0, a call at 11.5 gives 1.5, which is not
                // above 2, so it is skipped; a call at 12.1 plays.
                if (!playOneAtATime || !_clipLastPlayTime.TryGetValue(clip.name, out lastPlayTime) || Time.realtimeSinceStartup-lastPlayTime > clip.length)
                {
                    _audioSource.PlayOneShot(clip, volumeScale);

                    if (playOneAtATime)
                        _clipLastPlayTime[clip.name] = Time.realtimeSinceStartup;
                }
            }
        }
    }
}
