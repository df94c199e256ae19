/*
 * Turns an action track's clips into one-shot calls on the bound TimelinePlayerWithTrackChapter.
 * Each frame it scans the inputs, and when an input is at full weight and is not the one that
 * fired last, it records that index and runs that input's action. ResetValues runs the reset
 * action given by the track on the last player seen by ProcessFrame.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Solid.Timeline
{



    public class TimelinePlayerActionMixerBehaviour : ResetablePlayableBehaviour
    {
        public TimelinePlayerActionInfo ResetAction;

        // NOTE: This function is called at runtime and edit time.  Keep that in mind when setting the values of properties.
        private double lastTime = 0;

        private TimelinePlayerWithTrackChapter timelinePlayer;
        /// <summary>
        /// Index of the input that fired last; int.MaxValue means none has fired yet. It is never
        /// cleared here, so the same clip fires again only after another clip has fired in between.
        /// </summary>
        private int currentClip = int.MaxValue;

        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
        }
        public override void OnGraphStart(Playable playable)
        {
            base.OnGraphStart(playable);
        }
        public override void OnGraphStop(Playable playable)
        {
            base.OnGraphStop(playable);
        }
        public override void OnPlayableDestroy(Playable playable)
        {
            base.OnPlayableDestroy(playable);
        }
        public override void PrepareData(Playable playable, FrameData info)
        {
            base.PrepareData(playable, info);
        }

        /// <summary>
        /// Does nothing until ProcessFrame has stored a player, and nothing when the track gave no
        /// ResetAction.
        /// </summary>
        protected override void ResetValues()
        {
            if(timelinePlayer != null)
            {
                if(ResetAction != null)
                {
                    ExecuteAction(timelinePlayer, ResetAction);
                }
            }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {


            // Kept in the field so ResetValues can reach the player later; with no bound player,
            // the frame is skipped.
            timelinePlayer = playerData as TimelinePlayerWithTrackChapter;
            if (timelinePlayer == null)
            {
                return;
            }

            int inputCount = playable.GetInputCount();

            double time = playable.GetGraph().GetRootPlayable(0).GetTime();
            lastTime = time;

            for (int i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                ScriptPlayable<TimelinePlayerActionBehaviour> inputPlayable = (ScriptPlayable<TimelinePlayerActionBehaviour>)playable.GetInput(i);
                TimelinePlayerActionBehaviour input = inputPlayable.GetBehaviour();

                // Only an exact weight of 1 fires, so a clip that is still blending in or out does
                // not trigger.
                if (inputWeight == 1)
                {
                    if(currentClip != i)
                    {
                        currentClip = i;
                        ExecuteAction(timelinePlayer, input.Info);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the action onto player calls. Chapter jumps choose between the name and the index
        /// by Identifier and then pause or play; unlisted values do nothing.
        /// </summary>
        private void ExecuteAction(TimelinePlayerWithTrackChapter timelinePlayer, TimelinePlayerActionInfo info)
        {
            switch (info.Action)
            {
                case TimelinePlayAction.Play:
                    timelinePlayer.Play();
                    break;
                case TimelinePlayAction.Pause:
                    timelinePlayer.Pause();
                    break;
                case TimelinePlayAction.JumpToChapterAndPause:
                    if (info.Identifier == ChapterIdentifier.Name)
                    {
                        timelinePlayer.JumpToChapter(info.ChapterName);
                    }
                    else
                    {
                        timelinePlayer.JumpToChapter(info.ChapterIndex);
                    }
                    timelinePlayer.Pause();
                    break;
                case TimelinePlayAction.JumpToChapterAndPlay:
                    if (info.Identifier == ChapterIdentifier.Name)
                    {
                        timelinePlayer.JumpToChapter(info.ChapterName);
                    }
                    else
                    {
                        timelinePlayer.JumpToChapter(info.ChapterIndex);
                    }
                    timelinePlayer.Play();
                    break;
                case TimelinePlayAction.JumpToTime:
                    timelinePlayer.JumpToTime(info.JumpTime);
                    break;
                case TimelinePlayAction.Stop:
                    timelinePlayer.Stop();
                    break;
                case TimelinePlayAction.NextChapter:
                    timelinePlayer.JumpToNextChapter();
                    break;
                case TimelinePlayAction.PreviousChapter:
                    timelinePlayer.JumpToPreviousChapter();
                    break;
                default:
                    break;
            }
        }
    }
}
