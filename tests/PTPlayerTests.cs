/*
 * Checks PTPlayer end to end with a four-node song and five 1 s clips, using either a recording
 * engine or none, in which case tones play on AudioSources counted by GetCurPlayingNum. The tests
 * cover engine routing, source parenting, score loading, beat data, both play modes, double tones
 * and stopping. Every test builds its player through NewPlayer, which loads the clips before the
 * score.
 */
using System.Collections.Generic;
using PTAudioFoundation;
using UnityEngine;
using Xunit;

// One class, so no two tests share the AndroidAudioManager singleton at once.
public class PTPlayerTests
{
    // At 120 BPM a node of 32 lasts 0.5 s; every clip lasts 1 s.
    const string Song = @"{'m_List':[{'m_BaseBPM':120,'m_BaseBeats':1,'m_NodeDatas':[
        {'NodeTime':32,'MainTones':[{'ClipID':'C'},{'ClipID':'E','Volume':0.5}]},
        {'NodeTime':64,'MainTones':[{'ClipID':'D'}],'OtherTones':[{'ClipID':'F'}]},
        {'NodeTime':32,'MainTones':[{'ClipID':'E'}],'DoubleTones':[{'ClipID':'G','Volume':0.8}]},
        {'NodeTime':32}]}]}";

    class RecordingEngine : IAudioEngine
    {
        public List<string> Calls = new List<string>();

        public void Init()
        {
            Calls.Add("Init");
        }

        public void PreLoadSFX(AudioClip clip)
        {
            Calls.Add("PreLoad " + clip.name);
        }

        public void PlaySFX(string clipID, float delaytime, float volume = 1.0f)
        {
            Calls.Add(clipID + " " + delaytime.ToString("0.00") + " " + volume);
        }
    }

    static PTPlayer NewPlayer(IAudioEngine engine)
    {
        PTPlayer player = new PTPlayer(engine);
        foreach (string note in new[] { "C", "D", "E", "F", "G" })
        {
            // 1000 samples at 1000 Hz make each clip last 1 s, twice as long as a 32 node at 120
            // BPM.
            player.LoadSoundData(AudioClip.Create(note, 1000, 1, 1000, false));
        }
        Assert.True(player.LoadMusic(Song));
        return player;
    }

    [Fact]
    public void AnEngineIsInitedPreloadedAndPlaysAtTheVolume_NullPlaysOnAudioSources()
    {
        RecordingEngine engine = new RecordingEngine();
        PTPlayer player = NewPlayer(engine);
        player.PlayAudio("C", 0.3f);
        // Init comes first, then one preload per clip in load order, then the play with delay 0
        // and volume 0.3.
        Assert.Equal(new[] { "Init", "PreLoad C", "PreLoad D", "PreLoad E", "PreLoad F", "PreLoad G", "C 0.00 0.3" }, engine.Calls);
        Assert.Equal(0, player.GetCurPlayingNum());

        player = NewPlayer(null);
        player.PlayAudio("C", 1f);
        // The count must stay at 7: the second player, made with null, must not reach the first
        // engine through the shared singleton.
        Assert.Equal(7, engine.Calls.Count);
        Assert.Equal(1, player.GetCurPlayingNum());
    }

    [Fact]
    public void SoundObjectsHangUnderTheParent_IncludingOnesMadeBefore()
    {
        PTPlayer player = NewPlayer(null);
        player.PlayAudio("C", 1f);
        Transform parent = new GameObject("Sounds").transform;
        player.SetSoundObjParent(parent);
        player.PlayAudio("D", 1f);
        // C's source was made before the parent was set and is still playing, so D gets a second
        // source; both must end up under the parent.
        Assert.Equal(2, parent.childCount);
    }

    [Fact]
    public void ClipsPlayByName_UnknownIdsPlayNothing()
    {
        PTPlayer player = NewPlayer(null);
        player.PlayAudio("X", 1f);
        Assert.Equal(0, player.GetCurPlayingNum());
        player.PlayAudio("G", 1f);
        Assert.Equal(1, player.GetCurPlayingNum());
    }

    [Fact]
    public void LoadMusicQueuesOneBeatPerNode_AFailedLoadKeepsTheSong()
    {
        PTPlayer player = NewPlayer(null);
        Assert.Equal(4, player.GetBeatsCount());
        player.PlaySound();
        // An empty text, a JSON error, an object without m_List and an array each fail, and the
        // queue keeps its place: one more PlaySound leaves 2 of 4.
        foreach (string bad in new[] { "", "{", "{}", "[1]" })
        {
            Assert.False(player.LoadMusic(bad));
        }
        player.PlaySound();
        Assert.Equal(2, player.GetRemainingLength());
    }

    [Fact]
    public void ReloadMusicRefillsTheQueue()
    {
        PTPlayer player = NewPlayer(null);
        player.PlaySound();
        player.ReloadMusic();
        Assert.Equal(4, player.GetRemainingLength());
    }

    [Fact]
    public void GetBeatDatasGivesKindsTimesBPMAndBaseBeat()
    {
        PTPlayer player = NewPlayer(null);
        List<BeatData> datas;
        player.GetBeatDatas(out datas);
        // A node with only main tones gives 1, one with OtherTones gives 2, one with DoubleTones
        // gives 3 and one with no tones gives 0; each time is NodeTime / 32.
        Assert.Equal(new[] { 1, 2, 3, 0 }, datas.ConvertAll(d => d.BeatType));
        Assert.Equal(new[] { 1f, 2f, 1f, 1f }, datas.ConvertAll(d => d.BeatTime));
        Assert.Equal(120, player.BPM);
        Assert.Equal(1f, player.BaseBeat);
    }

    [Fact]
    public void WaitFinishSkipsWhileTheBeatPlays_ThenStopsItsTones()
    {
        PTPlayer player = NewPlayer(null);
        player.SetPlayMode(PTPlayMode.WaitFinish);
        player.PlaySound();
        // The first beat lasts 0.5 s, so at 0.4 s PlaySound is skipped while C and E still play.
        player.FrameUpdate(0.4f);
        player.PlaySound();
        Assert.Equal(3, player.GetRemainingLength());
        Assert.Equal(2, player.GetCurPlayingNum());

        // At 0.5 s the beat ends and stops its two tones, although their clips have 0.5 s left.
        player.FrameUpdate(0.1f);
        Assert.Equal(0, player.GetCurPlayingNum());
        player.PlaySound();
        Assert.Equal(2, player.GetRemainingLength());
    }

    [Fact]
    public void ContinuousPlaysEveryCall_TonesRingOn()
    {
        PTPlayer player = NewPlayer(null);
        player.PlaySound();
        player.PlaySound();
        Assert.Equal(2, player.GetRemainingLength());
        // Beat 1 ends, but each source still has 0.5 s of its 1 s left, so all four keep playing.
        player.FrameUpdate(0.5f);
        Assert.Equal(4, player.GetCurPlayingNum());
    }

    [Fact]
    public void PlayDoubleSoundWaitsForTheBeatsMidpoint()
    {
        RecordingEngine engine = new RecordingEngine();
        PTPlayer player = NewPlayer(engine);
        player.PlaySound();
        player.PlaySound();
        player.PlaySound();
        // Beat 3 lasts 0.5 s, so its midpoint is 0.25 s: at 0.1 s G is delayed 0.15 s, and at 0.4
        // s the midpoint has passed, giving a delay of 0.
        player.FrameUpdate(0.1f);
        player.PlayDoubleSound();
        player.FrameUpdate(0.3f);
        player.PlayDoubleSound();
        Assert.Equal(new[] { "G 0.15 0.8", "G 0.00 0.8" }, engine.Calls.GetRange(engine.Calls.Count - 2, 2));
    }

    [Fact]
    public void StopSoundStopsTheCurrentBeat_TheLastOneToo()
    {
        PTPlayer player = NewPlayer(null);
        player.PlaySound();
        player.PlaySound();
        player.StopSound();
        Assert.Equal(2, player.GetCurPlayingNum());

        Assert.True(player.LoadMusic("{'m_List':[{'m_BaseBPM':120,'m_NodeDatas':[{'NodeTime':32,'MainTones':[{'ClipID':'C'}]}]}]}"));
        // The new C takes the source D freed, so three play until StopSound stops C, even though
        // nothing is left queued.
        player.PlaySound();
        Assert.Equal(0, player.GetRemainingLength());
        player.StopSound();
        Assert.Equal(2, player.GetCurPlayingNum());
    }

    [Fact]
    public void EnablePTAudioEngineSwitchesBetweenEngineAndAudioSources()
    {
        RecordingEngine engine = new RecordingEngine();
        PTPlayer player = NewPlayer(engine);
        player.EnablePTAudioEngine(false);
        player.PlayAudio("C", 1f);
        player.EnablePTAudioEngine(true);
        player.PlayAudio("D", 1f);
        Assert.Equal("D 0.00 1", engine.Calls[engine.Calls.Count - 1]);
        Assert.Equal(1, player.GetCurPlayingNum());
    }

    [Fact]
    public void CurPlayingNumFallsAsTonesEnd_ADelayedToneLastsLonger()
    {
        PTPlayer player = NewPlayer(null);
        player.PlaySound();
        player.PlaySound();
        player.PlaySound();
        // Five tones plus G delayed to beat 3's midpoint: G needs 0.25 + 1 = 1.25 s, the others 1
        // s, so after 1 s only G plays.
        player.PlayDoubleSound();
        Assert.Equal(6, player.GetCurPlayingNum());
        player.FrameUpdate(1f);
        Assert.Equal(1, player.GetCurPlayingNum());
        player.FrameUpdate(0.25f);
        Assert.Equal(0, player.GetCurPlayingNum());
    }
}
