using System.Collections.Generic;
using Solid.Timeline;
using UnityEngine;
using UnityEngine.Timeline;

/// <summary>A chapter player on a timeline whose chapter track holds the given chapters.</summary>
public class ChapterPlayerScene : TimelineScene
{
    public readonly ChapterTrack ChapterTrack;
    public readonly TrackInfo TrackInfo = ScriptableObject.CreateInstance<TrackInfo>();
    public readonly TimelinePlayerWithTrackChapter Player;
    public readonly List<ChapterInfo> Infos = new List<ChapterInfo>();

    /// <summary>Chapters named A, B, C... of the given lengths, end to end from 0.</summary>
    public ChapterPlayerScene(params double[] lengths)
    {
        ChapterTrack = Timeline.CreateTrack<ChapterTrack>();
        Director.SetGenericBinding(ChapterTrack, TrackInfo);
        double start = 0;
        for (int i = 0; i < lengths.Length; i++)
        {
            var clip = Clip<ChapterAsset>(ChapterTrack, start, lengths[i]);
            var info = ((ChapterAsset)clip.asset).ChapterInfo;
            info.NameKey = ((char)('A' + i)).ToString();
            Infos.Add(info);
            start += lengths[i];
        }
        Player = Host.AddComponent<TimelinePlayerWithTrackChapter>();
        Player.PlayableDirector = Director;
    }

    /// <summary>Awake and Start on the frame loop.</summary>
    public ChapterPlayerScene Begin(params GameObject[] objects)
    {
        var all = new List<GameObject>(objects) { Host };
        Loop = new FrameLoop(all.ToArray());
        Loop.Begin();
        Loop.Step(0f);
        return this;
    }

    public string Current => Player.CurrentChapter.Value?.ChapterInfo.NameKey;
}
