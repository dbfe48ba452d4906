using BridgeExtension;
using ObnoLio.UI;
using MelraRa;
using Lean.Gui;
using WebGLSupport;
using JetBrains.Annotations;
using Magnetar.Webos;
using UnityEngine;

    /// <summary>
    /// A const is copied into calling code at compile time, so changing it requires a rebuild of
    /// every user.
    /// </summary>
    public class AppManager : Singleton<AppManager>
    {
        //BundlePlatform of assetbundles
        public const BundlePlatform bundlePlatform = BundlePlatform.StandaloneWindows64;
    }
