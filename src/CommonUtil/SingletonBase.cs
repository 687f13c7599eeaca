using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Holds one shared instance of T per process, built on first use. T may derive from this class
    /// (so T.Instance() works) or be any class with a public parameterless constructor.
    /// </summary>
    public abstract class SingletonBase<T> where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T(), true);

        public static T Instance()
        {
            return instance.Value;
        }
    }
}
