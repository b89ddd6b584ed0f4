/*
 * Plays tones by clip name, either through a native engine shared by all players or on a pool of
 * AudioSources. AndroidAudioManager is a lazily created singleton that holds the engine and an
 * enabled flag. AudioManager consults it in two places: AddClip preloads whenever an engine is
 * set, and PlayTone plays through the engine only when it is set and enabled. Otherwise PlayTone
 * reuses or creates a source under the current parent and records how long the tone should last;
 * FrameUpdate counts that time down and stops the source. Init must run first, since it creates
 * the collections every other method uses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PTAudioFoundation
{
    /// <summary>
    /// Holds the native engine the game hands in. AudioManager plays through it while it is set
    /// and enabled.
    /// </summary>
    public class AndroidAudioManager
    {
        /// <summary>
        /// Created on the first getInstance call and shared by every AudioManager, so an engine set
        /// through any player reaches them all.
        /// </summary>
        static AndroidAudioManager s_Instance;

        IAudioEngine m_Engine;
        bool m_bEnabled = true;

        public static AndroidAudioManager getInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new AndroidAudioManager();
            }
            return s_Instance;
        }

        public void SetAudioEngine(IAudioEngine engine)
        {
            m_Engine = engine;
        }

        public void EnableEngine(bool bEnable)
        {
            m_bEnabled = bEnable;
        }

        public IAudioEngine GetAudioEngine()
        {
            return m_Engine;
        }

        /// <summary>
        /// Returns null while the engine is disabled, which makes PlayTone fall back to
        /// AudioSources even though an engine is set.
        /// </summary>
        public IAudioEngine GetEnabledEngine()
        {
            return m_bEnabled ? m_Engine : null;
        }
    }

    public class AudioManager
    {
        Dictionary<string, AudioClip> m_Clips;
        List<AudioSource> m_Sources;
        // Seconds left for the tone on the source at the same index: its delay plus its clip's length.
        List<float> m_RemainTimes;
        Transform m_SourceParent;

        public void Init()
        {
            m_Clips = new Dictionary<string, AudioClip>();
            m_Sources = new List<AudioSource>();
            m_RemainTimes = new List<float>();
        }

        public void SetAudioSourceParent(Transform parent)
        {
            m_SourceParent = parent;
            for (int i = 0; i < m_Sources.Count; i++)
            {
                m_Sources[i].transform.parent = parent;
            }
        }

        public void AddClip(AudioClip clip)
        {
            // Adding a clip under a name that is already loaded replaces the old clip.
            m_Clips[clip.name] = clip;

            // This asks for the set engine rather than the enabled one, so clips are preloaded
            // even while the engine is disabled.
            IAudioEngine engine = AndroidAudioManager.getInstance().GetAudioEngine();
            if (engine != null)
            {
                engine.PreLoadSFX(clip);
            }
        }

        /// <summary>
        /// Returns the AudioSource the tone plays on, or null when it plays through the engine or
        /// the clip is unknown.
        /// </summary>
        public AudioSource PlayTone(string clipID, float volume, float delay)
        {
            AudioClip clip;
            if (!m_Clips.TryGetValue(clipID, out clip))
                return null;

            IAudioEngine engine = AndroidAudioManager.getInstance().GetEnabledEngine();
            if (engine != null)
            {
                engine.PlaySFX(clipID, delay, volume);
                return null;
            }

            // Reuses the first idle source; a new one is made only when every source is playing.
            // Its remaining time of 0 is appended at the same time, so both lists keep matching
            // indices.
            int index = m_Sources.FindIndex(source => !source.isPlaying);
            if (index < 0)
            {
                GameObject obj = new GameObject("PTAudioSource" + m_Sources.Count);
                obj.transform.parent = m_SourceParent;
                m_Sources.Add(obj.AddComponent<AudioSource>());
                m_RemainTimes.Add(0f);
                index = m_Sources.Count - 1;
            }

            AudioSource pSource = m_Sources[index];
            pSource.clip = clip;
            pSource.volume = volume;
            pSource.PlayDelayed(delay);
            // For example, a delay of 0.25 s on a 1 s clip gives 1.25 s.
            m_RemainTimes[index] = delay + clip.length;
            return pSource;
        }

        public void FrameUpdate(float dt)
        {
            for (int i = 0; i < m_Sources.Count; i++)
            {
                if (!m_Sources[i].isPlaying)
                    continue;

                // Only playing sources count down; a source that reaches 0 or below is stopped,
                // which frees it for PlayTone to reuse.
                m_RemainTimes[i] -= dt;
                if (m_RemainTimes[i] <= 0f)
                {
                    m_Sources[i].Stop();
                }
            }
        }

        public int PlayingSourceNum
        {
            get
            {
                return m_Sources.FindAll(source => source.isPlaying).Count;
            }
        }
    }
}
