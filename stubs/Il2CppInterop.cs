// Stand-in for Il2CppInterop, the runtime that joins managed code to the game's IL2CPP runtime. Not
// the real runtime: type registration is recorded, and arrays are plain managed arrays.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        internal static readonly HashSet<Type> s_Registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => s_Registered.Add(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppReferenceArray<T> : IEnumerable<T> where T : class
    {
        private readonly T[] m_Items;

        public Il2CppReferenceArray(T[] items)
        {
            m_Items = items;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)m_Items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_Items.GetEnumerator();
    }
}
