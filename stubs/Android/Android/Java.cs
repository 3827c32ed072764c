// Stand-in for the Java classes that 002 reaches through Xamarin.Android's bindings (java.lang, java.io, java.net,
// java.util, javax.net): .NET objects do the work (a Java.Net.Socket is a System.Net.Sockets.Socket).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Each object gets the next number from a shared counter, so handles differ from object to
        /// object but are not JNI references as in Xamarin.Android.
        /// </summary>
        public IntPtr Handle { get; } = new IntPtr(System.Threading.Interlocked.Increment(ref handles));
        static long handles;

        public Class Class => Class.FromType(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message) : base(message) { }
    }

    public sealed class Class : Object
    {
        readonly Type type;

        Class(Type type) => this.type = type;

        /// <summary>Java's name for the class: Xamarin.Android makes it from the namespace, lower-cased, and the type name.</summary>
        public string CanonicalName => (type.Namespace ?? "").ToLowerInvariant() + "." + type.Name;

        public static Class FromType(Type type) => new Class(type);

        // No Java runtime here: classes of the Android framework itself cannot be loaded.
        public static Class ForName(string className) => throw new ClassNotFoundException(className);

        /// <summary>
        /// Always throws NoSuchMethodException in this stub, whereas Java returns the matching
        /// public method when the class has one.
        /// </summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => throw new NoSuchMethodException(name);

        /// <summary>
        /// Always throws NoSuchFieldException here, whereas Java returns the field that the class
        /// declares under that name.
        /// </summary>
        public Reflect.Field GetDeclaredField(string name) => throw new NoSuchFieldException(name);
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string name) : base(name) { }
    }

    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string name) : base(name) { }
    }

    public static class Thread
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }
}

namespace Java.Lang.Reflect
{
    public abstract class Field : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        public abstract Java.Lang.Object Get(Java.Lang.Object obj);
        public abstract bool GetBoolean(Java.Lang.Object obj);
    }

    public abstract class Method : Java.Lang.Object
    {
        public abstract Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args);
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public abstract class InputStream : Java.Lang.Object
    {
        public abstract int Available();
    }

    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);

        public string AbsolutePath { get; }
    }
}

namespace Java.Net
{
    public class SocketException : Java.IO.IOException
    {
        public SocketException(string message) : base(message) { }
    }

    /// <summary>java.net.Socket over a .NET socket; the streams are the socket's.</summary>
    public class Socket : Java.Lang.Object
    {
        readonly System.Net.Sockets.Socket socket;
        Stream input, output;

        /// <summary>Connects at once, as new Socket(host, port) does.</summary>
        public Socket(string host, int port)
        {
            socket = new System.Net.Sockets.Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(host, port);
                IsConnected = true;
            }
            catch (System.Net.Sockets.SocketException e)
            {
                socket.Dispose();
                throw new SocketException(e.SocketErrorCode == SocketError.ConnectionRefused ? "Connection refused" : e.Message);
            }
        }

        public bool IsConnected { get; private set; }

        public bool IsClosed { get; private set; }

        public bool IsBound => socket.IsBound;

        public int SendBufferSize { get => socket.SendBufferSize; set => socket.SendBufferSize = value; }

        public int ReceiveBufferSize { get => socket.ReceiveBufferSize; set => socket.ReceiveBufferSize = value; }

        public bool KeepAlive
        {
            get => (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) != 0;
            set => socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value);
        }

        public int SoTimeout { get => socket.ReceiveTimeout; set => socket.ReceiveTimeout = value; }

        public Stream InputStream => input ??= new Android.Runtime.InputStreamInvoker(new SocketInput(socket), new NetworkStream(socket, false));

        public Stream OutputStream => output ??= new NetworkStream(socket, false);

        public void Close()
        {
            IsClosed = true;
            socket.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                socket.Dispose();
        }

        sealed class SocketInput : Java.IO.InputStream
        {
            readonly System.Net.Sockets.Socket socket;

            public SocketInput(System.Net.Sockets.Socket socket) => this.socket = socket;

            public override int Available() => socket.Available;
        }
    }
}

namespace Java.Util
{
    public class BitSet : Java.Lang.Object
    {
        readonly HashSet<int> bits = new HashSet<int>();

        /// <summary>
        /// A negative index is simply stored here, whereas Java's BitSet throws
        /// IndexOutOfBoundsException for it.
        /// </summary>
        public void Set(int bitIndex) => bits.Add(bitIndex);

        public bool Get(int bitIndex) => bits.Contains(bitIndex);
    }

    public interface IMap
    {
        System.Collections.ICollection Values();
    }

    /// <summary>The phone's language setting; here the host's UI culture.</summary>
    public class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo culture;

        Locale(System.Globalization.CultureInfo culture) => this.culture = culture;

        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentUICulture);

        // BCP 47 tag as Java gives it ("en-GB"); "und" for no language.
        public string ToLanguageTag() => culture.Name.Length == 0 ? "und" : culture.Name;
    }
}

namespace Javax.Net
{
    /// <summary>Opens sockets on the network it belongs to (here: this machine's).</summary>
    public class SocketFactory : Java.Lang.Object
    {
        public virtual Java.Net.Socket CreateSocket(string host, int port) => new Java.Net.Socket(host, port);
    }
}
