// Stand-in for the Unity engine: MonoBehaviour with coroutines and Invoke, run by the Host's
// simulated frame loop. Coroutines stop when their object is deactivated or destroyed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            Host.Track(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            // Invoke runs as a coroutine here, so StopAllCoroutines and deactivating the object
            // also cancel it; in Unity StopAllCoroutines leaves pending Invokes alone.
            Coroutine c = StartCoroutine(InvokeLater(methodName, time));
            if (c != null) c.InvokedMethod = methodName;
        }

        IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Host.Send(this, methodName);
        }

        public void CancelInvoke(string methodName)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.InvokedMethod == methodName) c.Stop();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal object Waiting;
        internal float ResumeTime;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        internal string InvokedMethod;

        internal void Stop()
        {
            Done = true;
            Owner.coroutines.Remove(this);
        }

        internal void Advance()
        {
            while (!Done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e) { Host.LogException(e); Stop(); return; }
                if (Done) return;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                Waiting = y;
                if (y is WaitForSeconds w) ResumeTime = Time.time + w.seconds;
                return;
            }
            Stop();
        }

        internal bool ReadyIn(Host.Phase phase)
        {
            switch (Waiting)
            {
                case WaitForFixedUpdate _: return phase == Host.Phase.Fixed;
                case WaitForEndOfFrame _: return phase == Host.Phase.EndOfFrame;
                case WaitForSeconds _: return phase == Host.Phase.Update && Time.time >= ResumeTime;
                case Coroutine other: return phase == Host.Phase.Update && other.Done;
                case AsyncOperation op: return phase == Host.Phase.Update && op.isDone;
                default: return phase == Host.Phase.Update;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) => until = Time.unscaledTime + time;
        public override bool keepWaiting => Time.unscaledTime < until;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
