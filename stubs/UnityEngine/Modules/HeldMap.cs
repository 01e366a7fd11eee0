// Stand-in for the Unity engine: a small key/value store for the state the stand-in components hold.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keys and values in two lists, so that Instantiate, which copies lists element by element, gives a copy
    /// its own values (a Dictionary would be shared between the original and its copies).
    /// </summary>
    internal sealed class HeldMap<TKey, TValue>
    {
        private List<TKey> m_Keys = new List<TKey>();
        private List<TValue> m_Values = new List<TValue>();

        public List<TValue> Values { get { return new List<TValue>(m_Values); } }

        private int IndexOf(TKey key)
        {
            var cmp = EqualityComparer<TKey>.Default;
            for (int i = 0; i < m_Keys.Count; i++) if (cmp.Equals(m_Keys[i], key)) return i;
            return -1;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            int i = IndexOf(key);
            value = i >= 0 ? m_Values[i] : default(TValue);
            return i >= 0;
        }

        public TValue this[TKey key]
        {
            get { TValue v; TryGetValue(key, out v); return v; }
            set
            {
                int i = IndexOf(key);
                if (i >= 0) m_Values[i] = value; else { m_Keys.Add(key); m_Values.Add(value); }
            }
        }

        public void CopyFrom(HeldMap<TKey, TValue> other)
        {
            m_Keys = new List<TKey>(other.m_Keys);
            m_Values = new List<TValue>(other.m_Values);
        }
    }
}
