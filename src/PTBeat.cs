/*
 * Plays one score node. InitBeat stores the node's length in 1/32 beats and its three tone groups.
 * PlayBeat turns the length into seconds for the given BPM and starts the main and other tones at
 * once; PlayDouble adds the double tones with a caller-chosen delay. FrameUpdate accumulates time
 * and ends the beat once the length has passed, stopping its tones only in wait-finish mode.
 * Sources are kept so StopBeat can stop them, but tones sent to the engine return no source and
 * are not stopped here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PTAudioFoundation
{
    /// <summary>
    /// One node of the score as it plays: it lasts BeatTime * 60 / (BPM * 32) seconds.
    /// </summary>
    public class PTBeat
    {
        long m_NodeTime;
        AudioTone[] m_MainTones;
        AudioTone[] m_OtherTones;
        AudioTone[] m_DoubleTones;

        /// <summary>
        /// Cleared only by StopBeat, so a beat played again without a stop keeps its earlier
        /// sources as well.
        /// </summary>
        List<AudioSource> m_Sources = new List<AudioSource>();
        float m_Length;
        float m_PassedTime;
        bool m_bPlaying;
        bool m_bWaitFinish;

        public void InitBeat(long nodeTime, AudioTone[] mainTones, AudioTone[] otherTones, AudioTone[] doubleTones)
        {
            m_NodeTime = nodeTime;
            m_MainTones = mainTones;
            m_OtherTones = otherTones;
            m_DoubleTones = doubleTones;
        }

        /// <summary>
        /// With waitFinish the tones are stopped once the beat's length has passed; without it
        /// they ring on.
        /// </summary>
        public void PlayBeat(AudioManager pAudioMgr, int bpm, bool waitFinish)
        {
            // For example, a node of 64 at 120 BPM gives 64 * 60 / 3840 = 1 s, and a node of 32
            // gives 0.5 s.
            m_Length = m_NodeTime * 60f / (bpm * 32f);
            m_PassedTime = 0f;
            m_bPlaying = true;
            m_bWaitFinish = waitFinish;

            PlayTones(pAudioMgr, m_MainTones, 0f);
            PlayTones(pAudioMgr, m_OtherTones, 0f);
        }

        public void PlayDouble(AudioManager pAudioMgr, int bpm, float delay)
        {
            PlayTones(pAudioMgr, m_DoubleTones, delay);
        }

        void PlayTones(AudioManager pAudioMgr, AudioTone[] tones, float delay)
        {
            // A group absent from the score's JSON is null and plays nothing.
            if (tones == null)
                return;

            for (int i = 0; i < tones.Length; i++)
            {
                AudioSource source = pAudioMgr.PlayTone(tones[i].ClipID, tones[i].Volume, delay);
                // A null source means the tone went to the engine or its clip ID is unknown;
                // neither can be stopped later.
                if (source != null)
                {
                    m_Sources.Add(source);
                }
            }
        }

        public bool IsPlaying()
        {
            return m_bPlaying;
        }

        public void StopBeat(AudioManager pAudioMgr)
        {
            m_bPlaying = false;
            for (int i = 0; i < m_Sources.Count; i++)
            {
                m_Sources[i].Stop();
            }
            m_Sources.Clear();
        }

        public void FrameUpdate(float dt)
        {
            if (!m_bPlaying)
                return;

            m_PassedTime += dt;
            // Using >= ends a beat on the frame where the accumulated time exactly reaches its
            // length.
            if (m_PassedTime >= m_Length)
            {
                m_bPlaying = false;
                if (m_bWaitFinish)
                {
                    // StopBeat never uses its manager argument, so null is enough here.
                    StopBeat(null);
                }
            }
        }

        public float BeatTime
        {
            get
            {
                // This is the raw node time in 1/32 beats, not seconds.
                return m_NodeTime;
            }
        }

        public float PassedTime
        {
            get
            {
                // Stops growing once the beat ends, because FrameUpdate then returns early.
                return m_PassedTime;
            }
        }
    }
}
