// Settings of the PKG-2 stand-ins, read from the app's command line in its "/name=value" form (as ApplicationEx.TryGetCmdArg reads them).
using System;

internal static class CmdArg
{
    public static string Get(string name)
    {
        foreach (var arg in Environment.GetCommandLineArgs())
        {
            if (arg.StartsWith($"/{name}="))
                return arg.Substring(arg.IndexOf('=') + 1);
        }
        return null;
    }
}
