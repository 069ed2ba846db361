/*
 * Creates one instance on first use in a field the caller owns, using double-checked locking. A
 * field that is already set is returned without locking; otherwise the caller's lock is taken and
 * the field is tested again, so two threads cannot both create it. The first overload creates the
 * concrete type U and stores it as T, while the second creates T itself. Activator.CreateInstance
 * needs a public parameterless constructor.
 */
using System;

namespace ZenroLin.Mobile.Devices.Hw.Base
{
    public static class SingletonHelper
    {
        public static T AquireSingleton<T, U>(object singletonLock, ref T singletonInstance) where U : T
        {
            if (singletonInstance != null)
                return singletonInstance;

            lock (singletonLock)
            {
                if (singletonInstance == null)
                {
                    singletonInstance = (T)Activator.CreateInstance(typeof(U));
                    return singletonInstance;
                }
                else
                    return singletonInstance;
            }
        }


        public static T AquireSingleton<T>(object singletonLock, ref T singletonInstance)
        {
            if (singletonInstance != null)
                return singletonInstance;

            lock (singletonLock)
            {
                if (singletonInstance == null)
                {
                    singletonInstance = (T)Activator.CreateInstance(typeof(T));
                    return singletonInstance;
                }
                else
                    return singletonInstance;
            }
        }

    }
}
