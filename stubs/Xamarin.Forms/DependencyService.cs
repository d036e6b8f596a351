// Stand-in for Xamarin.Forms' DependencyService: one shared instance per registered type,
// registered by Register<T>/Register<TInterface, TImpl> or by [assembly: Dependency(typeof(X))] in a loaded assembly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum DependencyFetchTarget
    {
        GlobalInstance,
        NewInstance
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementor)
        {
            Implementor = implementor;
        }

        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object locker = new object();
        static readonly List<Type> implementors = new List<Type>();
        static readonly Dictionary<Type, Type> registered = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<TInterface, TImpl>() where TInterface : class where TImpl : class, TInterface
        {
            lock (locker)
            {
                registered[typeof(TInterface)] = typeof(TImpl);
                instances.Remove(typeof(TInterface));
            }
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (locker)
            {
                var type = Find(typeof(T));
                if (type == null)
                    return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance)
                    return (T)Activator.CreateInstance(type);
                if (!instances.TryGetValue(typeof(T), out var instance))
                {
                    instance = Activator.CreateInstance(type);
                    instances[typeof(T)] = instance;
                }
                return (T)instance;
            }
        }

        static Type Find(Type wanted)
        {
            if (registered.TryGetValue(wanted, out var type))
                return type;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => scanned.Add(a)))
                implementors.AddRange(assembly.GetCustomAttributes<DependencyAttribute>().Select(a => a.Implementor));
            return implementors.FirstOrDefault(t => wanted.IsAssignableFrom(t));
        }
    }
}
