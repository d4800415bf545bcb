// Stand-in for UnityEngine.Events (UnityEvent and UnityAction). Keeps runtime listeners and calls them in
// the order added. No persistent (inspector) listeners; listeners are not copied by Instantiate.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal Delegate calls;

        public void RemoveAllListeners() => calls = null;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls = Delegate.Combine(calls, call);
        public void RemoveListener(UnityAction call) => calls = Delegate.RemoveAll(calls, call);
        public void Invoke() => (calls as UnityAction)?.Invoke();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls = Delegate.Combine(calls, call);
        public void RemoveListener(UnityAction<T0> call) => calls = Delegate.RemoveAll(calls, call);
        public void Invoke(T0 arg0) => (calls as UnityAction<T0>)?.Invoke(arg0);
    }
}
