// Part of the Unity engine stand-in: replaces UnityEngine.MonoBehaviour (coroutines, Invoke) and UnityEngine.ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }
            if (!CanStartCoroutine())
            {
                return null;
            }
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            if (!CanStartCoroutine())
            {
                return null;
            }
            var m = Messages.Find(GetType(), methodName, value != null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = Messages.Invoke(this, m, value, false) as IEnumerator;
            return routine == null ? null : Coroutines.Start(this, routine, methodName);
        }

        bool CanStartCoroutine()
        {
            if (destroyed || m_GameObject is null)
            {
                return false;
            }
            if (!m_GameObject.activeInHierarchy || m_GameObject.isAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + m_GameObject.m_Name + "' is inactive!");
                return false;
            }
            return true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine != null)
            {
                Coroutines.Stop(co => ReferenceEquals(co.owner, this) && ReferenceEquals(co.routine, routine));
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Coroutines.Stop(co => ReferenceEquals(co, routine));
            }
        }

        public void StopCoroutine(string methodName)
        {
            Coroutines.Stop(co => ReferenceEquals(co.owner, this) && co.methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }

        public void Invoke(string methodName, float time)
        {
            Coroutines.AddInvoke(this, methodName, time, 0f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f)
            {
                throw new UnityException("Invoke repeat rate has to be larger than 0.00001F)");
            }
            Coroutines.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Coroutines.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Coroutines.CancelInvokes(this, methodName ?? "");
        }

        public bool IsInvoking()
        {
            return Coroutines.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Coroutines.IsInvoking(this, methodName ?? "");
        }
    }

    public class ScriptableObject : Object
    {
        internal bool awoken;
        internal bool onEnableSent;

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = CreateWithoutMessages(type);
            if (so != null)
            {
                Lifecycle.AwakenScriptableObject(so);
            }
            return so;
        }

        internal static ScriptableObject CreateWithoutMessages(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created.");
                return null;
            }
            try
            {
                return (ScriptableObject)Activator.CreateInstance(type, true);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                throw;
            }
        }
    }
}
