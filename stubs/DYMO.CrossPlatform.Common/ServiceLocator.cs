// Stand-in for the label printing API's service locator: loads the assemblies registered by name
// and creates the public classes in them that implement an interface.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DYMO.CrossPlatform.Common.ServiceLocator
{
    public class ServiceLocator
    {
        private readonly List<Assembly> _assemblies = new List<Assembly>();

        public static ServiceLocator Instance { get; } = new ServiceLocator();

        /// <summary>
        /// Loads the assembly of that name (from beside the library) and registers it once.
        /// </summary>
        public void AddAssemblyToLocator(string assemblyName)
        {
            lock (_assemblies)
            {
                if (!IsAssemblyLoaded(assemblyName))
                {
                    _assemblies.Add(Assembly.Load(new AssemblyName(assemblyName)));
                }
            }
        }

        public bool IsAssemblyLoaded(string assemblyName)
        {
            lock (_assemblies)
            {
                return _assemblies.Any(a => a.GetName().Name == assemblyName);
            }
        }

        public T CreateTypeFromInterface<T>(params object[] args)
        {
            return (T)Activator.CreateInstance(FirstType<T>(), args);
        }

        public IEnumerable<Lazy<T>> CreateMany<T>()
        {
            return FindTypes<T>().Select(t => new Lazy<T>(() => (T)Activator.CreateInstance(t))).ToList();
        }

        public Lazy<T> CreateServiceFromInterface<T>()
        {
            Type type = FirstType<T>();
            return new Lazy<T>(() => (T)Activator.CreateInstance(type));
        }

        private Type FirstType<T>()
        {
            return FindTypes<T>().FirstOrDefault()
                ?? throw new InvalidOperationException("No registered assembly holds a class that implements " + typeof(T).FullName);
        }

        private List<Type> FindTypes<T>()
        {
            lock (_assemblies)
            {
                return _assemblies.SelectMany(a => a.GetExportedTypes())
                    .Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t)).ToList();
            }
        }
    }
}
