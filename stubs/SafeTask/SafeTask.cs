// Stands in for MarcosPereira.UnityUtilities.SafeTask: runs the work on the thread pool; faults reach the awaiting caller.
using System;
using System.Threading.Tasks;

namespace MarcosPereira.UnityUtilities
{
    public static class SafeTask
    {
        public static Task<TResult> Run<TResult>(Func<TResult> function) => Task.Run(function);
    }
}
