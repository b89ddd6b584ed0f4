using System.Collections.Generic;
using Newtonsoft.Json;

namespace PTAudioFoundation
{
    #region Data Struct

    /// <summary>
    /// A score as the JSON holds it: its sections in order.
    /// </summary>
    public class MusicData
    {
        public List<SectionData> m_List;
    }

    public class SectionData
    {
        public int m_BaseBPM;
        public float m_BaseBeats;
        public List<NodeData> m_NodeDatas;
    }

    public class NodeData
    {
        // Length of the node in 1/32 of a beat.
        public long NodeTime;
        public AudioTone[] MainTones;
        public List<AudioTone> OtherTones;
        public AudioTone[] DoubleTones;
    }

    public class AudioTone
    {
        public string ClipID;
        public float Volume = 1.0f;
    }

    public class BeatData
    {
        public int BeatType;
        public float BeatTime;
    }

    #endregion

    public class DataManager
    {
        MusicData m_MusicData;

        public void Init()
        {
            m_MusicData = null;
        }

        /// <summary>
        /// An empty text, broken JSON or JSON without a section list returns false and keeps the
        /// score loaded before.
        /// </summary>
        public bool LoadMusic(string json)
        {
            if (string.IsNullOrEmpty(json))
                return false;

            MusicData data;
            try
            {
                data = JsonConvert.DeserializeObject<MusicData>(json);
            }
            catch (JsonException)
            {
                return false;
            }

            if (data == null || data.m_List == null)
                return false;

            m_MusicData = data;
            return true;
        }

        public MusicData GetMusicData()
        {
            return m_MusicData;
        }
    }
}
