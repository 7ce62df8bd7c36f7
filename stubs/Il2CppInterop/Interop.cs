// Stand-in for Il2CppInterop: the root of every Il2Cpp proxy, Il2CppType.Of and the Il2Cpp arrays.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        /// <summary>A plain cast: null on a wrong type.</summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new Il2CppSystem.Type(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppArrayBase<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        public Il2CppArrayBase(T[] items) => _items = items;
        public int Length => _items.Length;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public class Il2CppReferenceArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppReferenceArray(T[] items) : base(items) { }
    }

    public class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : struct
    {
        public Il2CppStructArray(T[] items) : base(items) { }
        public static implicit operator Il2CppStructArray<T>(T[] items) => new(items);
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    /// <summary>Registers managed classes with Il2Cpp; nothing needs it here.</summary>
    public static class ClassInjector { }
}

namespace Il2CppInterop.Runtime.Attributes
{
    /// <summary>Keeps a managed member out of Il2Cpp's sight; nothing needs it here.</summary>
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class HideFromIl2CppAttribute : System.Attribute { }
}
