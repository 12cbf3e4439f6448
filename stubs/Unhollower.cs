// Stand-in for the IL2CPP interop (Unhollower): objects with a unique native Pointer, casts, and the
// class injector that registers plug-in types.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnhollowerBaseLib
{
    public class Il2CppObjectBase
    {
        private static long s_LastPointer;

        public IntPtr Pointer { get; private set; }

        public Il2CppObjectBase() : this(NewPointer()) { }
        public Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer;
        }

        /// <summary>A new native object, as the game would allocate it.</summary>
        public static IntPtr NewPointer() => (IntPtr)Interlocked.Increment(ref s_LastPointer);

        public T TryCast<T>() where T : class => this as T;
        public T Cast<T>() where T : class => this as T ?? throw new InvalidCastException($"{GetType()} is not a {typeof(T)}");

        /// <summary>A copy of this object at a native object of its own.</summary>
        internal Il2CppObjectBase CloneObject()
        {
            var copy = (Il2CppObjectBase)MemberwiseClone();
            copy.Pointer = NewPointer();
            return copy;
        }
    }
}

namespace UnhollowerBaseLib.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event)]
    public class HideFromIl2Cpp : Attribute { }
}

namespace UnhollowerRuntimeLib
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> s_Registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => s_Registered.Add(typeof(T));

        public static bool IsTypeRegisteredInIl2Cpp(Type type) => s_Registered.Contains(type);
    }
}
