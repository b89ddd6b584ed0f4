/*
 * Wraps an audio engine and two managers into a player that turns parsed music data into a queue
 * of beats and plays them one at a time. The constructor passes the engine to AndroidAudioManager
 * and initializes DataManager and AudioManager. LoadMusic or ReloadMusic then fills the queue from
 * DataManager's music data. Each PlaySound call dequeues the next beat and makes it the current
 * beat, which FrameUpdate advances alongside AudioManager. GetBeatDatas derives a list of beat
 * types and lengths from the same data without touching the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace PTAudioFoundation
{
    /// <summary>
    /// PTPlayer calls Init once during construction and hands the instance to AndroidAudioManager.
    /// </summary>
    public interface IAudioEngine
    {
        //init
        void Init();

        //preload sfx audio
        void PreLoadSFX(AudioClip clip);

        //play sfx audio
        void PlaySFX(string clipID, float delaytime, float volume = 1.0f);
    }

    #region Data Struct

    /// <summary>
    /// Each value is a distinct single bit, from 1 up to 1024, so values can be OR-ed together.
    /// </summary>
    public enum TonePlayMethod
    {
        StopMark = 1 << 0,       //养个停止符的位置
        Simple = 1 << 1,       //单音
        Chord = 1 << 2,       //和弦：同时发音
        Arpeggio = 1 << 3,       //分解和弦：先发最低音 然后发高音
        Legato = 1 << 4,       //连奏：当前音的松开跟下一个音的播放交叉进行（节拍中的点被没收）
        Staccato = 1 << 5,       //断奏：长短不等的音（线）
        Wave = 1 << 6,       //波奏：先发中间的音 然后一起散开
        Trill = 1 << 7,       //颤音：双钧颤 进行多次（n次 / 每秒）
        Echo = 1 << 8,       //回音：一个音会在结尾出现
        LAppoggiatura = 1 << 9,  //倚音：特殊的颤音 后发
        SAppoggiatura = 1 << 10, //短倚音：先发后 尾音比较靠后
    }

    public class PTPlayer
    {
        DataManager m_DataMgr;
        AudioManager m_AudioMgr;

        /// <summary>
        /// Beats not yet played, in the order FillData read them; PlaySound removes them from the
        /// front.
        /// </summary>
        Queue<PTBeat> m_Beats;
        /// <summary>
        /// Last beat handed out by PlaySound, and the only beat that FrameUpdate, StopSound and
        /// PlayDoubleSound act on.
        /// </summary>
        PTBeat m_pCurBeat;

        int m_BPM;
        /// <summary>
        /// Taken from the first music list entry; GetBeatDatas multiplies it by 32 to get the
        /// longest node time that still counts as one beat.
        /// </summary>
        float m_BaseBeat;

        PTPlayMode m_PlayMode = PTPlayMode.Continuous;

        /// <summary>
        /// Init runs only for a non-null engine, but the engine reference is passed to
        /// AndroidAudioManager either way. Both managers are initialized before the queue is
        /// created.
        /// </summary>
        public PTPlayer(IAudioEngine engine)
        {
            if (engine != null)
            {
                engine.Init();
            }
            AndroidAudioManager.getInstance().SetAudioEngine(engine);

            if (m_DataMgr == null)
            {
                m_DataMgr = new DataManager();
            }

            if (m_AudioMgr == null)
            {
                m_AudioMgr = new AudioManager();
            }

            m_DataMgr.Init();
            m_AudioMgr.Init();

            m_Beats = new Queue<PTBeat>();
        }

        public void SetSoundObjParent(Transform transform)
        {
            if (m_AudioMgr != null)
            {
                m_AudioMgr.SetAudioSourceParent(transform);
            }
        }

        public void LoadSoundData(AudioClip pClip)
        {
            m_AudioMgr.AddClip(pClip);
        }

        /// <summary>
        /// On parse failure this returns false and leaves the previous queue and current beat
        /// untouched; on success it discards them and rebuilds the queue.
        /// </summary>
        public bool LoadMusic(string jsonstr)
        {
            if (m_DataMgr == null)
                return false;

            if (!m_DataMgr.LoadMusic(jsonstr))
                return false;

            m_Beats.Clear();
            m_pCurBeat = null;

            FillData();

            return true;
        }

        /// <summary>
        /// Rebuilds the queue from data DataManager already holds, without parsing again, and
        /// returns silently if nothing has been loaded.
        /// </summary>
        public void ReloadMusic()
        {
            if (m_DataMgr.GetMusicData() == null)
                return;

            if (m_Beats == null)
                return;

            m_Beats.Clear();
            m_pCurBeat = null;

            FillData();
        }

        /// <summary>
        /// Appends one PTBeat per non-null node, walking the lists in order and the nodes within
        /// each list in order. It does not clear the queue itself, so callers clear it first to
        /// avoid duplicates.
        /// </summary>
        void FillData()
        {
            MusicData curMusicData = m_DataMgr.GetMusicData();
            if (curMusicData != null)
            {
                // Tempo comes only from the first list; with no lists the previous BPM and base
                // beat stay.
                if (curMusicData.m_List.Count > 0)
                {
                    m_BPM = curMusicData.m_List[0].m_BaseBPM;
                    m_BaseBeat = curMusicData.m_List[0].m_BaseBeats;
                }

                for (int i = 0; i < curMusicData.m_List.Count; i++)
                {
                    for (int j = 0; j < curMusicData.m_List[i].m_NodeDatas.Count; j++)
                    {
                        if (curMusicData == null ||
                            curMusicData.m_List == null || curMusicData.m_List[i] == null ||
                            curMusicData.m_List[i].m_NodeDatas == null || curMusicData.m_List[i].m_NodeDatas[j] == null)
                        {
                            continue;
                        }

                        PTBeat beat = new PTBeat();

                        AudioTone[] otherTones = null;
                        // An empty OtherTones list is passed as null, the same as a missing one.
                        if (curMusicData.m_List[i].m_NodeDatas[j].OtherTones != null && curMusicData.m_List[i].m_NodeDatas[j].OtherTones.Count > 0)
                        {
                            otherTones = curMusicData.m_List[i].m_NodeDatas[j].OtherTones.ToArray();
                        }

                        beat.InitBeat(
                            curMusicData.m_List[i].m_NodeDatas[j].NodeTime,
                            curMusicData.m_List[i].m_NodeDatas[j].MainTones,
                            otherTones,
                            curMusicData.m_List[i].m_NodeDatas[j].DoubleTones);

                        m_Beats.Enqueue(beat);
                    }
                }
            }
        }

        /// <summary>
        /// Produces one BeatData per non-null node, in the same order FillData enqueues beats. It
        /// also overwrites BPM and BaseBeat from the first list, as FillData does.
        /// </summary>
        public void GetBeatDatas(out List<BeatData> datas)
        {
            datas = new List<BeatData>();

            MusicData curMusicData = m_DataMgr.GetMusicData();
            if (curMusicData != null)
            {
                if (curMusicData.m_List.Count > 0)
                {
                    m_BPM = curMusicData.m_List[0].m_BaseBPM;
                    m_BaseBeat = curMusicData.m_List[0].m_BaseBeats;
                }

                for (int i = 0; i < curMusicData.m_List.Count; i++)
                {
                    for (int j = 0; j < curMusicData.m_List[i].m_NodeDatas.Count; j++)
                    {
                        if (curMusicData == null ||
                            curMusicData.m_List == null || curMusicData.m_List[i] == null ||
                            curMusicData.m_List[i].m_NodeDatas == null || curMusicData.m_List[i].m_NodeDatas[j] == null)
                        {
                            continue;
                        }

                        BeatData beat = new BeatData();
                        beat.BeatType = 1;
                        float time = 1.0f;

                        // Example: base beat 1.5 gives maxTime 48; the float product is truncated
                        // toward zero.
                        long maxTime = (long)(32f * m_BaseBeat);
                        bool bNoMainTone = false;
                        bool bNoOtherTone = false;

                        if (curMusicData.m_List[i].m_NodeDatas[j].MainTones == null)
                            bNoMainTone = true;
                        else if (curMusicData.m_List[i].m_NodeDatas[j].MainTones.Length == 0)
                            bNoMainTone = true;

                        if (curMusicData.m_List[i].m_NodeDatas[j].OtherTones == null)
                            bNoOtherTone = true;
                        else if (curMusicData.m_List[i].m_NodeDatas[j].OtherTones.Count == 0)
                            bNoOtherTone = true;

                        // Type 0 marks a node with neither main nor other tones. The later checks
                        // can still overwrite it, so a long silent node becomes type 2, and one
                        // with double tones becomes type 3.
                        if (bNoMainTone && bNoOtherTone)
                        {
                            beat.BeatType = 0;      //stop
                        }

                        // Example: with maxTime 32, NodeTime 80 gives type 2 and time 2.5; a
                        // NodeTime of 32 or less keeps time 1.
                        if (curMusicData.m_List[i].m_NodeDatas[j].NodeTime > maxTime)
                        {
                            beat.BeatType = 2;      // 延长
                            time = (float)curMusicData.m_List[i].m_NodeDatas[j].NodeTime / maxTime;
                        }
                        else
                        {
                            time = 1.0f;
                        }
                        beat.BeatTime = time;

                        // Double tones take precedence over every earlier type and reset the time
                        // to 1, even for a long node.
                        if (curMusicData.m_List[i].m_NodeDatas[j].DoubleTones != null && curMusicData.m_List[i].m_NodeDatas[j].DoubleTones.Length > 0)
                        {
                            beat.BeatType = 3;      // Double Note
                            beat.BeatTime = 1;

                        }

                        datas.Add(beat);
                    }
                }
            }
        }

        public int GetBeatsCount()
        {
            if (m_Beats == null)
                return 0;

            return m_Beats.Count;
        }

        /// <summary>
        /// Does nothing when the queue is empty. In WaitFinish mode, a call made while the current
        /// beat still reports playing is ignored and the beat stays queued. In Continuous mode, the
        /// next beat always starts and replaces the current one, so FrameUpdate and StopSound no
        /// longer reach the earlier beat.
        /// </summary>
        public void PlaySound()
        {
            if (m_Beats.Count > 0)
            {
                switch (m_PlayMode)
                {
                    case PTPlayMode.WaitFinish:
                        {
                            if (m_pCurBeat != null && m_pCurBeat.IsPlaying())
                            {
                                return;
                            }

                            PTBeat beat = m_Beats.Dequeue();
                            beat.PlayBeat(m_AudioMgr, m_BPM, true);
                            m_pCurBeat = beat;
                        }
                        break;

                    case PTPlayMode.Continuous:
                        {
                            PTBeat beat = m_Beats.Dequeue();
                            beat.PlayBeat(m_AudioMgr, m_BPM, false);
                            m_pCurBeat = beat;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Plays one clip directly through AudioManager with zero delay, bypassing the beat queue
        /// and the current beat.
        /// </summary>
        public void PlayAudio(string clipid, float volume)
        {
            m_AudioMgr.PlayTone(clipid, volume, 0f);
        }

        /// <summary>
        /// The delay is half of BeatTime*60/(BPM*32), minus PassedTime. Example: BeatTime 32 and
        /// BPM 60 give 0.5, and with PassedTime 0.2 the delay is 0.3. A negative result is clamped
        /// to 0, so the double tones play at once.
        /// </summary>
        public void PlayDoubleSound()
        {
            if (m_pCurBeat != null)
            {
                float delayTime = (m_pCurBeat.BeatTime * 60f) / (2 * m_BPM * 32f) - m_pCurBeat.PassedTime;
                if (delayTime < 0f)
                    delayTime = 0f;
                m_pCurBeat.PlayDouble(m_AudioMgr, m_BPM, delayTime);
            }
        }

        /// <summary>
        /// Stops only a current beat that reports playing; beats still in the queue are kept.
        /// </summary>
        public void StopSound()
        {
            if (m_pCurBeat == null || !m_pCurBeat.IsPlaying())
            {
                return;
            }

            m_pCurBeat.StopBeat(m_AudioMgr);
        }


        /// <summary>
        /// Returns the same value as GetBeatsCount: the number of beats still waiting in the queue.
        /// </summary>
        public int GetRemainingLength()
        {
            if (m_Beats == null)
                return 0;

            return m_Beats.Count;
        }

        /// <summary>
        /// AudioManager is updated before the current beat, and only that one beat receives dt.
        /// </summary>
        public void FrameUpdate(float dt)
        {
            if (m_AudioMgr != null)
            {
                m_AudioMgr.FrameUpdate(dt);
            }

            if (m_pCurBeat != null)
            {
                m_pCurBeat.FrameUpdate(dt);
            }
        }

        /// <summary>
        /// PlaySound reads this value each time it starts a beat, but the next LoadMusic,
        /// ReloadMusic or GetBeatDatas call overwrites it from the music data.
        /// </summary>
        public int BPM
        {
            set
            {
                m_BPM = value;
            }
            get
            {
                return m_BPM;
            }
        }

        public float BaseBeat
        {
            set
            {
                m_BaseBeat = value;
            }
            get
            {
                return m_BaseBeat;
            }
        }

        public void SetPlayMode(PTPlayMode mode)
        {
            m_PlayMode = mode;
        }

        public void EnablePTAudioEngine(bool bEnable)
        {
            AndroidAudioManager.getInstance().EnableEngine(bEnable);
        }

        public int GetCurPlayingNum()
        {
            if (m_AudioMgr == null)
                return 0;

            return m_AudioMgr.PlayingSourceNum;
        }
    }

    public struct BPMData
    {
        public long baseBPM;
        public long levelupBPM;
    }

    /// <summary>
    /// WaitFinish is 0 and Continuous is implicitly 1; a new PTPlayer starts in Continuous.
    /// </summary>
    public enum PTPlayMode
    {
        WaitFinish = 0,
        Continuous
    }

    #endregion    
}
