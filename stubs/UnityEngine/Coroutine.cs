// Stand-in for Unity's coroutines and yield instructions (plain replacement of the Unity engine's scheduler).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class YieldInstruction {
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// Only isDone; Unity's AsyncOperation also has progress, allowSceneActivation and a completed
    /// event.
    /// </summary>
    public class AsyncOperation : YieldInstruction {
        internal string m_Scene;
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction {
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
        internal readonly MonoBehaviour m_Owner;
        internal bool m_Done;
        internal string m_Name;
        object m_Wait;
        float m_WaitUntil;
        int m_WaitFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            m_Owner = owner;
            m_Stack.Add(routine);
        }

        internal bool CanResume() {
            if (Time.frameCount <= m_WaitFrame) return false;
            if (m_Wait is WaitForSeconds) return Time.time + 1e-4f >= m_WaitUntil;
            if (m_Wait is AsyncOperation op) return op.isDone;
            if (m_Wait is Coroutine co) return co.m_Done;
            return true;
        }

        internal void Step() {
            while (!m_Done && m_Stack.Count > 0) {
                var top = m_Stack[m_Stack.Count - 1];
                bool more;
                try {
                    more = top.MoveNext();
                } catch (System.Exception e) {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (!more) {
                    m_Stack.RemoveAt(m_Stack.Count - 1);
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) {
                    m_Stack.Add(nested);
                    continue;
                }
                m_Wait = y;
                m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) m_WaitUntil = Time.time + w.m_Seconds;
                if ((y is AsyncOperation op && op.isDone) || (y is Coroutine c && c.m_Done)) {
                    continue;
                }
                return;
            }
            m_Done = true;
        }
    }
}
