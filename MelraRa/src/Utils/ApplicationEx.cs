/*
 * Static helpers for the running player: a Mac platform check, two start-up hooks, command-line
 * flag lookup, and a prompt that sends the user to the store. Unity calls Uninstaller and
 * CheckCache before the first scene loads, in no order the code sets. Uninstaller uses HasCmdArg
 * to look for an uninstall flag and, when it is found, wipes PlayerPrefs, the asset bundle cache
 * and the saves, then quits. CheckCache clears the asset cache once whenever AssetLoader has
 * flagged it. Arguments are matched only in the "/name" or "/name=value" form.
 */
using System;
using Api;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Analytics;
using static Session;

namespace Utils
{
    public class ApplicationEx
    {
        /// <summary>
        /// Re-read from Application.platform on every access; nothing is cached here.
        /// </summary>
        public static RuntimePlatform platform => Application.platform;

        public static bool IsRunningOnMacOS()
        {
            // True for the macOS standalone player and the macOS editor; other Apple platforms
            // such as iOS give false.
            return platform == RuntimePlatform.OSXPlayer || platform == RuntimePlatform.OSXEditor;
        }

        /// <summary>
        /// Never called from code; Unity invokes it through the attribute below, which is why it is
        /// marked as implicitly used.
        /// </summary>
        [UsedImplicitly]
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Uninstaller()
        {
            try
            {
                // HasCmdArg is a prefix test, so "/uninstall", "/uninstall=1" and "/uninstaller"
                // all trigger the wipe.
                if (HasCmdArg("uninstall"))
                {
                    PlayerPrefs.DeleteAll();
                    // A failed cache clear is only logged as a warning and does not stop the save
                    // removal and quit that follow.
                    if (Caching.ClearCache())
                        DebugEx.Log("Asset bundles cache cleared");
                    else
                        LogHelper.ReportWarning("Unable to clear asset bundles cache");
                    // Saves are removed only after preferences and the bundle cache, so a throw
                    // here leaves those two already cleared.
                    Saves.SaveManager.RemoveSaveAndCache();
                    // Quit comes last so the app never reaches a scene after its data is gone; the
                    // editor ignores Application.Quit.
                    Application.Quit();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported, and start-up carries on with whatever was
                // wiped before the throw.
                DebugEx.LogException(ex);
            }
        }

        [UsedImplicitly]
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CheckCache()
        {
            try
            {
                if (AssetLoader.NeedCacheClear)
                {
                    // The flag is reset before the clear runs, so if ClearCache throws the flag
                    // stays false and the clear is not retried on its own.
                    AssetLoader.NeedCacheClear = false;
                    AssetLoader.ClearCache();
                }
            }
            catch (Exception)
            {
                // The exception object is dropped and only this fixed message is logged.
                DebugEx.LogError("Unable to clear asset bundles cache");
            }
        }

        /// <summary>
        /// Returns the text after the first "=" of the first argument that starts with "/name=".
        /// For example, name "lang" and argument "/lang=en" give "en", and "/k=a=b" with name "k"
        /// gives "a=b". Argument zero, the executable path, is scanned too.
        /// </summary>
        public static bool TryGetCmdArg(string name, out string value)
        {
            string[] arguments = Environment.GetCommandLineArgs();

            foreach (var t in arguments)
            {
                if (t.StartsWith($"/{name}="))
                {
                    // The first "=" is the one directly after the name, unless the name itself
                    // contains "=".
                    int index = t.IndexOf("=") + 1;
                    value = t.Substring(index);
                    return true;
                }
            }

            // The out value is null whenever no argument matches.
            value = null;
            return false;
        }

        /// <summary>
        /// Prefix match with no "=" required, so "/lang=en" also satisfies HasCmdArg("lang") and
        /// HasCmdArg("la").
        /// </summary>
        public static bool HasCmdArg(string name)
        {
            string[] arguments = Environment.GetCommandLineArgs();

            foreach (string t in arguments)
            {
                if (t.StartsWith($"/{name}")) return true;
            }

            return false;
        }

        internal static void ShowUpdateWarning(Action yesAction = null)
        {
            // The confirm callback opens the store, asks the session to quit and only then runs
            // yesAction, so the caller's action runs after Quit has been requested.
            UIPrimeController.GoConfirmPanel(() =>
            {
                GameHelper.OpenMarket();
                Singleton<Session>.I.Quit();
                yesAction?.Invoke();
            }, null, GetLanguageString("UpdateText"), GetLanguageString("UpdateButton"));
        }
    }
}
