/*
 * Draws an immediate-mode GUI listing Unity's stored crash reports, with buttons to log each
 * report's text or remove it.
 */
using System.Collections.Generic;
using UnityEngine;

public class LordezaCrashReporter : MonoBehaviour
{
	public LordezaCrashReporter () {}

    void OnGUI()
    {
        // The list is read again on every GUI pass, so a removed report is gone on the next draw.
        CrashReport[] reports = CrashReport.reports;

        // The header is drawn only when at least one report exists.
        if (reports.Length > 0)
            GUILayout.Label("Crash reports:");

        foreach (CrashReport report in reports)
        {
            GUILayout.BeginHorizontal();

            GUILayout.Label("Crash: " + report.time);

            if (GUILayout.Button("Log"))
            {
                Debug.Log(report.text);
            }

            if (GUILayout.Button("Remove"))
            {
                // This will remove the report from the reports
                report.Remove();
            }

            GUILayout.EndHorizontal();
        }
    }
}
