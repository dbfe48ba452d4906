using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FirebaseUnloadFiles : MonoBehaviour
{
    public string pathToDirectory = "C:/Users/user/Downloads/Telegram Desktop/Lessons15-26/";
    public string pathOnServer = "Russian";

    /// <summary>
    /// Coroutines are queued here so uploads can run one at a time.
    /// </summary>
    Queue<IEnumerator> coroutineQueue = new Queue<IEnumerator>();
}
