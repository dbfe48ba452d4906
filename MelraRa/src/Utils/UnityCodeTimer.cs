/*
 * Measures real time from construction and logs the elapsed seconds under its name when it is
 * disposed. This lets a using block time the code inside it.
 */
using UnityEngine;

namespace Utils
{
    class UnityCodeTimer : System.IDisposable
    {
        readonly string name;
        readonly float startTime;

        public UnityCodeTimer(string name = "")
        {
            this.name = name;
            startTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Can be called at any point; it reports time since construction, and the start time is
        /// never reset.
        /// </summary>
        public void PrintTimer()
        {
            DebugEx.Log($"{name.AddColorTag(Colors.BlanchedAlmond)}: {Time.realtimeSinceStartup - startTime} s.");
        }

        public void Dispose()
        {
            PrintTimer();
        }
    }
}
