using System;

namespace SelleVan.Common
{
    /// <summary>
    /// Gives the one instance of T, made on first use through T's parameterless constructor,
    /// which may be private.
    /// </summary>
    public abstract class SingletonObject<T> where T : class
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        public static T Instance
        {
            get { return _instance.Value; }
        }
    }
}
