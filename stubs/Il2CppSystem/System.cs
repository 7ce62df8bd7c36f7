// Stand-in for Il2CppSystem: the Il2Cpp object and type, and its collections as thin wrappers of .NET's.
namespace Il2CppSystem
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase { }

    public class Type : Object
    {
        public Type(System.Type wrapped) => Wrapped = wrapped;
        public System.Type Wrapped { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }
}

namespace Il2CppSystem.Reflection
{
    public class MethodInfo : Object { }
}
