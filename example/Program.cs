// The game's part: plays a score file through PTPlayer frame by frame.
// Usage: dotnet run --project example -- SCORE.json [--unity]
using System;
using System.Collections.Generic;
using System.IO;
using PTAudioFoundation;
using UnityEngine;

/// <summary>
/// Prints each engine call instead of playing it; while this engine is set and enabled, no tone
/// reaches an AudioSource.
/// </summary>
class PrintingEngine : IAudioEngine
{
    public void Init()
    {
        Console.WriteLine("engine: Init");
    }

    public void PreLoadSFX(AudioClip clip)
    {
        Console.WriteLine("engine: PreLoadSFX " + clip.name);
    }

    public void PlaySFX(string clipID, float delaytime, float volume = 1.0f)
    {
        Console.WriteLine("engine: PlaySFX " + clipID + " volume " + volume + " delay " + delaytime.ToString("0.###"));
    }
}

static class Program
{
    static readonly string[] s_Kinds = { "stop", "normal", "held", "double" };

    static int Main(string[] args)
    {
        PTPlayer player = new PTPlayer(new PrintingEngine());
        // With --unity the engine stays set but is disabled, so clips are still preloaded through
        // it while tones play on AudioSources.
        if (Array.IndexOf(args, "--unity") >= 0)
        {
            player.EnablePTAudioEngine(false);
        }
        player.SetSoundObjParent(new GameObject("Sounds").transform);

        foreach (string note in new[] { "C", "D", "E", "F", "G", "A", "B" })
        {
            // 11025 samples at 44100 Hz make each note a 0.25 s clip; scores refer to each clip by
            // its note name.
            player.LoadSoundData(AudioClip.Create(note, 11025, 1, 44100, false));
        }

        if (!player.LoadMusic(File.ReadAllText(args[0])))
        {
            Console.Error.WriteLine("not a score: " + args[0]);
            return 1;
        }

        List<BeatData> beats;
        player.GetBeatDatas(out beats);
        Console.WriteLine("BPM " + player.BPM + ", base beat " + player.BaseBeat);
        foreach (BeatData beat in beats)
        {
            Console.WriteLine(s_Kinds[beat.BeatType] + " x" + beat.BeatTime);
        }

        const float step = 0.05f;
        player.SetPlayMode(PTPlayMode.WaitFinish);
        for (float time = 0f; player.GetRemainingLength() > 0; time += step)
        {
            int remaining = player.GetRemainingLength();
            player.PlaySound();
            // In WaitFinish mode PlaySound does nothing while the current beat lasts, so a drop in
            // the remaining count shows that a beat started in this step.
            if (player.GetRemainingLength() < remaining)
            {
                // With remaining beats left before the call, the beat just started sits at Count -
                // remaining; for example, 4 beats with 4 remaining gives index 0.
                if (beats[beats.Count - remaining].BeatType == 3)
                {
                    player.PlayDoubleSound();
                }
                Console.WriteLine("t=" + time.ToString("0.00") + "s remaining " + player.GetRemainingLength() + " playing " + player.GetCurPlayingNum());
            }
            // The loop ends as soon as the last beat starts, without waiting for that beat to
            // finish.
            player.FrameUpdate(step);
        }
        return 0;
    }
}
