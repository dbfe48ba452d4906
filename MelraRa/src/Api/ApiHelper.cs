/*
 * Sends the app's HTTP and WebSocket requests as coroutines that all run on one hidden, persistent
 * MonoBehaviour. InitApi creates that host at load, and every entry point uses it, so InitApi must
 * run first. HTTP calls build a form or JSON body, resolve the URL and run SendRequest.
 * SendRequest retries failed attempts, turns known server error strings into session actions, and
 * passes the text to ProcessResponse, which deserializes the "payload" section and stores any auth
 * tokens it carries. The transaction key, bank JWT, refresh token and tokenReloading flag are
 * shared by every request in flight. WebSocket calls open a fresh socket for each attempt and
 * finish on the first message, error, close or timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Text;
using AR.Utils;
using Api.Types;
using Api.Types.Bank;
using MelraRa;
using MelraRa.Utils;
using MelraRa.WebSocketApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using static MelraRa.WebSocketApi.WebSocketEx;
using Newtonsoft.Json.Linq;

namespace Api
{
    public static class ApiHelper
    {
        /// <summary>
        /// Seconds. Used as each request's timeout, as the offline panel countdown and, through
        /// GetWaitSeconds, to space out retries.
        /// </summary>
        public static int timeout = 10;
        /// <summary>
        /// Once the attempt counter reaches this value, the offline panel also shows its exit
        /// button. Retrying continues regardless, so this is not a limit on attempts.
        /// </summary>
        public static float repeatCount = 3;

        /// <summary>
        /// Sent as the authorization value for every header kind except BearerBank. It starts empty
        /// until a response payload supplies a key.
        /// </summary>
        private static string transactionKey = string.Empty;
        /// <summary>
        /// Copy of the key from the last payload that carried one. It is only compared in
        /// ReloadToken's log line.
        /// </summary>
        private static string authTransactionKey;
        public static string token;
        /// <summary>
        /// Sent as the Bearer value only when the BearerBank header kind is chosen.
        /// </summary>
        public static string BankJWT;

        private static float firstTime = 0;

        public static bool TestApiBuild = false;
        public static string ServerName = string.Empty;
        /// <summary>
        /// Each endpoint below uses the value of a command-line argument with the same name when
        /// ApplicationEx.TryGetCmdArg finds one. Otherwise it uses the built-in default.
        /// </summary>
        public static string OldServerUrl { get; } = ApplicationEx.TryGetCmdArg("oldServerUrl", out var url) ? url : "https://api.mathschool.example/";
        public static string server2Url = ApplicationEx.TryGetCmdArg("server2Url", out var url) ? url : "https://apiv2.mathschool.example/";

        /// <summary>
        /// Chooses between the new and old servers by Session.IsNewApi. GetUrl does not use it and
        /// always prefixes serverUrl.
        /// </summary>
        public static string universalUrl => Session.IsNewApi ? serverUrl : OldServerUrl;
        public static string serverUrl { get; } = ApplicationEx.TryGetCmdArg("serverUrl", out var url) ? url : "https://api.mathschool.example/";
        public static string chatUrl = ApplicationEx.TryGetCmdArg("chatUrl", out var url) ? url : "https://chat-api.mathschool.example";
        public static string bankUrl = ApplicationEx.TryGetCmdArg("bankUrl", out var url) ? url : "https://api-bank.mathschool.example/";
        public static string wsUrl = ApplicationEx.TryGetCmdArg("wsUrl", out var url) ? url : "wss://ols.mathschool.example/socket.io/";

        /// <summary>
        /// Hosts every coroutine and Invoke call. It stays null until InitApi runs, so any request
        /// before then fails when it is dereferenced.
        /// </summary>
        private static MonoBehaviour _apiObject;

        /// <summary>
        /// Captured from response payloads and consumed by ReloadToken. While it is empty,
        /// ForceReloadToken does nothing.
        /// </summary>
        private static string refresh_token;

        /// <summary>
        /// IndexEx is notified only when a non-empty key is replaced by a different non-empty one.
        /// For example, "" → "k1" is stored silently, "k1" → "k2" notifies, and "k2" → "" is stored
        /// silently.
        /// </summary>
        public static string TransactionKey
        {
            get { return transactionKey; }
            set
            {
                var isNewTransactionKey = !string.IsNullOrEmpty(transactionKey) && !string.IsNullOrEmpty(value) && transactionKey != value;
                transactionKey = value;
                if (isNewTransactionKey)
                {
                    IndexEx.UpdateTransactionKey(value);
                }
            }
        }

        /// <summary>
        /// Once set, InitApi no longer creates the host object.
        /// </summary>
        internal static bool quitting = false;

        /// <summary>
        /// OnOnlineChanged fires and a stack trace is logged only when the value actually changes.
        /// The new value is stored in every case.
        /// </summary>
        internal static bool Test1
        {
            get { return test1; }
            set
            {
                if (test1 != value)
                {
                    Session.OnOnlineChanged?.Invoke(value);
                    DebugEx.Log("Test1" + $" changed: {value}" + "+\r\n            \"" + Environment.StackTrace + "\")");
                }

                test1 = value;
            }
        }

        private static bool test1;

        /// <summary>
        /// One request attempt per loop pass, repeated until success or until an error case marks
        /// it done. A "retry = false" case skips the delay but still loops. The callback runs at
        /// most once: with the response text, with null, or with the error body when returnError is
        /// set.
        /// </summary>
        public static IEnumerator SendRequest(
            string url
            , WWWForm form
            , Action<string> callback
            , HttpMethods method = HttpMethods.POST
            , bool needAuthorizationHeader = true
            , bool offlineCheck = true
            , Converter converter = Converter.Default
            , RequestTarget target = RequestTarget.User
            , AutorizationHeader authHeader = AutorizationHeader.Basic
            , string raw = null
            , bool returnError = false
        )
        {
            int reqCount = 0;
            float startTime;
            string resp = null;
            bool invokeCallback = true;
            // Snapshot of the user at start. Guests and an absent session both count as 0.
            int currentId = Session.CheckInstance() && !Session.I.IsGuest ? Session.I.UserId : 0;
            while (true)
            {
                UnityWebRequest request = null;

                switch (method)
                {
                    case HttpMethods.POST:
                    case HttpMethods.PUT:
                        // A raw body takes precedence over the form's data. When raw is empty,
                        // form.data is read, so POST and PUT callers without raw must pass a form.
                        var dataConvert = string.IsNullOrEmpty(raw)? form.data : Encoding.UTF8.GetBytes(raw);
                        request = method == HttpMethods.POST ? UnityWebRequest.Post(url, form) : UnityWebRequest.Put(url, dataConvert);
                        var contentType = "application/x-www-form-urlencoded";
                        // Both Bearer variants declare a JSON content type. Basic keeps
                        // form-urlencoded.
                        if (authHeader == AutorizationHeader.BearerBank || authHeader == AutorizationHeader.Bearer)
                        {
                            contentType = "application/json; charset=utf-8";
                        }

                        // Any non-empty body replaces the upload handler that Post built, so raw
                        // JSON is sent as is instead of form fields.
                        if (dataConvert.Length > 0)
                        {
                            request.uploadHandler = new UploadHandlerRaw(dataConvert) { contentType = "application/json" };
                        }

                        request.SetRequestHeader("Content-Type", contentType);
                        break;
                    case HttpMethods.GET:
                        request = UnityWebRequest.Get(url);
                        break;
                    case HttpMethods.DELETE:
                        request = UnityWebRequest.Delete(url);
                        request.downloadHandler = new DownloadHandlerBuffer();
                        break;
                }

                // The scheme is the enum name followed by the key: Basic gives "Basic
                // <TransactionKey>", and BearerBank is sent as "Bearer <BankJWT>". The key is read
                // again on every attempt, so a reloaded token takes effect on retry.
                if (needAuthorizationHeader)
                {
                    var actualHeader = authHeader;
                    if (authHeader == AutorizationHeader.BearerBank)
                        actualHeader = AutorizationHeader.Bearer;
                    request.SetRequestHeader("authorization", string.Format("{0} {1}", actualHeader, (authHeader == AutorizationHeader.BearerBank ? BankJWT : TransactionKey)));
                }

            
                request.timeout = timeout;
           
                // wait for answer
                startTime = Time.realtimeSinceStartup;
                request.SendWebRequest();
                yield return new WaitUntil(() => request.isDone);

                // When the target includes User and the user has changed since the request started
                // (logout, switch, guest), the response is logged as discarded and the coroutine
                // ends without calling the callback at all.
                if (target.HasFlag(RequestTarget.User))
                {
                    // if user have changed do not process response
                    var userId = Session.CheckInstance() && !Session.I.IsGuest ? Session.I.UserId : 0;

                    if (userId != currentId)
                    {
                        LogHelper.ProcessResponse(request, startTime, true);
                        request.Dispose();
                        yield break;
                    }
                }

                // HTTP and network errors both count as failure. TestVar3 is reset on every
                // attempt and set only for network errors.
                var hasError = request.isHttpError || request.isNetworkError;
                resp = request.downloadHandler?.text;
                LogHelper.ProcessResponse(request, startTime, false);
                var done = false;
                var retry = true;
                Session.TestVar3 = false;
                if (request.isNetworkError)
                {
                    Session.TestVar3 = true;
                }

                // Success hides the offline panel (unless offlineCheck is off) and leaves the
                // loop, so the callback receives the body text.
                if (!hasError)
                {
                    if (UIOfflinePanel.CheckInstance(true) && offlineCheck)
                    {
                        UIOfflinePanel.I.GoOfflinePanel(false);
                    }

                    request.Dispose();
                    break;
                }

                PayloadBase respError = null;
                try
                {
                    // Timeouts have no body to parse. Any other error body is parsed as
                    // PayloadBase, and a parse failure is only logged, leaving respError null.
                    if (!(request.error?.StartsWith("Request timeout") ?? false))
                    {
                        respError = JsonConvert.DeserializeObject<PayloadBase>(resp);
                    }
                }
                catch (Exception e)
                {
                    DebugEx.LogException(e);
                }

                // A bank-style body whose message is "Unauthorized" on a plain Bearer request is
                // rewritten as "Token is outdated", so it goes through token reload below.
                if (hasError && respError?.error == null)
                {
                    var respBankError = JsonConvert.DeserializeObject<BankApiError>(resp);
                    if (respBankError?.message == "Unauthorized" && authHeader == AutorizationHeader.Bearer)
                        respError = new PayloadBase { error = "Token is outdated" };
                }

                // Known error strings decide the outcome. "done" ends the loop. "retry = false"
                // skips the offline panel and delay.
                switch (respError?.error)
                {
                    // Logs out and shows the update warning. invokeCallback stays true, so the
                    // callback still receives the error body after the loop.
                    case "Your version is out of date":
                        done = true;
                        retry = false;
                        if (UIPrimeController.CheckInstance(true))
                        {
                            UIPrimeController.needConfirmPanel = true;
                        }
                        Session.I.LogOut();

                        ApplicationEx.ShowUpdateWarning(null);
                        break;
                    // The callback gets null right away, and AuthApi.wrongPassword tells callers
                    // why.
                    case "Wrong password":
                    case "Wrong email":
                        AuthApi.wrongPassword = true;
                        done = true;
                        callback?.Invoke(null);
                        invokeCallback = false;
                        break;
                    case "There is no tutorial attached to this topic":
                        HomeworkApi.NoTutorial = true;
                        done = true;
                        callback?.Invoke(null);
                        invokeCallback = false;
                        break;
                    // Sets the flag and ends. The callback later receives the error body text.
                    case "Completed 2 days homework":
                        HomeworkApi.CompletedAllHomework = true;
                        done = true;
                        break;
                    // The session cannot be restored: log out and show a confirm panel, with its
                    // own message for a changed token. Closing the panel clears needConfirmPanel.
                    // The callback later receives the error body.
                    case "refresh_token is required":
                    case "Token recovery is not subject to":
                    case "Not find user":
                    case "Token has been changed":
                        if (UIPrimeController.CheckInstance(true))
                        {
                            UIPrimeController.needConfirmPanel = true;
                        }
                        Session.I.LogOut();

                        if (respError?.error == "Token has been changed")
                        {
                            UIPrimeController.GoConfirmPanel(() => { UIPrimeController.needConfirmPanel = false; },
                                null,
                                Session.GetLanguageString("TokenChanged"),
                                Session.GetLanguageString("OkText"));
                        }
                        else
                        {
                            UIPrimeController.GoConfirmPanel(() => { UIPrimeController.needConfirmPanel = false; },
                                null,
                                Session.GetLanguageString("NeedLogin"),
                                Session.GetLanguageString("AuthorizationEnterButtonText"));
                        }

                        done = true;
                        break;
                    // If another request is already reloading, this one waits for it instead of
                    // starting a second reload. Either way the loop then resends immediately with
                    // the new key, and the key is also added to the form for endpoints that read
                    // it from the body.
                    case "Token is outdated":
                        retry = false;
                        if (tokenReloading)
                        {
                            yield return new WaitUntil(() => !tokenReloading);
                        }
                        else
                        {
                            yield return _apiObject.StartCoroutine(ReloadToken());
                        }

                        form?.AddField("transactionKey", TransactionKey);
                        break;
                    // Any other parsed error ends the request with null, or with the raw error
                    // text when returnError is set. URLs containing "homework/getSequance" are
                    // excluded from ending and keep retrying.
                    default:
                        if (respError != null && !url.Contains("homework/getSequance"))
                        {
                            done = true;
                            if (returnError)
                            {
                                callback?.Invoke(resp);
                            }
                            else
                            {
                                callback?.Invoke(null);
                            }

                            invokeCallback = false;
                        }

                        // HTTP errors from any endpoint except authorization are reported through
                        // LogHelper, whether or not the request ends.
                        if (request.isHttpError && !url.Contains("api/authorization"))
                        {
                            LogHelper.SendUserReportToSoroban("Error on server", "ServerBug", request);
                        }

                        break;
                }

                // A server-supplied error id triggers an upload of the current logs tagged with
                // that id.
                if (!string.IsNullOrEmpty(respError?.id_error))
                {
                    LogHelper.SendCurrentLogsToSoroban(respError.id_error);
                }

                // Unparsed failures from the authorization or login endpoints end with null
                // instead of retrying.
                if (respError == null)
                {
                    if (request.isHttpError && url.Contains("api/authorization") ||
                        request.isNetworkError && url.Contains("/auth/login"))
                    {
                        done = true;
                        callback?.Invoke(null);
                        invokeCallback = false;
                    }
                }
                respError = null;

                if (done)
                {
                    request.Dispose();
                    break;
                }

                // Retries show the offline panel with a countdown and then wait out the rest of
                // the timeout measured from when this attempt was sent.
                if (retry)
                {
                    if (UIOfflinePanel.CheckInstance(true))
                    {
                        if (reqCount >= repeatCount)
                        {
                            UIOfflinePanel.I.ShowExitButton();
                        }

                        UIOfflinePanel.I.GoOfflinePanel(true);
                        UIOfflinePanel.I.StartTimer(timeout);
                    }

                    yield return new WaitForSeconds(GetWaitSeconds(startTime));
                }

                request.Dispose();
                reqCount++;
            }

            // Reached after success or a "done" case that has not already called back. resp holds
            // the last attempt's body.
            if (invokeCallback)
            {
                callback?.Invoke(resp);
            }
        }

        /// <summary>
        /// The remaining part of the timeout since startTimer, clamped to 0..timeout. With timeout
        /// 10, a failure after 3 s gives 7. One after 12 s gives 0.
        /// </summary>
        public static float GetWaitSeconds(float startTimer)
        {
            var passed = Time.realtimeSinceStartup - startTimer;
            return Mathf.Clamp(ApiHelper.timeout - passed, 0, ApiHelper.timeout);
        }

        /// <summary>
        /// Runs SendRequest as a nested coroutine on the host, so callers can yield on it, and
        /// turns the text into T with ProcessResponse. The offline check is always on.
        /// </summary>
        public static IEnumerator SendRequestType<T>(
            string url
            , WWWForm form
            , Action<T> callback
            , string path = "results"
            , HttpMethods method = HttpMethods.POST
            , bool needAuthorizationHeader = true
            , Converter converter = Converter.Default
            , RequestTarget target = RequestTarget.User
            , AutorizationHeader authHeader = AutorizationHeader.Basic
            , string raw = null
            , bool returnError = false
        )
            where T : class
        {
            yield return _apiObject.StartCoroutine(SendRequest(url, form,
                text => { ProcessResponse(text, callback, path, null, converter, authHeader); }, method, needAuthorizationHeader, true, converter, target, authHeader, raw, returnError));
        }

        /// <summary>
        /// Same as SendRequestType, but T also gets result.json, the raw JSON at payload[path] or
        /// the whole payload when path is empty. The text is parsed once here, and ProcessResponse
        /// parses it again itself. SendRequest always receives the default converter and Basic
        /// header, while the given converter reaches ProcessResponse.
        /// </summary>
        public static IEnumerator SendRequestTypeAndJson<T>(
            string url
            , WWWForm form
            , Action<T> callback
            , string path = "results"
            , HttpMethods method = HttpMethods.POST
            , bool needAuthorizationHeader = true
            , Converter converter = Converter.Default
            , RequestTarget target = RequestTarget.User)
            where T : ApiJson
        {
            JObject jObject = null;
            yield return _apiObject.StartCoroutine(SendRequest(url, form,
                delegate(string text)
                {
                    jObject = !string.IsNullOrEmpty(text)
                        ? JObject.Parse(text)
                        : null;
                    ProcessResponse(text,
                        delegate(T result)
                        {
                            if (result != null)
                            {
                                if (jObject?.ContainsKey("payload") ?? false)
                                {
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        result.json = jObject["payload"][path];
                                    }
                                    else
                                    {
                                        result.json = jObject["payload"];
                                    }
                                }
                            }

                            callback?.Invoke(result);
                        },
                        path,
                        null,
                        converter);
                }, method, needAuthorizationHeader, true, Converter.Default, target));
        }

        /// <summary>
        /// Outside the editor, or in test mode, a deserialization error is marked handled so the
        /// rest of the object still loads. In the editor otherwise, it propagates. The message is
        /// logged either way.
        /// </summary>
        private static void JsonErrorHandle(object sender, ErrorEventArgs e)
        {
            if (!Application.isEditor || DevConfig.IsTestMode)
            {
                e.ErrorContext.Handled = true;
            }

            DebugEx.LogError(e.ErrorContext.Error.Message);
        }

        /// <summary>
        /// Null values are left out of the form with a warning instead of being sent.
        /// </summary>
        public static void Post<T>(string method, Dictionary<string, string> @params, Action<T> callback, string path = "results", bool needAuthorizationHeader = true, RequestTarget target = RequestTarget.User, AutorizationHeader authHeader = AutorizationHeader.Basic)
            where T : class
        {
            var form = new WWWForm();

            if (@params != null)
                foreach (var kvp in @params)
                    if (kvp.Value != null)
                        form.AddField(kvp.Key, kvp.Value);
                    else
                        DebugEx.LogWarning(kvp.Key + " is null!!!.");


            _apiObject.StartCoroutine(
                SendRequestType(GetUrl(method), form, callback, path, HttpMethods.POST,
                    needAuthorizationHeader, Converter.Default, target, authHeader));
        }

        /// <summary>
        /// Serializes params as the raw JSON body. With null params the body is empty, so
        /// SendRequest falls back to the empty form. forceParseArray is forwarded as
        /// SendRequestType's returnError argument.
        /// </summary>
        public static void PostJson<T>(string method, object @params, Action<T> callback, string path = "results",
            bool needAuthorizationHeader = true, RequestTarget target = RequestTarget.User, AutorizationHeader AutorizationHeader = AutorizationHeader.Basic, bool forceParseArray = false, HttpMethods httpMethod = HttpMethods.POST)
            where T : class
        {
            var form = new WWWForm();

            string json = string.Empty;
            if (@params != null)
                json = JsonConvert.SerializeObject(@params);

            _apiObject.StartCoroutine(
                SendRequestType(GetUrl(method), form, callback, path, httpMethod,
                    needAuthorizationHeader, Converter.Default, target, AutorizationHeader, json, forceParseArray));
        }

        /// <summary>
        /// PUT through PostJson. returnError travels in PostJson's forceParseArray slot and reaches
        /// SendRequestType as returnError.
        /// </summary>
        public static void PutJson<T>(string method, object @params, Action<T> callback, string path = "results", bool needAuthorizationHeader = true, RequestTarget target = RequestTarget.User, AutorizationHeader authHeader = AutorizationHeader.Basic, bool returnError = false)
            where T : class
        {
            PostJson<T>(method, @params, callback, path, needAuthorizationHeader, target, authHeader, returnError, HttpMethods.PUT);
        }

        /// <summary>
        /// Runs automatically at load. It creates one persistent "ApiHelper" object with an
        /// ApiHandler component, and later calls do nothing once it exists.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        public static void InitApi()
        {
            if (_apiObject == null)
            {
                if (quitting)
                {
                    return;
                }
                DebugEx.Log("Old api: " + OldServerUrl + "\nNew api: " + serverUrl);
                var o = new GameObject("ApiHelper");
                MonoBehaviour.DontDestroyOnLoad(o);
                _apiObject = o.AddComponent<ApiHandler>();
            }
        }

        /// <summary>
        /// No form is needed for GET, and the authorization header is always sent.
        /// </summary>
        public static void Get<T>(string method, Action<T> callback, string path = "results", Converter converter = Converter.Default, RequestTarget target = RequestTarget.User, AutorizationHeader auth = AutorizationHeader.Basic) where T : class
        {
            _apiObject.StartCoroutine(SendRequestType(GetUrl(method), null, callback, path, HttpMethods.GET, true, converter, target, auth));
        }

        public static void Delete<T>(string method, Action<T> callback, string path = "results", Converter converter = Converter.Default, RequestTarget target = RequestTarget.User, AutorizationHeader authHeader = AutorizationHeader.Basic) where T : class
        {
            _apiObject.StartCoroutine(SendRequestType(GetUrl(method), null, callback, path, HttpMethods.DELETE, true, converter, target, authHeader));
        }

        private static string GetUrl(string method)
        {
            return method.StartsWith("https://") ? method : serverUrl + method;
        }

        public static void GetAndJson<T>(string method, Action<T> callback, string path = "results", Converter converter = Converter.Default, RequestTarget target = RequestTarget.User)
            where T : ApiJson
        {
            _apiObject.StartCoroutine(SendRequestTypeAndJson(GetUrl(method), null, callback, path, HttpMethods.GET, true, converter, target));
        }

        /// <summary>
        /// Parsing happens in this order: empty input gives null, then a JToken request, then a
        /// top-level array, then an object with "payload". Default JSON settings are reinstalled on
        /// every call, so error handling and enum conversion stay in force.
        /// </summary>
        public static void ProcessResponse<T>(string json, Action<T> callback, string path = "results", JObject jObject = null, Converter converter = Converter.Default, AutorizationHeader authHeader = AutorizationHeader.Basic)
            where T : class
        {
            if (string.IsNullOrEmpty(json) && jObject == null)
            {
                callback?.Invoke(null);
                return;
            }

            JsonConvert.DefaultSettings = JsonDefaultSettings;

            if (typeof(T) == typeof(JToken))
            {
                callback?.Invoke(JToken.Parse(json) as T);
                return;
            }

            // An array body is converted whole, and path is ignored.
            if (json?.StartsWith("[") == true)
            {
                T result1 = JArray.Parse(json).ToObject<T>();
                callback?.Invoke(result1);
                return;
            }

            if (jObject == null)
            {
                try
                {
                    jObject = JObject.Parse(json);
                }
                catch (Exception)
                {
                    //do nothing
                }

                // Only for non-Basic headers, a non-JSON body such as "42" is treated as an
                // integer and converted to T with Convert.ChangeType. Other text gives null. With
                // Basic, unparsable text falls through and gives null.
                if (authHeader != AutorizationHeader.Basic && jObject == null)
                {
                    if (int.TryParse(json, out var number))
                    {
                        callback?.Invoke((T)Convert.ChangeType(number, typeof(T)));
                    }
                    else
                    {
                        callback?.Invoke(null);
                    }

                    return;
                }
            }

            // Tokens found in the payload are stored as a side effect before the result is
            // extracted. Setting TransactionKey may notify IndexEx, and a refresh token is also
            // passed to IndexEx.
            if (jObject?.ContainsKey("payload") == true)
            {
                var token = jObject["payload"];

                if (token["transactionKey"] != null)
                {
                    TransactionKey = token["transactionKey"]?.ToString();
                    authTransactionKey = TransactionKey;
                }

                if (token["token"] != null)
                {
                    ApiHelper.token = token["token"]?.ToString();
                }

                if (token["refresh_token"] != null)
                {
                    refresh_token = token["refresh_token"]?.ToString();
                    IndexEx.UpdateRefreshToken(refresh_token);
                }

                // A string value is read directly. Anything else is deserialized, through
                // GroupItemConverter when Converter.Group is requested.
                if (token[path] != null)
                {
                    T result;
                    if (token[path].Type == JTokenType.String)
                    {
                        result = token[path].Value<T>();
                    }
                    else
                    {
                        if (converter == Converter.Group)
                            result = JsonConvert.DeserializeObject<T>(token[path].ToString(), new GroupItemConverter());
                        else
                            result = JsonConvert.DeserializeObject<T>(token[path].ToString());
                    }

                    callback?.Invoke(result);
                }
                else if (string.IsNullOrEmpty(path))
                {
                    T result = JsonConvert.DeserializeObject<T>(token.ToString());

                    callback?.Invoke(result);
                }
                else
                {
                    callback?.Invoke(null);
                }
            }
            else if (authHeader != AutorizationHeader.Basic && jObject != null && jObject.Type == JTokenType.Object)
            {
                T tmp = jObject.ToObject<T>();
                callback?.Invoke(tmp);
            }
            else
            {
                callback?.Invoke(null);
            }
        }

        /// <summary>
        /// Empty text gives default(T). Non-empty text is deserialized and added to the log
        /// debugger.
        /// </summary>
        private static void ProcessWsResponse<T>(string json, Action<T> callback)
        {
            T result = default;

            if (!string.IsNullOrEmpty(json))
            {
                result = JsonConvert.DeserializeObject<T>(json);
                AbacusLogDebugger.AddLogStatic(json);
            }

            callback?.Invoke(result);
        }

        public static void JsonInit()
        {
            JsonConvert.DefaultSettings = JsonDefaultSettings;
        }

        /// <summary>
        /// Enums are read and written as strings, date-like strings stay strings, and errors go to
        /// JsonErrorHandle.
        /// </summary>
        public static JsonSerializerSettings JsonDefaultSettings()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Error += JsonErrorHandle;
            settings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
            settings.DateParseHandling = Newtonsoft.Json.DateParseHandling.None;
            return settings;
        }

        public static void ForceReloadToken()
        {
            if (string.IsNullOrEmpty(refresh_token))
            {
                DebugEx.Log("refresh_token is empty");
                return;
            }

            _apiObject.StartCoroutine(ReloadToken());
        }

        /// <summary>
        /// Guests never reload. The flag makes concurrent SendRequest calls wait instead of
        /// starting their own reload. On a null result nothing changes, and the waiting request
        /// resends with the old key.
        /// </summary>
        private static IEnumerator ReloadToken()
        {
            if (Session.I.IsGuest)
            {
                yield break;
            }

            tokenReloading = true;

            bool authDone = false;
            AuthApi.Resume(refresh_token, payloadBase =>
            {
                if (payloadBase == null)
                {
                    authDone = true;
                    return;
                }

                authDone = true;
                // The new token is stored both in the session and as the transaction key used by
                // request headers.
                Session.I.Token = TransactionKey = payloadBase.token;
                Session.TestVar3 = false;
                DebugEx.Log($"Resume: Compare = {(authTransactionKey == TransactionKey)}");
            });

            yield return new WaitWhile(() => !authDone);

            tokenReloading = false;
            yield return null;
        }

        /// <summary>
        /// Shared by every request coroutine. It is set and cleared only by ReloadToken.
        /// </summary>
        static bool tokenReloading;

        /// <summary>
        /// Each attempt creates a new socket with auto-reconnect off. The callback runs once, after
        /// the loop, with the last socket and message. msgArgs is null if no message arrived.
        /// </summary>
        public static IEnumerator SendRequestWS(string url, string data, Action<WebSocketEx, MessageData> callback, int wsTimeout = 10, SslProtocols sslProtocols = SslProtocols.Tls12, bool reconnecting = true, int reconnectWSCount = -1, WsTarget wsTarget = WsTarget.Api)
        {
            WebSocketEx ws;
            int reqCount = 0;
            string msg = string.Empty;
            byte[] rawMsg = null;
            MessageData msgArgs = null;
            while (true)
            {
                ws = new WebSocketEx(url, false, null, wsTarget)
                {
                    AutoReconnect = false,
                    WaitTime = System.TimeSpan.FromSeconds(2),
                    TcpTimeout = System.TimeSpan.FromSeconds(2)
                };

                string error = string.Empty;
                bool isDone = false;
                // Open sends data if any. The first message is kept, further callbacks are
                // detached, and the socket closes, except for Scanner, which uses AutoClose. A
                // close with no error also ends the attempt and counts as success with no message.
                ws.callbacks = new ApiWebSocketCallbacks(
                    open: () =>
                    {
                        if (data != null)
                            ws.SendAsync(data, null);
                    },
                    message: (MessageData args) =>
                    {
                        isDone = true;
                        msg = args.Data;
                        rawMsg = args.RawData;
                        msgArgs = args;
                        ws.ResetCallback();
                        if (wsTarget != WsTarget.Scanner)
                            ws.CloseAsync();
                        else
                        {
                            ws.AutoClose();
                        }
                    },
                    error: (ErrorData args) =>
                    {
                        DebugEx.LogError(url + ": " + args.Message);
                        isDone = true;
                        error = args.Message;
                        ws.CloseAsync();
                    },
                    close: (CloseData args) =>
                    {
                        isDone = true;
                    }
                );

                // A negative count leaves WebSocketEx's own retry setting unchanged.
                if (reconnectWSCount >= 0)
                {
                    ws.SetMaxRetryCountForConnect(reconnectWSCount);
                }

                // Zero (SslProtocols.None) keeps the socket's default protocols.
                if (sslProtocols != 0)
                {
                    ws.EnabledSslProtocols = sslProtocols;
                }

                ws.ConnectAsync();

                float startTime = Time.realtimeSinceStartup;
                // Polls once per frame and allows one extra second beyond wsTimeout before
                // declaring a timeout.
                while (!isDone && Time.realtimeSinceStartup - startTime < wsTimeout + 1)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (!isDone)
                {
                    error = "WebSocket timeout";
                    ws.CloseAsync();
                }

                // Success hides the offline panel held by UIPrimeController instead of
                // UIOfflinePanel.
                if (string.IsNullOrEmpty(error))
                {
                    if (UIPrimeController.CheckInstance(true))
                        UIPrimeController.I.GoOfflinePanel(false);

                    break;
                }
                else
                {
                    DebugEx.LogError(error);
                }

                if (UIPrimeController.CheckInstance(true))
                {
                    if (reqCount >= repeatCount)
                    {
                        UIPrimeController.I.offlinePanel.ShowExitButton();
                    }

                    UIPrimeController.I.GoOfflinePanel(true);
                    UIPrimeController.I.offlinePanel.StartTimer(wsTimeout);
                }

                // The delay comes from ApiHelper.timeout, not wsTimeout. With the default timeout
                // of 10 and a 10 s wsTimeout, a timed-out attempt has already used about 11 s, so
                // the next one starts at once.
                yield return new WaitForSeconds(GetWaitSeconds(startTime));

                // Without reconnecting, one failed attempt ends the loop and the callback gets
                // null message data.
                if (!reconnecting)
                    break;

                reqCount++;
            }

            callback?.Invoke(ws, msgArgs);
        }

        /// <summary>
        /// Fixed at 10 s, TLS 1.2, reconnecting and the default retry count. The text is logged and
        /// deserialized into T.
        /// </summary>
        public static void SendRequestTypeWS<T>(string url, string data, Action<T> callback, WsTarget wsTarget = WsTarget.Api) where T : class
        {
            _apiObject.StartCoroutine(SendRequestWS(url, data,
                            (WebSocketEx ws, MessageData args) =>
                            {
                                ESDebug.Log(null, url + ": " + args?.Data);
                                ProcessWsResponse<T>(args?.Data, callback);
                            }, 10, SslProtocols.Tls12, true, -1, wsTarget));
        }

        public static void SendRequestStringWS(string url, string data, Action<WebSocketEx, MessageData> callback, int wsTimeout = 10, SslProtocols sslProtocols = SslProtocols.Tls12, bool reconnecting = true, bool needLog = true, int reconnectWSCount = -1, WsTarget wsTarget = WsTarget.Api)
        {
            _apiObject.StartCoroutine(SendRequestWS(url, data,
                (WebSocketEx ws, MessageData args) =>
                {
                    callback?.Invoke(ws, args);
                },
                wsTimeout, sslProtocols, reconnecting, reconnectWSCount, wsTarget));
        }

        /// <summary>
        /// Deserializes the text into T and logs it through ESDebug and the log debugger before
        /// calling back.
        /// </summary>
        private static void ProcessResponse<T>(TorleLix torlelix, string json, Action<T> callback)
        {
            var result = JsonConvert.DeserializeObject<T>(json);
            ESDebug.Log(torlelix, json);
            AbacusLogDebugger.AddLogStatic(json);
            callback?.Invoke(result);
        }

        /// <summary>
        /// Delegates to the host object, so the delayed action only runs while that object exists.
        /// </summary>
        public static void Invoke(Action action, float time)
        {
            _apiObject.Invoke(action, time);
        }

        public static MonoBehaviour helper => _apiObject;

        /// <summary>
        /// Lets other code run coroutines on the persistent host so they survive scene loads. It
        /// requires InitApi to have run.
        /// </summary>
        public static Coroutine StartCoroutine(IEnumerator enumerator)
        {
            return helper.StartCoroutine(enumerator);
        }
        internal static void StopCoroutine(Coroutine coroutine)
        {
            helper.StopCoroutine(coroutine);
        }
        internal static void StopCoroutine(IEnumerator enumerator)
        {
            helper.StopCoroutine(enumerator);
        }

        internal static MonoBehaviour GetHelper()
        {
            return _apiObject;
        }
    }
}
