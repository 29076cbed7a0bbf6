/*
 * Stand-in for the Java side of the phone (part of stubs/Android): Java.Lang.Object, the base of
 * every Android object, which can also wrap a plain value (a byte[] PDU, a string extra), and
 * Java.Util.UUID.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        static long lastHandle;
        static readonly Dictionary<IntPtr, Object> live = new Dictionary<IntPtr, Object>();

        readonly object value;

        public Object()
        {
            Handle = new IntPtr(Interlocked.Increment(ref lastHandle));
            lock (live) live[Handle] = this;
        }

        internal Object(object value) : this() { this.value = value; }

        public IntPtr Handle { get; }

        public Class Class => new Class(GetType());

        /// <summary>Values written through JNIEnv.SetField, by field name.</summary>
        public Dictionary<string, object> Fields { get; } = new Dictionary<string, object>();

        internal static Object FromHandle(IntPtr handle)
        {
            lock (live) return live.TryGetValue(handle, out var o) ? o : null;
        }

        internal object Value => value;

        public static implicit operator Object(byte[] bytes) => new Object(bytes);
        public static implicit operator Object(string text) => text == null ? null : new Object(text);
        public static explicit operator byte[](Object o) => (byte[])o?.value;
        public static explicit operator string(Object o) => o?.value as string;
        public static explicit operator Object[](Object o) => (Object[])o?.value;

        /// <summary>
        /// Gives the wrapped value's text, or else the type's full name, where Java's
        /// Object.toString gives the class name followed by @ and a hash code.
        /// </summary>
        public override string ToString() => value?.ToString() ?? GetType().FullName;

        public void Dispose() { lock (live) live.Remove(Handle); }
    }

    public sealed class Class : Object
    {
        internal Class(Type type) { Type = type; }
        internal Type Type { get; }
        public string Name => Type.FullName;
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid guid;
        UUID(Guid guid) { this.guid = guid; }
        public static UUID RandomUUID() => new UUID(Guid.NewGuid());
        public override string ToString() => guid.ToString();
    }
}
