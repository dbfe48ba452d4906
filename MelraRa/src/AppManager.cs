/*
 * Singleton exposing the asset bundle platform as a compile-time constant, fixed to 64-bit Windows
 * standalone.
 */
using ObnoLio.UI;
using MelraRa;
using Lean.Gui;
using JetBrains.Annotations;
using UnityEngine;

    public class AppManager : Singleton<AppManager>
    {
        //BundlePlatform of assetbundles
        public const BundlePlatform bundlePlatform = BundlePlatform.StandaloneWindows64;
    }
