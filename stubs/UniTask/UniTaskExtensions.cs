// Stands in for Cysharp UniTask's extension methods (Forget, AsUniTask, cancellation helpers, awaiting AsyncOperation and IEnumerator) and its destroy trigger.
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static UniTask AsUniTask(this Task task) => new UniTask(task);
        public static UniTask<T> AsUniTask<T>(this Task<T> task) => new UniTask<T>(task);

        // A failure is reported on the main thread; a cancellation is not.
        public static void Forget(this UniTask task) =>
            task.Inner.ContinueWith(t => EngineHost.Post(() => UniTaskScheduler.Publish(t.Exception.InnerException)), TaskContinuationOptions.OnlyOnFaulted);

        public static async UniTask ContinueWith(this UniTask task, Action continuationFunction)
        {
            await task;
            continuationFunction();
        }

        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return task;
            var cancel = new TaskCompletionSource<bool>();
            cancellationToken.Register(() => cancel.TrySetCanceled(cancellationToken));
            return new UniTask(Task.WhenAny(task.Inner, cancel.Task).Unwrap());
        }

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation operation) => UniTask.WaitUntil(() => operation.isDone).GetAwaiter();

        /// <summary>
        /// A yielded WaitForSeconds or AsyncOperation waits just one frame here, unlike UniTask,
        /// which waits out the seconds or the operation.
        /// </summary>
        public static UniTask.Awaiter GetAwaiter(this IEnumerator enumerator) => UniTask.RunRoutine(enumerator).GetAwaiter();

        /// <summary>
        /// This uses a wall-clock timer, unlike UniTask's CancelAfterSlim, which by default counts
        /// scaled frame time.
        /// </summary>
        public static void CancelAfterSlim(this CancellationTokenSource cts, int millisecondsDelay) => cts.CancelAfter(millisecondsDelay);

        public static CancellationToken GetCancellationTokenOnDestroy(this Component component) =>
            (component.GetComponent<AsyncDestroyTrigger>() ?? component.gameObject.AddComponent<AsyncDestroyTrigger>()).CancellationToken;
    }
}

namespace Cysharp.Threading.Tasks.Triggers
{
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        readonly CancellationTokenSource cts = new CancellationTokenSource();

        public CancellationToken CancellationToken => cts.Token;

        void OnDestroy() => cts.Cancel();
    }
}
