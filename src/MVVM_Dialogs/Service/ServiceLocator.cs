using System;
using System.Collections.Generic;

namespace MVVM_Dialogs.Service
{
    /// <summary>
    /// Hands out the services registered at start; each Resolve calls the registered factory.
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

        public static void Register<T>(Func<T> factory)
        {
            factories[typeof(T)] = () => factory();
        }

        public static T Resolve<T>()
        {
            return (T)factories[typeof(T)]();
        }
    }
}
