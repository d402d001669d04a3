using System;

namespace _Core
{
    /// <summary>
    /// One lazily created instance per T, built through T's constructor even when it is private.
    /// </summary>
    public abstract class Singleton<T> where T : class
    {
        private static readonly object instanceLock = new object();
        private static T instance;

        public static T Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = (T)Activator.CreateInstance(typeof(T), true);
                    }
                    return instance;
                }
            }
        }
    }
}
