// Stand-in for Unity's Behaviour and MonoBehaviour (UnityEngine): enabled, coroutines, Invoke; messages come from Host.
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public virtual bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue != value)
                {
                    enabledValue = value;
                    if (this is MonoBehaviour mb)
                    {
                        Host.SyncBehaviour(mb);
                    }
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableCalled, started;

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartRoutine(this, routine, null, false);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return Host.StartRoutine(this, methodName, null, false);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            return Host.StartRoutine(this, methodName, value, true);
        }

        public void StopCoroutine(string methodName)
        {
            Host.StopRoutines(this, c => !c.invoke && c.methodName == methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Host.StopRoutines(this, c => !c.invoke && c.root == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Host.StopRoutines(this, c => c == routine);
        }

        public void StopAllCoroutines()
        {
            Host.StopRoutines(this, c => !c.invoke);
        }

        public void Invoke(string methodName, float time)
        {
            Host.StartInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Host.StartInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Host.StopRoutines(this, c => c.invoke);
        }

        public void CancelInvoke(string methodName)
        {
            Host.StopRoutines(this, c => c.invoke && c.methodName == methodName);
        }

        public bool IsInvoking()
        {
            return Host.coroutines.Exists(c => ReferenceEquals(c.owner, this) && c.invoke && !c.done);
        }

        public bool IsInvoking(string methodName)
        {
            return Host.coroutines.Exists(c => ReferenceEquals(c.owner, this) && c.invoke && !c.done && c.methodName == methodName);
        }
    }
}
