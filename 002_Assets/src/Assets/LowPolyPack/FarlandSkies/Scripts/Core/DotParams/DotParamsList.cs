using System.Collections.Generic;

namespace Tellafen.FarlandSkies.Core.DotParams
{
    // Parameters sorted by their time of day (0..100)
    public class DotParamsList<T> : SortedList<float, T>
    {
        public DotParamsList(int capacity) : base(capacity)
        {
        }

        // Index of the first key >= time, in 0..Count (Count when every key is smaller)
        public int FindIndexPerTime(float time)
        {
            int low = 0;
            int high = Count;

            while (low < high)
            {
                int middle = (low + high) / 2;

                if (Keys[middle] < time)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }

            return low;
        }
    }
}
