// Stand-in for Unity's MonoBehaviour: a script the player loop sends messages to, with coroutines.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }

        public void StopCoroutine(Coroutine routine) { PlayerLoop.StopCoroutine(this, routine, null); }

        public void StopCoroutine(IEnumerator routine) { PlayerLoop.StopCoroutine(this, null, routine); }

        public void StopAllCoroutines() { PlayerLoop.StopCoroutine(this, null, null); }

        public static void print(object message) { Debug.Log(message); }
    }
}
