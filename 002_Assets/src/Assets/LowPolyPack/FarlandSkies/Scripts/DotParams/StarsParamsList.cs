/*
 * The star tint colour is looked up by time on a cycle of 100 units. GetParamPerTime blends the
 * tints of the keys on either side of the time, wrapping from the last key back to the first.
 */
using Tellafen.FarlandSkies.Core.DotParams;
using UnityEngine;

namespace Tellafen.FarlandSkies.LowPoly.DotParams
{
    [System.Serializable]
    public class StarsParam : DotParam
    {
        public Color TintColor = Color.gray;
    }

    [System.Serializable]
    public class StarsParamsList : SortedParamsList<StarsParam>
    {
        public StarsParam GetParamPerTime(float currentTime)
        {
            // An empty list is given a default gray entry at time 0, which stays in the list.
            if (SortedParams.Count <= 0)
            {
                Debug.LogWarning("Stars params list is empty");
                SortedParams.Add(0.0f, new StarsParam());
            }

            int higherIndex = SortedParams.FindIndexPerTime(currentTime);
            // No earlier key means the time comes before the first key, so the last key is used as
            // the earlier one.
            if (higherIndex < 1)
            {
                higherIndex = SortedParams.Count; //use last param as smaller
            }
            var smallerKey = SortedParams.Keys[higherIndex - 1];
            var smallerValue = SortedParams.Values[higherIndex - 1];
            var smallerTintColor = smallerValue.TintColor;

            if (higherIndex >= SortedParams.Count) higherIndex = 0;
            var biggerKey = SortedParams.Keys[higherIndex];
            var biggerValue = SortedParams.Values[higherIndex];
            var biggerTintColor = biggerValue.TintColor;

            var diffCur = currentTime > smallerKey ? currentTime - smallerKey : 100.0f + currentTime - smallerKey;
            // Gaps across the cycle's end add 100. For keys 10 and 90 at time 95, diffCur is 5 and
            // difference is 20, giving 0.25.
            var difference = smallerKey < biggerKey ? biggerKey - smallerKey : 100.0f + biggerKey - smallerKey;
            var percentageDiff = diffCur/difference;

            var result = new StarsParam
            {
                TintColor = Color.Lerp(smallerTintColor, biggerTintColor, percentageDiff)
            };

            return result;
        }
    }
}
