/*
 * Uploads error reports to the panel error endpoint. Save builds the form fields and leaves out
 * desc_error when it is empty. SaveAsync passes its title as that description and turns Save's
 * callback into an awaitable result by waiting on a flag the callback sets. It returns true only
 * when a non-empty result string was recorded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Api
{
    internal static class ErrorApi
    {
        public static void Save(string id_error, string desc_error, string text_error, Action<JToken> callback = null)
        {
            var dictionary = new Dictionary<string, string>()
            {
                {"id_error", id_error},
                {"text_error", text_error}
            };
            
            if (!string.IsNullOrEmpty(desc_error))
            {
                dictionary["desc_error"] = desc_error;
            }
            
            ApiHelper.Post("panel/error/save",dictionary, 
                              callback, "results", true);
        }
        
        /// <summary>
        /// Only this class can assign it, and it is never assigned, so SaveAsync takes the network
        /// path; when true, SaveAsync instead waits one second and reports success with a fixed
        /// message.
        /// </summary>
        static bool OfflineMode = false;
        
        public static async UniTask<bool> SaveAsync(string id_error, string title, string text_error, CancellationToken cancellationToken = default)
        {
            bool uploaded = false;
            string result = null;
            
            if (!OfflineMode)
            {
                Save(id_error, title, text_error,
                    (r) =>
                    {
                        // Any response without a status field whose text equals "True" leaves
                        // result empty, so SaveAsync returns false.
                        if (r != null && r["status"] != null && r["status"].ToString() == "True")
                        {
                            result = r.ToString();
                        }
                        else
                        {
                            result = "";
                        }
                        uploaded = true;
                    });
            }
            else
            {
                result = "Offline mode is enabled.";
                await UniTask.Delay(1000, cancellationToken: cancellationToken);
                uploaded = true;
            }

            await UniTask.WaitUntil(() => uploaded, cancellationToken: cancellationToken);
            return !string.IsNullOrEmpty(result);
        }
    }
}
