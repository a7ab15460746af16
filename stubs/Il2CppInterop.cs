// Stand-in for Il2CppInterop, which in the game wraps native IL2CPP objects and types in managed proxies: only the
// members that Save Slot Names calls. Here an IL2CPP type is the managed type itself, and an object's class is a
// native block that holds its class name as an ANSI string.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Il2CppSystem
{
    public class Type
    {
        public Type(System.Type systemType) { SystemType = systemType; }

        public System.Type SystemType { get; }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type From(System.Type type) { return new Il2CppSystem.Type(type); }

        public static Il2CppSystem.Type Of<T>() { return From(typeof(T)); }
    }

    public static class IL2CPP
    {
        private static readonly Dictionary<System.Type, IntPtr> Classes = new Dictionary<System.Type, IntPtr>();

        public static IntPtr il2cpp_object_get_class(IntPtr obj)
        {
            System.Type t = UnityEngine.Object.FromPointer(obj).GetType();
            IntPtr klass;
            if (!Classes.TryGetValue(t, out klass)) Classes[t] = klass = Marshal.StringToHGlobalAnsi(t.Name);
            return klass;
        }

        // A class block starts with its name.
        public static IntPtr il2cpp_class_get_name(IntPtr klass) { return klass; }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppArrayBase<T> : IEnumerable<T>
    {
        private readonly T[] _items;

        public Il2CppArrayBase(T[] items) { _items = items; }

        public T this[int index] { get { return _items[index]; } set { _items[index] = value; } }

        public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)_items).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : struct
    {
        public Il2CppStructArray(long size) : base(new T[size]) { }
    }
}
