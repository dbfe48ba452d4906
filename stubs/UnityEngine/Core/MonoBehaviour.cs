// Stands in for Unity's UnityEngine.MonoBehaviour: coroutines and Invoke; the messages are sent by World.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        /// <summary>
        /// An unknown method name starts nothing and logs nothing; Unity logs an error.
        /// </summary>
        public Coroutine StartCoroutine(string methodName, object value = null) =>
            Coroutines.Start(this, (IEnumerator)Messages.Call(this, methodName, value));
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.root == routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Invokes.Add(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
