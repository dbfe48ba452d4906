using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Utils;

namespace MelraRa.Utils
{
    public static class TorlelixSimLauncher
    {
        public struct ProcessResult
        {
            public Process Process { get; }
            /// <summary>
            /// true, если процесс был запущен в рамках текущего метода,
            /// и ответственность за его остановку лежит на вызывающем метод.
            /// false, если процесс уже был запущен ранее (не нашими методами) и мы его только "подобрали".
            /// </summary>
            public bool OwnsProcess { get; }

            public ProcessResult(Process process, bool ownsProcess)
            {
                Process = process;
                OwnsProcess = ownsProcess;
            }
        }

        /// <summary>
        /// Запускает симулятор TorleLix, если в текущих настройках не указано использование реального устройства.
        /// </summary>
        public static async UniTask StartIfConfiguredAsync(CancellationToken ct = default)
        {
            if (!DevConfig.UseSimulator)
                return;

            await GetOrStartAsync(ct);
        }

        /// <summary>
        /// A process found by name is reused and reported as not owned, so the caller must not stop
        /// it.
        /// </summary>
        public static async UniTask<ProcessResult> GetOrStartAsync(CancellationToken ct = default)
        {
            // 1) Сначала пытаемся найти уже запущенные процессы по имени.
            var running = Process.GetProcessesByName("TorlelixSim");
            if (running?.Length > 0)
            {
                // У нас есть как минимум один подходящий процесс — переиспользуем и ничем не владеем.
                return new ProcessResult(running[0], false);
            }

            // 2) Если не нашли — запускаем новый.
            var process = await StartNewProcessAsync(ct);
            // Ownership is reported only when the new process was actually found running.
            return new ProcessResult(process, process != null);
        }

        public static async UniTask<Process> StartNewProcessAsync(CancellationToken ct = default)
        {
            // dotnet run из каталога External/TorlelixSim
            var dotNetProcess = NativeHelper.CreateCmdProcess("dotnet", "run");

            // The project root is the parent of the Assets folder; the simulator sources are
            // expected under External/TorlelixSim there.
            var repoRoot = Path.GetDirectoryName(Application.dataPath) ?? string.Empty;
            dotNetProcess.StartInfo.WorkingDirectory = Path.Combine(repoRoot, "External", "TorlelixSim");

            dotNetProcess.Start();

            // Ожидаем реального старта процесса (до 30 с)
            var process = await NativeHelper.WaitProccessRunAsync("TorlelixSim", 30.0f, ct);

            if (process is null)
            {
                Debug.LogError("[TorlelixSimLauncher] Failed to start TorlelixSim within 30s.");
            }

            return process;
        }

        /// <summary>
        /// Asks the process to close, waits up to one second, then kills it if still running; the
        /// handle is always disposed.
        /// </summary>
        public static async UniTask StopProcessAsync(Process process)
        {
            if (process == null || process.HasExited)
                return;

            process.CloseMainWindow();
            using var cts = new CancellationTokenSource();
            cts.CancelAfter(1000);
            try
            {
                // Cancellation after the timeout throws; it is swallowed so the kill step below
                // still runs.
                await UniTask.WaitUntil(() => process.HasExited, cancellationToken: cts.Token);
            }
            catch
            {
                // ignored
            }

            if (!process.HasExited)
            {
                process.Kill();
            }

            process.Dispose();
        }
    }
}
