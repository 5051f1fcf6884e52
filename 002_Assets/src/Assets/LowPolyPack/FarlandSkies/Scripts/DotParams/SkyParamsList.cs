/*
 * The sky's top, middle and bottom colours and cloud tint are kept in a time-sorted list on a
 * cycle of 100 units. GetParamPerTime returns a fresh SkyParam blended between the keys around the
 * requested time. The stored entries are left unchanged, except when the list is empty.
 */
using Tellafen.FarlandSkies.Core.DotParams;
using UnityEngine;

namespace Tellafen.FarlandSkies.LowPoly.DotParams
{
    [System.Serializable]
    public class SkyParam : DotParam
    {
        public Color TopColor = Color.gray;
        public Color MiddleColor = Color.gray;
        public Color BottomColor = Color.gray;
        public Color CloudsTint = Color.gray;
    }

    [System.Serializable]
    public class SkyParamsList : SortedParamsList<SkyParam>
    {
        public SkyParam GetParamPerTime(float currentTime)
        {
            // With no entries, a default gray entry is added at time 0 and kept, so every later
            // call reads it too.
            if (SortedParams.Count <= 0)
            {
                Debug.LogWarning("Sky params list is empty");
                SortedParams.Add(0.0f, new SkyParam());
            }

            int higherIndex = SortedParams.FindIndexPerTime(currentTime);
            // A result below 1 is treated as having no earlier key, so the last key becomes the
            // earlier one and the later one wraps to index 0.
            if (higherIndex < 1)
            {
                higherIndex = SortedParams.Count; //use last param as smaller
            }
            var smallerKey = SortedParams.Keys[higherIndex - 1];
            var smallerValue = SortedParams.Values[higherIndex - 1];
            var smallerTopColor = smallerValue.TopColor;
            var smallerMiddleColor = smallerValue.MiddleColor;
            var smallerBottomColor = smallerValue.BottomColor;
            var smallerCloudsTint = smallerValue.CloudsTint;

            if (higherIndex >= SortedParams.Count) higherIndex = 0;
            var biggerKey = SortedParams.Keys[higherIndex];
            var biggerValue = SortedParams.Values[higherIndex];
            var biggerTopColor = biggerValue.TopColor;
            var biggerMiddleColor = biggerValue.MiddleColor;
            var biggerBottomColor = biggerValue.BottomColor;
            var biggerCloudsTint = biggerValue.CloudsTint;

            var diffCur = currentTime > smallerKey ? currentTime - smallerKey : 100.0f + currentTime - smallerKey;
            // With a single entry both keys match, so difference becomes 100 rather than 0. The
            // blend then runs a full cycle from that entry back to itself.
            var difference = smallerKey < biggerKey ? biggerKey - smallerKey : 100.0f + biggerKey - smallerKey;
            // For keys 25 and 75 at time 50, this gives 25/50, which is 0.5. Color.Lerp clamps the
            // fraction to the range 0 to 1.
            var percentageDiff = diffCur/difference;

            var result = new SkyParam
            {
                TopColor = Color.Lerp(smallerTopColor, biggerTopColor, percentageDiff),
                MiddleColor = Color.Lerp(smallerMiddleColor, biggerMiddleColor, percentageDiff),
                BottomColor = Color.Lerp(smallerBottomColor, biggerBottomColor, percentageDiff),
                CloudsTint = Color.Lerp(smallerCloudsTint, biggerCloudsTint, percentageDiff)
            };

            return result;
        }
    }
}
