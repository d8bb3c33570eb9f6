using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Analytics. The stand-in writes each event to the log.
/// </summary>
public class ReportingModule
{
    public static void LogEvent(string eventName, Dictionary<string, string> parameters = null, bool immediate = true)
    {
        string details = parameters == null ? string.Empty : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
        Debug.Log("Event: " + eventName + (details.Length > 0 ? " (" + details + ")" : string.Empty));
    }
}
