/*
 * Bridges Unity code to an Android Java plugin. On Android, Init hands the current activity and
 * application context to the plugin's UnityPlugin class once per run. The Call overloads either
 * run a static Java method for a string, optionally JSON-decoded into T, or call an instance
 * method with an AndroidPluginCallback proxy. That proxy moves the Java reply onto the main thread
 * through UMTDispatcher and decodes it before invoking the stored callback. The permission helpers
 * ask for Android runtime permissions and wait briefly for the answer.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Utils
{
    class AndroidPluginCallback<T> : AndroidJavaProxy
        where T : class
    {
        private Action<bool, T> _callback;
        
        /// <summary>
        /// The base constructor names the Java interface this proxy implements, which lets the
        /// plugin call onSuccess and onError on it.
        /// </summary>
        public AndroidPluginCallback(Action<bool, T> callback) : base("com.soroban.wifihelper.PluginCallback")
        {
            _callback = callback;
        }

        public void onSuccess(string result)
        {
            DebugEx.Log("ENTER callback onSuccess: " + result);
            this.ProcessResponse(false, result);
        }

        public void onError(string result)
        {
            DebugEx.Log("ENTER callback onError: " + result);
            this.ProcessResponse(true, result);
        }

        /// <summary>
        /// The reply is queued through UMTDispatcher instead of being handled on the thread that
        /// delivered it.
        /// </summary>
        private void ProcessResponse(bool isError, string json)
        {
            UMTDispatcher.EnqueueAction(() => ThisWillBeExecutedOnTheMainThread(isError, json));
        }

        // this will be executed on the main thread and will be able to access all Unity components and methods 
        //(keep in mind that unity main thread works differently than the background thread)
        public void ThisWillBeExecutedOnTheMainThread(bool isError, string json)
        {
            // A reply that is not a JSON object or array is quoted so that it parses as a JSON
            // string: ok becomes "ok". A failed parse still invokes the callback, with null and
            // the original error flag.
            if (!json.StartsWith("{") && !json.StartsWith("["))
            {
                json = "\"" + json + "\"";
            }
            
            try
            {
                _callback?.Invoke(isError, JsonConvert.DeserializeObject<T>(json));
            }
            catch (Exception ex)
            {
                DebugEx.LogError("Error in callback processing: " + ex.Message);
                DebugEx.LogError("Exception stack trace: " + ex.StackTrace);
                
                _callback?.Invoke(isError, null);
            }
        }
    }
    
     public static class AndroidUtils
    {
        public const string package = "com.soroban.wifihelper";
        private static AndroidJavaClass _pluginClass;

        /// <summary>
        /// Android middleware is used to query system operating system information and return.
        /// </summary>
        /// <param name="androidJavaClass">Subcontracting name</param>
        /// <param name="methodName">method name</param>
        /// <param name="defaultValue">default value</param>
        /// <returns>Android returns the result executed by the middleware</returns>
        public static string Call(string androidJavaClass, string methodName, string defaultValue="")
        {
            // Init runs before the platform check but does nothing off Android. Off Android the
            // caller's default is returned, while a Java exception is logged and gives an empty
            // string, not the default.
            Init();
            if (ApplicationEx.platform != RuntimePlatform.Android)
            {
                return defaultValue;
            }

            string result;
            try
            {
                using (AndroidJavaClass aajc = new AndroidJavaClass(androidJavaClass))
                {
                    if (aajc != null)
                        result = aajc.CallStatic<string>(methodName);
                    else
                        result = string.Empty;
                }
            }
            catch (Exception ex)
            {
                DebugEx.Log($"{androidJavaClass}.{methodName} Exception:{ex}");
                return string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Android middleware is used to query system operating system information and return, and convert the result into a generic object.
        /// </summary>
        /// <typeparam name="T">To convert to a generic object, json needs to be returned</typeparam>
        /// <param name="androidJavaClass">Subcontracting name</param>
        /// <param name="method">method name</param>
        /// <returns>Returns the information of the mobile device</returns>
        public static T Call<T>(string androidJavaClass, string method, T defaultValue = null) where T:class
        {
            Init();
            // The default is serialized to JSON so that, off Android, the same deserialization
            // turns it back into a T; a null default becomes "null" and so null. A parse failure
            // is logged and returns null.
            string str = Call(androidJavaClass, method, JsonConvert.SerializeObject(defaultValue));
            
            try
            {
                return JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception e)
            {
                DebugEx.LogException(e);
                return default (T);
            }
        }
        

        /// <summary>
        /// The last option must be a CallbackStore&lt;T&gt; holding the callback. In the editor the
        /// callback gets (false, null) at once and nothing is called. On a device that last slot of
        /// the caller's array is replaced by the proxy, a new instance of the Java class is made
        /// with no arguments, and the method is called on it with the options.
        /// </summary>
        public static void Call<T>(string androidJavaClass, string method, params object[] options)
            where T: class
        {
            Action<bool, T> callback = ((CallbackStore<T>) options.LastOrDefault<object>())?.callback;
            if (Application.isEditor)
            {
                callback?.Invoke(false, null);
                return;
            }
            AndroidUtils.Init();
            options[options.Length - 1] = new AndroidPluginCallback<T>(callback);
            new AndroidJavaObject(androidJavaClass).Call(method, options);
        }

        /// <summary>
        /// _pluginClass also serves as the done flag, so on Android the setup runs only on the
        /// first call; off Android it stays null and each call does nothing.
        /// </summary>
        public static void Init()
        {
            if (_pluginClass == null && ApplicationEx.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
                    .GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
                _pluginClass = new AndroidJavaClass(package+".UnityPlugin");
                _pluginClass.CallStatic("initializeActivity", activity);
                _pluginClass.CallStatic("initializeContext", context);
            }
        }

        /// <summary>
        /// Works like the Call&lt;T&gt; overload that takes a default value, but the fallback is a
        /// raw string and parse failures return null without logging.
        /// </summary>
        public static T CallT<T>(string androidJavaClass, string methodName, string defaultValue = "") where T: class
        {
            var str = Call(androidJavaClass, methodName, defaultValue);
            
            try
            {
                return JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception)
            {
                return default (T);
            }
        }

        public static async UniTask<bool> RequestBluetoothConnectPermission()
        {
            return await RequestPermission("android.permission.BLUETOOTH_CONNECT");
        }

        public static async UniTask<bool> RequestBluetoothScanPermission()
        {
            return await RequestPermission("android.permission.BLUETOOTH_SCAN");
        }

        public static async UniTask<bool> RequestFineLocationPermission()
        {
            return await RequestPermission(UnityEngine.Android.Permission.FineLocation);
        }

        public static async UniTask<bool> RequestPermission(string permission)
        {
            // An already granted permission returns true without prompting.
            if (UnityEngine.Android.Permission.HasUserAuthorizedPermission(permission))
            {
                return true;
            }
            UnityEngine.Android.Permission.RequestUserPermission(permission);
            // Waits up to 3 seconds for the grant. When the time runs out the wait ends quietly,
            // and the final check gives the result.
            using var cts = new CancellationTokenSource();
            cts.CancelAfterSlim(3000);
            await UniTask.WaitUntil(() => UnityEngine.Android.Permission.HasUserAuthorizedPermission(permission), PlayerLoopTiming.Update, cts.Token).SuppressCancellationThrow();
            
            return UnityEngine.Android.Permission.HasUserAuthorizedPermission(permission);
        }
        
        /// <summary>
        /// Asks for location, then scan, then connect, each waiting for the one before; the results
        /// are not returned.
        /// </summary>
        internal static async UniTask RequestAllBluetoothPermission()
        {
            await RequestFineLocationPermission();
            await RequestBluetoothScanPermission();
            await RequestBluetoothConnectPermission();
        }
    }

     /// <summary>
     /// Wraps a callback so it can travel as the last element of a params object array, which is
     /// where the asynchronous Call&lt;T&gt; looks for it.
     /// </summary>
     class CallbackStore<T>
     {
         public Action<bool,T> callback;
         
         public CallbackStore(Action<bool,T> callback)
         {
             this.callback = callback;
         }
     }
}
