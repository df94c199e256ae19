/*
 * Settings asset bound to ChapterTrack, created from the Create asset menu under
 * Settings/Timeline/TrackInfo and serialized through Odin's SerializedScriptableObject. It stores
 * the track's UI feature type, tile and panel sizes, chapter layout and sorting options, a default
 * start time picked by StartTimeTypes, activation and save options, and progress bar style class
 * names.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Solid.Timeline
{
    [CreateAssetMenu(fileName = "TrackInfo", menuName = "Settings/Timeline/TrackInfo")]
    public class TrackInfo : SerializedScriptableObject
    {
        public enum FeatureTypes
        {
            NoUI,
            AnimationPlayer,
            ConfigurationHorizontal,
            ConfigurationList,
            ConfigurationGrid,
            MediaBrowser,
            InfoScreen,
            ConfigurationColor
        }
        /// <summary>
        /// Defaults to NoUI, the enum's first value.
        /// </summary>
        public TrackInfo.FeatureTypes FeatureType = FeatureTypes.NoUI;
        /// <summary>
        /// Tiles default to 150 by 150.
        /// </summary>
        public float TileWidth = 150f;
        public float TileHeight = 150f;

        public enum AnimationPlayerTypes
        {
            Propotional,
            Equal
        }
        public AnimationPlayerTypes AnimationPlayerType = AnimationPlayerTypes.Propotional;
        public bool FixedChapterWidth;
        public float PanelWidth;
        public bool FillFreeSpaceProportional = false;
        public float PanelHeight;
        public bool FillProgressBarOnPassedChapters = true;
        public string ProductId;

        public enum StartTimeTypes
        {
            None,
            Seconds,
            Chapter,
            SignalMarker
        }
        /// <summary>
        /// Not initialised, so this is None, the enum's first value.
        /// </summary>
        public StartTimeTypes DefaultStartTimeType;
        public double DefaultStartTimeSeconds;
        public int DefaultStartTimeChapterIndex;
        public string DefaultStartTimeSignalMarkerName;
        public bool SortByChapterSortingIndex;
        public bool HoldOnDeactivate;
        public bool DefaultStartOnActivate;
        public bool SaveAndRestore;

        /// <summary>
        /// Both progress bar classes share the same default name.
        /// </summary>
        public string USSClassProgressBarCurrentChapter = "timelineProgressColor";
        public string USSClassProgressBarPassedChapters = "timelineProgressColor";
        public bool MergeChaptersWithSameName;

        public bool MuteAudioWhenSpeedNotNormal = true;
    }
}
