// Stands in for UnityEngine.Analytics (the analytics service of the engine, 2016).
// No data leaves the machine: CustomEvent only logs the event's name and parameters to standard
// error (through Debug.Log) and answers Ok.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics {

	public enum AnalyticsResult { Ok }

	public static class Analytics {

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			string data = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value));
			Debug.Log("Analytics event: " + customEventName + " {" + data + "}");
			return AnalyticsResult.Ok;
		}
	}
}
