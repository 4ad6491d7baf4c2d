// Stand-in for Java.Lang and Java.Lang.Reflect (Mono.Android): Object, ICharSequence, boxes, Class, Runnable, Thread, exceptions, Method/Field over .NET reflection
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public Object()
        {
        }

        /// <summary>
        /// The handle and ownership are ignored and Handle is always zero, since no Java peer
        /// exists, unlike Mono.Android, where such an object wraps a JNI reference.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public IntPtr Handle => IntPtr.Zero;
        public Class Class => Class.FromType(GetType());
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        static object Raw(Object o) => o?.GetType().GetField("Value")?.GetValue(o);
        public static explicit operator int(Object value) => Convert.ToInt32(Raw(value));
        public static explicit operator long(Object value) => Convert.ToInt64(Raw(value));
        public static explicit operator float(Object value) => Convert.ToSingle(Raw(value));
        public static explicit operator double(Object value) => Convert.ToDouble(Raw(value));
        public static explicit operator bool(Object value) => Convert.ToBoolean(Raw(value));
        public static explicit operator string(Object value) => value?.ToString();
    }

    public class Box<T> : Object
    {
        public readonly T Value;
        public Box(T value) { Value = value; }
        public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Box<T> b && Equals(b.Value, Value);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public sealed class Boolean : Box<bool>
    {
        public Boolean(bool value) : base(value) { }
        public static readonly Boolean True = new Boolean(true);
        public static readonly Boolean False = new Boolean(false);
        public static Class Type => Class.FromType(typeof(bool));
        public override string ToString() => Value ? "true" : "false";
    }

    public sealed class Integer : Box<int>
    {
        public Integer(int value) : base(value) { }
        public int IntValue() => Value;
        public static Integer ValueOf(int value) => new Integer(value);
    }

    public sealed class Long : Box<long>
    {
        public Long(long value) : base(value) { }
    }

    public sealed class Float : Box<float>
    {
        public Float(float value) : base(value) { }
        public static Float ValueOf(float value) => new Float(value);
    }

    public sealed class Double : Box<double>
    {
        public Double(double value) : base(value) { }
    }

    public sealed class String : Box<string>, ICharSequence
    {
        public String(string value) : base(value ?? "") { }
        public override string ToString() => Value;
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action handler) { action = handler; }
        public virtual void Run() { action?.Invoke(); }
    }

    public class Thread : Object
    {
        readonly System.Threading.Thread thread;
        /// <summary>
        /// Runs as a .NET background thread, so it never keeps the process alive, unlike a Java
        /// thread, which by default is not a daemon.
        /// </summary>
        public Thread(Action runnable) { thread = new System.Threading.Thread(() => runnable()) { IsBackground = true }; }
        public Thread(IRunnable runnable) : this(runnable.Run) { }
        public void Start() { thread.Start(); }
        public static void Sleep(long millis) { System.Threading.Thread.Sleep((int)millis); }
    }

    public class Class : Object
    {
        public readonly Type Type;
        Class(Type type) { Type = type; }
        public static Class FromType(Type type) => new Class(type);
        public string Name => Type.FullName;
        public string SimpleName => Type.Name;
        public override bool Equals(object obj) => obj is Class c && c.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => FindMethod(name, parameterTypes, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) => FindMethod(name, parameterTypes, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);

        /// <summary>
        /// A Java-style name matches as written or with its first letter upper-cased, and a "getX"
        /// with no parameters falls back to a property or field X. Parameter types are only
        /// counted, never compared, so overloads with equal counts give the first one found, unlike
        /// Java, which matches names and types exactly.
        /// </summary>
        Reflect.Method FindMethod(string name, Class[] parameterTypes, BindingFlags flags)
        {
            int count = parameterTypes?.Length ?? 0;
            string upper = char.ToUpperInvariant(name[0]) + name.Substring(1);
            string property = name.StartsWith("get") && name.Length > 3 ? name.Substring(3) : null;
            var method = Type.GetMethods(flags).FirstOrDefault(m => (m.Name == name || m.Name == upper) && m.GetParameters().Length == count);
            if (method != null)
            {
                return new Reflect.Method(method, null);
            }
            if (count == 0 && property != null)
            {
                var member = (MemberInfo)Type.GetProperty(property, flags) ?? Type.GetField(property, flags);
                if (member != null)
                {
                    return new Reflect.Method(null, member);
                }
            }
            throw new NoSuchMethodException(Type.FullName + "." + name);
        }

        public Reflect.Field GetDeclaredField(string name)
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            var member = (MemberInfo)Type.GetField(name, flags) ?? Type.GetProperty(name, flags);
            if (member == null)
            {
                throw new NoSuchFieldException(Type.FullName + "." + name);
            }
            return new Reflect.Field(member);
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class ReflectiveOperationException : Exception
    {
        public ReflectiveOperationException(string message) : base(message) { }
    }

    public class NoSuchMethodException : ReflectiveOperationException
    {
        public NoSuchMethodException(string message) : base(message) { }
    }

    public class NoSuchFieldException : ReflectiveOperationException
    {
        public NoSuchFieldException(string message) : base(message) { }
    }

    public class ClassCastException : RuntimeException
    {
        public ClassCastException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Java.Lang.Reflect
{
    public class Method : Java.Lang.Object
    {
        readonly MethodInfo method;
        readonly MemberInfo member;
        internal Method(MethodInfo method, MemberInfo member) { this.method = method; this.member = member; }
        /// <summary>
        /// Only stored: private members are reached whether or not it is set, unlike Java, which
        /// refuses them until it is set to true.
        /// </summary>
        public bool Accessible { get; set; }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            object target = obj;
            object result;
            try
            {
                if (method != null)
                {
                    var ps = method.GetParameters();
                    var values = (args ?? new Java.Lang.Object[0]).Select((a, i) => Unbox(a, ps[i].ParameterType)).ToArray();
                    result = method.Invoke(method.IsStatic ? null : target, values);
                }
                else
                {
                    result = member is PropertyInfo p ? p.GetValue(target) : ((FieldInfo)member).GetValue(target);
                }
            }
            catch (TargetInvocationException e)
            {
                throw new InvocationTargetException(e.InnerException);
            }
            return Wrap(result);
        }

        internal static object Unbox(Java.Lang.Object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            var field = value.GetType().GetField("Value");
            return field != null ? Convert.ChangeType(field.GetValue(value), type) : value;
        }

        internal static Java.Lang.Object Wrap(object value)
        {
            switch (value)
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case string s: return new Java.Lang.String(s);
                case bool b: return new Java.Lang.Boolean(b);
                case int i: return new Java.Lang.Integer(i);
                case long l: return new Java.Lang.Long(l);
                case float f: return new Java.Lang.Float(f);
                case double d: return new Java.Lang.Double(d);
                // Any other result becomes its ToString text in a String box, unlike Java
                // reflection, which hands back the object itself.
                default: return new Java.Lang.String(value.ToString());
            }
        }
    }

    public class Field : Java.Lang.Object
    {
        readonly MemberInfo member;
        internal Field(MemberInfo member) { this.member = member; }
        public bool Accessible { get; set; }
        public Java.Lang.Object Get(Java.Lang.Object obj) => Method.Wrap(member is PropertyInfo p ? p.GetValue(obj) : ((FieldInfo)member).GetValue(obj));
    }

    public class InvocationTargetException : Java.Lang.ReflectiveOperationException
    {
        /// <summary>
        /// Keeps only the inner exception's message, not the exception, unlike Java, where the
        /// target exception stays reachable as the cause.
        /// </summary>
        public InvocationTargetException(System.Exception inner) : base(inner?.Message) { }
    }
}

namespace Java.Lang
{
    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }
}
