using System;

namespace Tellafen.FarlandSkies.Core.DotParams
{
    // A parameter set at one point of the day
    [Serializable]
    public class DotParam
    {
        // Time of day, 0..100 (% of the day)
        public float Time;
    }
}
