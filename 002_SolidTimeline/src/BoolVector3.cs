/*
 * Per-axis mask that merges two vectors: each axis whose flag is true takes the target's
 * component, and each other axis keeps the source's.
 */
using System;
using UnityEngine;

namespace Solid.Timeline
{
    [Serializable]
    public class BoolVector3
    {
        public bool X = true, Y = true, Z = true;


        /// <summary>
        /// Example: with only Y false, source (1,2,3) and target (4,5,6) give (4,2,6).
        /// </summary>
        public Vector3 GetFiltered(Vector3 source, Vector3 target)
        {
            Vector3 v = source;
            if (X == true)
            {
                v.x = target.x;
            }
            if (Y == true)
            {
                v.y = target.y;
            }
            if (Z == true)
            {
                v.z = target.z;
            }
            return v;
        }
    }
}
