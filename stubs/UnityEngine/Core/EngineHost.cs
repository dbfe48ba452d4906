// Stands in for the Unity player itself (not a Unity API): the frame loop, the main-thread context, scene registration and the typed commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => EngineHost.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                EngineHost.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
        static int _mainThread = Thread.CurrentThread.ManagedThreadId;
        static readonly Assembly Entry = Assembly.GetEntryAssembly();
        internal static int? quitCode;

        public static event Action FrameStarted;
        public static SynchronizationContext MainContext { get; } = new LoopContext();
        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == _mainThread;
        public static string DataPath { get; set; } = "data";
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string StreamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        // Application.productName / version / identifier; by default the entry assembly's Product, Version and name.
        public static string ProductName { get; set; } = Entry?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "";
        public static string Version { get; set; } = Entry?.GetName().Version?.ToString(3) ?? "1.0.0";
        public static string Identifier { get; set; } = Entry?.GetName().Name ?? "";

        public static void Post(Action action) => Posted.Enqueue(action);

        // The app leaving or regaining the foreground: OnApplicationFocus and OnApplicationPause, as Unity sends them.
        public static void SetFocus(bool focused)
        {
            World.Broadcast("OnApplicationFocus", focused);
            World.Broadcast("OnApplicationPause", !focused);
        }

        public static void RegisterScene(string name, params Type[] rootTypes) => SceneManager.Register(name, rootTypes);

        // The player's start: the main thread's context, the [RuntimeInitializeOnLoadMethod] methods of the loaded
        // assemblies (SubsystemRegistration ... BeforeSceneLoad), the first scene, then the AfterSceneLoad ones.
        public static void Boot(string firstScene)
        {
            _mainThread = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(MainContext);
            var inits = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).OrderByDescending(x => (int)x.a.loadType).ToArray();
            // Ordering by enum value from high to low runs SubsystemRegistration (4),
            // BeforeSplashScreen (3), AfterAssembliesLoaded (2), then BeforeSceneLoad (1); Unity
            // runs AfterAssembliesLoaded before BeforeSplashScreen.
            foreach (var (m, a) in inits.Where(x => x.a.loadType != RuntimeInitializeLoadType.AfterSceneLoad)) Init(m);
            if (quitCode != null) return;
            int index = SceneManager.GetSceneIndex(firstScene);
            if (index < 0) throw new ArgumentException("Scene not registered: " + firstScene);
            SceneManager.Load(index, LoadSceneMode.Single);
            foreach (var (m, a) in inits.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) Init(m);
        }

        static void Init(MethodInfo m)
        {
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // One frame, in Unity's order: posted work, input, scene loads, Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, OnGUI, end of frame, Destroy.
        public static void Step()
        {
            _mainThread = Thread.CurrentThread.ManagedThreadId;
            Time.NextFrame();
            Messages.Safe(FrameStarted);
            for (int n = Posted.Count; n > 0 && Posted.TryDequeue(out var a); n--) Messages.Safe(a);
            Input.NextFrame();
            SceneManager.ProcessPending();
            World.StartPending();
            // Unity bounds the catch-up with Time.maximumDeltaTime; this stub runs at most five
            // FixedUpdate passes a frame, and if time is still ahead it moves fixedTime up to
            // time. With a fixedDeltaTime of 0.02 and a 0.2 s frame, five passes cover 0.1 s and
            // the other 0.1 s is skipped.
            for (int i = 0; i < 5 && Time.fixedTime + Time.fixedDeltaTime <= Time.time; i++)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedUpdate = true;
                World.Update("FixedUpdate");
                Time.inFixedUpdate = false;
            }
            if (Time.fixedTime + Time.fixedDeltaTime <= Time.time) Time.fixedTime = Time.time;
            World.Update("Update");
            Invokes.Tick();
            Coroutines.Tick(Coroutines.Phase.Update);
            World.Update("LateUpdate");
            World.Update("OnGUI");
            Coroutines.Tick(Coroutines.Phase.EndOfFrame);
            World.FlushDestroyed();
        }

        // Runs frames until Application.Quit, the `quit` command or the end of the commands; returns the exit code.
        public static int Run(TextReader commands, int fps = 30)
        {
            _mainThread = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext.Current ?? MainContext);
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string l;
                while ((l = commands.ReadLine()) != null) lines.Add(l);
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "commands" }.Start();

            var clock = Stopwatch.StartNew();
            float resumeAt = 0f;
            while (quitCode == null)
            {
                var frameStart = clock.Elapsed.TotalSeconds;
                while (Time.realtimeSinceStartup >= resumeAt && lines.TryTake(out var line))
                {
                    float wait = Commands.Execute(line);
                    if (wait < 0f) break;
                    resumeAt = Time.realtimeSinceStartup + wait;
                }
                if (lines.IsCompleted && Time.realtimeSinceStartup >= resumeAt) Application.Quit();
                Step();
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : fps;
                var rest = 1.0 / rate - (clock.Elapsed.TotalSeconds - frameStart);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            return quitCode.Value;
        }
    }
}
