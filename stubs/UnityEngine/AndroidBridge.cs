// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy), calling the C# stand-ins of the Java classes.
// Mapping: the Java class "a.b.C$D" (dot or slash form) is the C# type Android.a.b.C_D in this assembly (a nested type Android.a.b.C+D also
// does). new AndroidJavaObject(name, args) calls its constructor; Call/Call<T> reach the wrapped object's public method, field or
// property of that exact name, CallStatic/GetStatic the type's static ones. Arguments that are AndroidJavaObjects are passed as the objects
// they wrap (unless the parameter takes an AndroidJavaObject), proxies and delegates as they are; objects returned for an AndroidJavaObject
// are wrapped. A Java class without a stand-in throws AndroidJavaException, as a missing class on a device does.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly Type type;
        internal readonly object obj;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = Resolve(className);
            object[] a = null;
            ConstructorInfo c = type.GetConstructors().FirstOrDefault(k => (a = Args(k.GetParameters(), args ?? new object[0])) != null);
            if (c == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " takes these arguments");
            obj = c.Invoke(BindingFlags.DoNotWrapExceptions, null, a, null);
        }

        internal AndroidJavaObject(Type type, object obj)
        {
            this.type = type;
            this.obj = obj;
        }

        internal static Type Resolve(string className)
        {
            string n = "Android." + className.Replace('/', '.');
            Assembly asm = typeof(AndroidJavaObject).Assembly;
            Type t = asm.GetType(n.Replace('$', '_')) ?? asm.GetType(n.Replace('$', '+'));
            if (t == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className.Replace('/', '.'));
            return t;
        }

        internal static object[] Args(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length) return null;
            object[] r = new object[args.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                object a = args[i];
                if (a is AndroidJavaObject && !typeof(AndroidJavaObject).IsAssignableFrom(pt)) a = ((AndroidJavaObject)a).obj;
                if (a == null)
                {
                    if (pt.IsValueType) return null;
                }
                else if (!pt.IsInstanceOfType(a))
                {
                    if (pt == typeof(AndroidJavaObject)) a = new AndroidJavaObject(a.GetType(), a);
                    else if (a is Delegate && typeof(Delegate).IsAssignableFrom(pt)) a = Delegate.CreateDelegate(pt, ((Delegate)a).Target, ((Delegate)a).Method);
                    else if (a.GetType().IsPrimitive && pt.IsPrimitive) a = Convert.ChangeType(a, pt);
                    else return null;
                }
                r[i] = a;
            }
            return r;
        }

        static object Invoke(Type t, object target, string methodName, object[] args)
        {
            args = args ?? new object[0];
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
            MethodInfo[] ms = t.GetMethods(flags).Where(m => m.Name == methodName).OrderBy(m => m.GetParameters().Select((p, i) => i < args.Length && p.ParameterType.IsInstanceOfType(args[i]) ? 0 : 1).Sum()).ToArray();
            foreach (MethodInfo m in ms)
            {
                object[] a = Args(m.GetParameters(), args);
                if (a != null) return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, a, null);
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no method with name='" + methodName + "' in class " + t.FullName);
        }

        static object Field(Type t, object target, string fieldName)
        {
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
            FieldInfo f = t.GetField(fieldName, flags);
            if (f != null) return f.GetValue(target);
            // A public C# property of that name also answers here, where Unity's GetStatic reads
            // only a Java static field.
            PropertyInfo p = t.GetProperty(fieldName, flags);
            if (p != null) return p.GetValue(target);
            throw new AndroidJavaException("java.lang.NoSuchFieldError: no field with name='" + fieldName + "' in class " + t.FullName);
        }

        internal static T Result<T>(object r)
        {
            if (r == null) return default(T);
            if (r is T) return (T)r;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(r.GetType(), r);
            return (T)Convert.ChangeType(r, typeof(T));
        }

        Type Target { get { return obj == null ? type : obj.GetType(); } }

        public void Call(string methodName, params object[] args)
        {
            Invoke(Target, obj, methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Result<T>(Invoke(Target, obj, methodName, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(type, null, methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Result<T>(Invoke(type, null, methodName, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            return Result<T>(Field(type, null, fieldName));
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas Unity's releases the object's Java reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Resolve(className), null)
        {
        }
    }

    // A Java interface implemented in C#: the stand-ins call Invoke when Java would, which calls the subclass's method of that name.
    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(x => x.Name == methodName))
            {
                object[] a = AndroidJavaObject.Args(m.GetParameters(), args ?? new object[0]);
                if (a != null) return AndroidJavaObject.Result<AndroidJavaObject>(m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, a, null));
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + javaInterface + "." + methodName);
        }
    }
}
