// Stand-in for Unity Analytics (UnityEngine.Analytics): custom events are printed, nothing is sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Only Ok exists, so every call reports success; Unity's AnalyticsResult also has failures
    /// such as NotInitialized and TooManyItems.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            Debug.Log("Analytics: " + customEventName);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Analytics: ").Append(customEventName).Append(" {");
            if (eventData != null)
            {
                bool first = true;
                foreach (KeyValuePair<string, object> kv in eventData)
                {
                    if (!first) sb.Append(", ");
                    first = false;
                    sb.Append(kv.Key).Append('=').Append(kv.Value == null ? "null" : Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
                }
            }
            sb.Append('}');
            Debug.Log(sb.ToString());
            return AnalyticsResult.Ok;
        }
    }
}
