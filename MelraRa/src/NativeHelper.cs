/*
 * Helpers for running shell commands and waiting for a process by name.
 */
using System.Diagnostics;
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Debug = UnityEngine.Debug;

public static class NativeHelper
{
    public static Process RunCommand(string command, string arguments)
    {
        var proc = CreateCmdProcess(command, arguments);
        proc.Start();
            
        return proc;
    }

    public static Process CreateCmdProcess(string command, string arguments)
    {
        // "/C" runs the command and then exits. The appended "& pause" keeps the console window
        // open until a key is pressed.
        var startInfo = new ProcessStartInfo("cmd.exe")
        {
            WindowStyle = ProcessWindowStyle.Normal,
            Arguments = "/C " + command + " " + arguments + " & pause",
            UseShellExecute = true
        };
        return new Process { StartInfo = startInfo };
    }

    [CanBeNull]
    public static async UniTask<Process> WaitProccessRunAsync(string name, float timeout, CancellationToken cancellationToken)
    {
        var endTime = DateTime.UtcNow.AddSeconds(timeout);

        do
        {
            var find = Process.GetProcessesByName(name).FirstOrDefault();
            if (find != null)
                return find;

            await UniTask.Delay(100, cancellationToken: cancellationToken);
        }
        while (DateTime.UtcNow <= endTime);

        return null;
    }
}
