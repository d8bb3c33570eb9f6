/*
 * Callback shape taking an id, a double progress value and a bool continuation.
 */
using System;

namespace GooglePlayGames {
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
