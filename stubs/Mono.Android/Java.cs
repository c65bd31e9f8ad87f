// Stand-in for Mono.Android's Java.* bindings (Java.Lang.Object, Java.IO.FileDescriptor, Java.Util.Locale).
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        readonly string _text;

        public Object() { }
        /// <summary>
        /// Both arguments are ignored in this stub, unlike Mono.Android, where this constructor
        /// wraps the given JNI handle.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        Object(string text) { _text = text; }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }

        public override string ToString() => _text ?? base.ToString();

        public static implicit operator Object(string value) => value == null ? null : new Object(value);
        public static explicit operator string(Object value) => value?.ToString();
    }
}

namespace Java.IO
{
    public class FileDescriptor : Java.Lang.Object
    {
        internal readonly string Path;
        internal FileDescriptor(string path) { Path = path; }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        internal Locale(string language) { Language = language; }
        public string Language { get; }
        public override string ToString() => Language;
    }
}

// Namespaces that the Android part imports without using a type from them.
namespace Java.Lang.Reflect { internal static class NamespacePlaceholder { } }
namespace Java.Interop { internal static class NamespacePlaceholder { } }
