using System;
using System.Collections.Generic;

namespace Tellafen.FarlandSkies.Core.DotParams
{
    // The serialized parameter list (Params) and the same parameters sorted by time (SortedParams)
    [Serializable]
    public class SortedParamsList<T> where T : DotParam
    {
        public List<T> Params = new List<T>();

        protected DotParamsList<T> SortedParams;

        public SortedParamsList()
        {
            SortedParams = new DotParamsList<T>(0);
        }

        // Rebuilds SortedParams from Params (a later param with the same time replaces the earlier one)
        public void Init()
        {
            SortedParams = new DotParamsList<T>(Params.Count);

            foreach (T param in Params)
            {
                SortedParams[param.Time] = param;
            }
        }
    }
}
