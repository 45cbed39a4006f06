/*
 * Keeps one stopwatch per task name; BeginTask starts it and EndTask writes the elapsed
 * milliseconds to the debug output.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Minetra.Util.Shared
{
    /// <summary>
    /// Times named tasks for the debug output.
    /// </summary>
    public class TaskTimer
    {
        private readonly Dictionary<string, Stopwatch> m_Tasks = new Dictionary<string, Stopwatch>();

        public void BeginTask(string name)
        {
            // A repeated name replaces its stopwatch, so timing restarts.
            m_Tasks[name] = Stopwatch.StartNew();
        }

        public void EndTask(string name)
        {
            if (m_Tasks.TryGetValue(name, out var watch))
                Debug.WriteLine($"{name}: {watch.ElapsedMilliseconds} ms");
        }
    }
}
