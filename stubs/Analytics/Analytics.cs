// Stands in for UnityEngine.Analytics (the analytics service of the engine, 2016).
// No data leaves the machine: CustomEvent only logs the event's name and parameters to standard
// error (through Debug.Log).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics {

	public static class Analytics {

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			string data = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value));
			Debug.Log("Analytics event: " + customEventName + " {" + data + "}");
		}
	}
}
