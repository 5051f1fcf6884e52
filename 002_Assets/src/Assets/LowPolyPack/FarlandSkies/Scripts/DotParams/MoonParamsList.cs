/*
 * Moon tint, light colour and light intensity are stored against time keys on a cycle of 100
 * units. GetParamPerTime finds the entries just before and after a given time and blends them into
 * a new MoonParam. Past the last key it wraps back toward the first key.
 */
using Tellafen.FarlandSkies.Core.DotParams;
using UnityEngine;

namespace Tellafen.FarlandSkies.LowPoly.DotParams
{
    [System.Serializable]
    public class MoonParam
    {
        public float Time;
        public Color TintColor = Color.gray;
        public Color LightColor = Color.gray;

        /// <summary>
        /// The Unity inspector shows this as a slider from 0 to 8.
        /// </summary>
        [Range(0.0f, 8.0f)]
        public float LightIntencity = 1.0f;
    }

    public class MoonParamsList : DotParamsList<MoonParam>
    {
        public MoonParamsList(int capacity) : base(capacity)
        {
            
        }

        public MoonParam GetParamPerTime(float currentTime)
        {
            // An empty list gets a default gray entry at time 0, which stays in the list, so the
            // lookup below always has at least one key.
            if (Count <= 0)
            {
                Debug.LogWarning("Moon params list is empty");
                Add(0.0f, new MoonParam());
            }

            // This is used as the index of the later key. Below 1 means no earlier key exists, so
            // the last entry becomes the earlier one across the wrap.
            int higherIndex = FindIndexPerTime(currentTime);
            if (higherIndex < 1)
            {
                higherIndex = Count; //use last param as smaller
            }
            var smallerKey = Keys[higherIndex - 1];
            var smallerValue = Values[higherIndex - 1];
            var smallerTintColor = smallerValue.TintColor;
            var smallerLightColor = smallerValue.LightColor;
            var smallerLightIntencity = smallerValue.LightIntencity;

            if (higherIndex >= Count) higherIndex = 0;
            var biggerKey = Keys[higherIndex];
            var biggerValue = Values[higherIndex];
            var biggerTintColor = biggerValue.TintColor;
            var biggerLightColor = biggerValue.LightColor;
            var biggerLightIntencity = biggerValue.LightIntencity;

            // Each gap adds 100 when it crosses the cycle's end. For keys 20 and 80 at time 10,
            // the earlier key is 80, diffCur is 30 and difference is 40, so the blend is 0.75 of
            // the way toward the key at 20.
            var diffCur = currentTime > smallerKey ? currentTime - smallerKey : 100.0f + currentTime - smallerKey;
            var difference = smallerKey < biggerKey ? biggerKey - smallerKey : 100.0f + biggerKey - smallerKey;
            var percentageDiff = diffCur/difference;

            var result = new MoonParam
            {
                TintColor = Color.Lerp(smallerTintColor, biggerTintColor, percentageDiff),
                LightColor = Color.Lerp(smallerLightColor, biggerLightColor, percentageDiff),
                LightIntencity = Mathf.Lerp(smallerLightIntencity, biggerLightIntencity, percentageDiff),
            };

            return result;
        }
    }
}
