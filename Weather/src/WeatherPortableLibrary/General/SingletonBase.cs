using System;

namespace WeatherPortableLibrary.General
{
    /// <summary>
    /// One instance of T, made on first use through T's constructor, private or public. Creation
    /// is locked, so threads share one instance; a constructor that throws is tried again on the
    /// next use.
    /// </summary>
    public class SingletonBase<T> where T : class
    {
        private static volatile T instance;
        private static readonly object padlock = new object();

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = (T)Activator.CreateInstance(typeof(T), true);
                        }
                    }
                }
                return instance;
            }
        }
    }
}
