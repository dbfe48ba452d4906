/*
 * Claims a gift from the game/gift endpoint on the second server and reduces the JSON reply to a
 * GiftResult. When ClaimGiftTestHook is set, no request is made and the hook receives the callback
 * instead.
 */
using System;
using Api.Types;
using Newtonsoft.Json.Linq;

namespace Api
{
    public static class GiftApi
    {
        // Hook for tests: when set, it receives the callback instead of the HTTP request.
        public static Action<Action<GiftResult>> ClaimGiftTestHook;

        static string GiftUrl => ApiHelper.server2Url + "game/gift";

        public static void ClaimGift(Action<GiftResult> callback)
        {
            if (ClaimGiftTestHook != null)
            {
                ClaimGiftTestHook(callback);
                return;
            }

            ApiHelper.PostJson<JToken>(GiftUrl, null,
                (result) =>
                {
                    // A null reply yields a failure with every other field left at its default.
                    if (result == null)
                    {
                        callback?.Invoke(new GiftResult { Success = false });
                        return;
                    }

                    // The claim counts as a success only when ok is present and true; a missing or
                    // null ok falls into the failure branch. There, the code "ALREADY_CLAIMED"
                    // sets AlreadyClaimed, and next_available_at is copied as text.
                    var ok = result.Value<bool?>("ok") == true;
                    if (ok)
                        callback?.Invoke(new GiftResult
                        {
                            Success = true,
                            Amount = result.Value<int>("amount"),
                            CoinsInside = result.Value<int>("coins_inside")
                        });
                    else
                    {
                        var code = result.Value<string>("code");
                        callback?.Invoke(new GiftResult
                        {
                            Success = false,
                            AlreadyClaimed = code == "ALREADY_CLAIMED",
                            NextAvailableAt = result.Value<string>("next_available_at")
                        });
                    }
                },
                AutorizationHeader: AutorizationHeader.Bearer,
                forceParseArray: true,
                httpMethod: HttpMethods.POST);
        }
    }
}
