// Stand-in for Unity's MonoBehaviour: coroutines, Invoke and the script callbacks run by the player loop.
using System;
using System.Collections;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Messages.InvokeForEnumerator(this, methodName, value);
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        [Obsolete("StartCoroutine_Auto has been deprecated. Use StartCoroutine instead")]
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time, -1f);
        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f)
            {
                throw new UnityException("Invoke repeat rate has to be larger than 0.00001F)");
            }
            Invokes.Add(this, methodName, time, repeatRate);
        }
    }

    public class UnityException : Exception
    {
        public UnityException() : base("A Unity Runtime error occurred!")
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }
}
