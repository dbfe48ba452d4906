/*
 * On start, places the loaded asset bundles at the dedPlace and schoolSignPlace transforms and
 * shows the loading panel until that finishes. When there are no bundles to use, it warns the user
 * instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

public class SceneLoader : MonoBehaviour
{
     [SerializeField] Transform dedPlace;
     [SerializeField, Obsolete] private Transform schoolSignPlace;

     private void Start()
     {
         Load();
     }
     
     private void Load()
     {
         var loader = Session.I?.AssetLoader;

         // Once a pending load has finished, waiting ends and the default bundles are turned off.
         if (loader != null && loader.waitLoading && loader.bundleLoaded)
         {
             loader.waitLoading = false;
             loader.useDefaultBundles = false;
         }
         
         // Instantiation goes ahead when bundles exist or when default bundles are allowed.
         if (loader != null && (loader != null && loader.Bundles is { Count: > 0 } || loader.useDefaultBundles))
         {
             Singleton<UIPrimeController>.I.GoLoadingPanel(true);
             loader.InstantiateAssetBundles(null, () =>
                 {
                     // Runs after instantiation completes, before the loading panel is hidden.
                     GameHelper.ResetTextLanguage();
                     Singleton<UIPrimeController>.I.GoLoadingPanel(false);
                 },
                 new KeyValuePair<Vector3, Quaternion>(dedPlace.position, dedPlace.rotation),
                 new KeyValuePair<Vector3, Quaternion>(schoolSignPlace.position, schoolSignPlace.rotation));
         }
         else
         {
             // Without bundles, the asset cache is reset and a localized warning shows for 5
             // seconds.
             Singleton<Session>.I?.ResetAssetCache();
             Singleton<PopupController>.I?.Show(Session.GetLanguageString("no_bundle_warning"), 5.0f, PopupType.Default);
         }
     }
}
