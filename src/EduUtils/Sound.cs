/*
 * Plays game sounds through AudioSources that sit on one hidden holder object owned by a lazily
 * made SoundManager. addSound wraps a clip in a SoundClip and records it. SoundClip.Play asks the
 * manager for an AudioSource only when it has none, so a source is made on first play and made
 * again after CleanUp or after the holder is destroyed. StopAll and CleanUp walk the recorded
 * clips. reset stops and frees them, destroys the holder and drops the instance, so the next
 * getInstance starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EduUtils.Sound
{
    /// <summary>
    /// A clip that a game holds: it plays on an AudioSource of the sound manager, made again when cleaned up
    /// </summary>
    public class SoundClip
    {
        readonly AudioClip clip;
        internal AudioSource source;

        internal SoundClip(AudioClip clip)
        {
            this.clip = clip;
        }

        public void Play()
        {
            // A destroyed AudioSource converts to false in Unity, so a clip whose source was
            // removed gets a fresh one on the current manager's holder.
            if (!source)
            {
                source = SoundManager.getInstance().createSource(clip);
            }
            source.Play();
        }
    }

    public class SoundManager
    {
        static SoundManager instance;

        GameObject holder;
        readonly List<SoundClip> clips = new List<SoundClip>();

        public static SoundManager getInstance()
        {
            // The holder is an ordinary scene object, so a scene load destroys it. A new manager
            // is then made with an empty clip list, and older SoundClips rebuild their sources on
            // it when played.
            if (instance == null || !instance.holder)
            {
                instance = new SoundManager { holder = new GameObject("SoundManager") };
            }
            return instance;
        }

        /// <summary>
        /// Stops and forgets the sounds of the previous game
        /// </summary>
        public static void reset()
        {
            if (instance != null)
            {
                instance.StopAll();
                instance.CleanUp();
                // Object.Destroy takes effect at the end of the frame. Because instance is nulled
                // at once, a getInstance later in the same frame builds a new holder rather than
                // reusing the dying one.
                Object.Destroy(instance.holder);
            }
            instance = null;
        }

        public SoundClip addSound(AudioClip clip, string group = "")
        {
            SoundClip soundClip = new SoundClip(clip);
            clips.Add(soundClip);
            return soundClip;
        }

        public List<SoundClip> addSounds(AudioClip[] audioClips, string group = "")
        {
            List<SoundClip> soundClips = new List<SoundClip>();
            foreach (AudioClip clip in audioClips)
            {
                soundClips.Add(addSound(clip, group));
            }
            return soundClips;
        }

        public void Play(SoundClip clip)
        {
            clip.Play();
        }

        public bool IsPlaying(SoundClip clip)
        {
            // False for a clip that was never played, or whose source was destroyed.
            return clip.source && clip.source.isPlaying;
        }

        public void StopAll()
        {
            foreach (SoundClip clip in clips)
            {
                if (clip.source)
                {
                    clip.source.Stop();
                }
            }
        }

        /// <summary>
        /// Frees the AudioSources and forgets the clips
        /// </summary>
        public void CleanUp()
        {
            foreach (SoundClip clip in clips)
            {
                if (clip.source)
                {
                    Object.Destroy(clip.source);
                }
                // Nulled so that a SoundClip a game still holds creates a new source on its next
                // Play.
                clip.source = null;
            }
            clips.Clear();
        }

        internal AudioSource createSource(AudioClip clip)
        {
            AudioSource source = holder.AddComponent<AudioSource>();
            source.clip = clip;
            return source;
        }
    }
}
