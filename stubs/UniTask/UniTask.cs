// Stands in for Cysharp UniTask (Cysharp.Threading.Tasks): UniTask and UniTask<T> over Task, with waits checked in the player loop (EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Only Update exists here; UniTask's enum also lists the other player-loop stages.
    /// </summary>
    public enum PlayerLoopTiming { Update }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task task;

        public UniTask(Task task) => this.task = task;

        internal Task Inner => task ?? Task.CompletedTask;

        public Awaiter GetAwaiter() => new Awaiter(Inner);

        public UniTask<bool> SuppressCancellationThrow() =>
            new UniTask<bool>(Inner.ContinueWith(t =>
            {
                if (t.IsCanceled) return true;
                t.GetAwaiter().GetResult();
                return false;
            }, TaskContinuationOptions.ExecuteSynchronously));

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task t;
            internal Awaiter(Task t) => this.t = t;
            public bool IsCompleted => t.IsCompleted;
            public void GetResult() => t.GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => Resume(t, continuation);
            public void UnsafeOnCompleted(Action continuation) => Resume(t, continuation);
        }

        // An await begun on the main thread resumes there; one begun elsewhere resumes where the task ends.
        internal static void Resume(Task t, Action continuation)
        {
            bool main = EngineHost.IsMainThread;
            t.ContinueWith(_ =>
            {
                if (main && !EngineHost.IsMainThread) EngineHost.Post(continuation);
                else continuation();
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        // Completes in the first frame where done() holds, or is cancelled there once the token is.
        static UniTask Loop(Func<bool> done, CancellationToken cancellationToken)
        {
            var source = new TaskCompletionSource<bool>();
            Action frame = null;
            frame = () =>
            {
                Exception error = null;
                try
                {
                    if (!cancellationToken.IsCancellationRequested && !done()) return;
                }
                catch (Exception e)
                {
                    error = e;
                }
                EngineHost.FrameStarted -= frame;
                if (error != null) source.TrySetException(error);
                else if (cancellationToken.IsCancellationRequested) source.TrySetCanceled(cancellationToken);
                else source.TrySetResult(true);
            };
            EngineHost.FrameStarted += frame;
            return new UniTask(source.Task);
        }

        /// <summary>
        /// The timing argument is ignored, so every wait is checked once a frame, when EngineHost
        /// raises FrameStarted.
        /// </summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Loop(predicate, cancellationToken);

        public static UniTask Yield(CancellationToken cancellationToken = default) => Loop(() => true, cancellationToken);

        public static UniTask SwitchToMainThread(CancellationToken cancellationToken = default) =>
            EngineHost.IsMainThread ? default : Loop(() => true, cancellationToken);

        /// <summary>
        /// This counts wall-clock time and ends on a pool thread, unlike UniTask's default Delay,
        /// which counts scaled frame time in the player loop.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, CancellationToken cancellationToken = default) =>
            new UniTask(Task.Delay(millisecondsDelay, cancellationToken));

        public static UniTask Delay(TimeSpan delayTimeSpan, CancellationToken cancellationToken = default) =>
            new UniTask(Task.Delay(delayTimeSpan, cancellationToken));

        /// <summary>
        /// configureAwait is ignored here; an await begun on the main thread still comes back there
        /// through Resume.
        /// </summary>
        public static UniTask RunOnThreadPool(Func<UniTask> action, bool configureAwait = true, CancellationToken cancellationToken = default) =>
            new UniTask(Task.Run(() => action().Inner, cancellationToken));

        public static IEnumerator ToCoroutine(Func<UniTask> taskFactory)
        {
            var t = taskFactory().Inner;
            while (!t.IsCompleted) yield return null;
            t.GetAwaiter().GetResult();
        }

        // Steps a routine once a frame; a nested IEnumerator runs in its place, anything else yielded waits one frame.
        internal static UniTask RunRoutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            return Loop(() =>
            {
                while (stack.Count > 0)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext()) stack.Pop();
                    else if (top.Current is IEnumerator nested) stack.Push(nested);
                    else return false;
                }
                return true;
            }, default);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;

        public UniTask(Task<T> task) => this.task = task;

        internal Task<T> Inner => task ?? Task.FromResult(default(T));

        public Awaiter GetAwaiter() => new Awaiter(Inner);

        public UniTask<(bool IsCanceled, T Result)> SuppressCancellationThrow() =>
            new UniTask<(bool, T)>(Inner.ContinueWith(t => t.IsCanceled ? (true, default(T)) : (false, t.GetAwaiter().GetResult()),
                TaskContinuationOptions.ExecuteSynchronously));

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Task<T> t;
            internal Awaiter(Task<T> t) => this.t = t;
            public bool IsCompleted => t.IsCompleted;
            public T GetResult() => t.GetAwaiter().GetResult();
            public void OnCompleted(Action continuation) => UniTask.Resume(t, continuation);
            public void UnsafeOnCompleted(Action continuation) => UniTask.Resume(t, continuation);
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder b;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new UniTask(b.Task);
        public void Start<S>(ref S s) where S : IAsyncStateMachine => b.Start(ref s);
        public void SetStateMachine(IAsyncStateMachine s) => b.SetStateMachine(s);
        public void SetResult() => b.SetResult();
        public void SetException(Exception e) => b.SetException(e);
        public void AwaitOnCompleted<A, S>(ref A a, ref S s) where A : INotifyCompletion where S : IAsyncStateMachine => b.AwaitOnCompleted(ref a, ref s);
        public void AwaitUnsafeOnCompleted<A, S>(ref A a, ref S s) where A : ICriticalNotifyCompletion where S : IAsyncStateMachine => b.AwaitUnsafeOnCompleted(ref a, ref s);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> b;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => new UniTask<T>(b.Task);
        public void Start<S>(ref S s) where S : IAsyncStateMachine => b.Start(ref s);
        public void SetStateMachine(IAsyncStateMachine s) => b.SetStateMachine(s);
        public void SetResult(T result) => b.SetResult(result);
        public void SetException(Exception e) => b.SetException(e);
        public void AwaitOnCompleted<A, S>(ref A a, ref S s) where A : INotifyCompletion where S : IAsyncStateMachine => b.AwaitOnCompleted(ref a, ref s);
        public void AwaitUnsafeOnCompleted<A, S>(ref A a, ref S s) where A : ICriticalNotifyCompletion where S : IAsyncStateMachine => b.AwaitUnsafeOnCompleted(ref a, ref s);
    }

    public static class UniTaskScheduler
    {
        public static event Action<Exception> UnobservedTaskException;

        internal static void Publish(Exception e)
        {
            if (UnobservedTaskException != null) UnobservedTaskException(e);
            else Debug.LogException(e);
        }
    }

    public class UniTaskSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => EngineHost.MainContext.Post(d, state);
        public override void Send(SendOrPostCallback d, object state) => EngineHost.MainContext.Send(d, state);
        public override SynchronizationContext CreateCopy() => this;
    }
}
