/*
 * Test harness that opens the ATM at start. When autoLogin is set, it logs in with the chosen
 * testData entry, selects the first returned profile and then refreshes the bank customer. Each
 * API step is wrapped as a coroutine that waits on a flag set by its callback. The inspector
 * buttons feed sample JSON to the response parser.
 */
using System.Collections;
using System.Collections.Generic;

using Api.Types;

using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Triggers;

using JetBrains.Annotations;

using NaughtyAttributes;

using Utils;

using UnityEngine;

using static Cysharp.Threading.Tasks.UniTask;

using Newtonsoft.Json.Linq;
using Api.Types.Bank;
using Api;

public class AtmTest : MonoBehaviour
{
    public bool autoLogin;
    public int activeUser;
    [ReorderableList] public TestData[] testData;

    private static List<Profile> _profiles;

    private void Start()
    {
        Session.IsNewApi = true;
        AtmLoader.ShowAtm();

        if (autoLogin)
        {
            ApiHelper.StartCoroutine(ProfileSelection());
        }
    }

    public IEnumerator Login()
    {
        return UniTask.ToCoroutine(async () =>
        {
            // The callback sets done and stores the profiles that ProfileSelection reads later.
            // The wait can end early through the token from GetCancellationAfterDelay(1000).
            bool done = false;

            AuthApi.Login(testData[activeUser].login, testData[activeUser].password, profiles =>
            {
                done = true;
                _profiles = profiles;
            });

            await UniTask.WaitUntil(() => done, PlayerLoopTiming.Update, ApiTest.UniTaskHelper.GetCancellationAfterDelay(1000));
        });
    }

    public IEnumerator ProfileSelection()
    {
        return UniTask.ToCoroutine(async () =>
        {
            // Login must finish first because the profile id comes from _profiles[0]. After
            // selection, the transaction key is replaced by the current token.
            await Login();
            bool done = false;

            AuthApi.ProfileSelection(_profiles[0].id, ApiHelper.TransactionKey, profile =>
            {
                done = true;

                ApiHelper.TransactionKey = ApiHelper.token;
            });

            await UniTask.WaitUntil(() => done, PlayerLoopTiming.Update, ApiTest.UniTaskHelper.GetCancellationAfterDelay(1000));

            BankUIManager.I.CustomerUpdate();
        });
    }

    [Button]
    public void ParserTest()
    {
        // The same object is sent once wrapped in a JSON array and once bare, to compare how
        // ProcessResponse handles each.
        string json = "[{\"cart_pay\":\"0\"}]";

        ApiHelper.ProcessResponse<JToken>(json, TestCallback);
    }

    [Button]
    public void ParserTest1()
    {
        string json = "{\"cart_pay\":\"0\"}";

        ApiHelper.ProcessResponse<JToken>(json, TestCallback);
    }

    [Button]
    public void ParserTest2()
    {
        string json = "{\"cart_pay\":\"0\"}";

        var jToken = JToken.Parse(json);
    }

    private void TestCallback(JToken t)
    {
        var r = new ArrayResponse<CartPay>(t);
    }
}

[System.Serializable]
public class TestData
{
    public string login;
    public string password;

}
