/*
 * Holds, as a project asset made from the Create menu, entries that each pair an object type name
 * and a track type name with property names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solid.Timeline
{
    [CreateAssetMenu(fileName = "TimelineResetFilter")]
    public class TimelineResetFilter : ScriptableObject
    {
        [Serializable]
        public class ResetFilter
        {
            public string ObjectTypeName;
            public string TrackTypeName;
            public string[] Properties;
        }
        public List<ResetFilter> ResetFilters;
    }
}
