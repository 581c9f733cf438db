using System;
using System.Collections.Generic;

namespace StructureRepositories
{
    /// <summary>
    /// Maps each registered type to the factory that makes it. Resolve calls the factory every
    /// time, so a factory that returns a captured instance (RepositoryStorage) gives one shared
    /// object, and one that calls a constructor gives a fresh repository.
    /// </summary>
    internal class RepositoryLocator
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// A second registration of the same type replaces the first.
        /// </summary>
        public void Register<T>(Func<T> factory) where T : class
        {
            _factories[typeof(T)] = factory;
        }

        /// <summary>
        /// Throws for a type that was never registered. A repository is handed this locator, so
        /// it can resolve the others.
        /// </summary>
        public T Resolve<T>() where T : class
        {
            if (!_factories.TryGetValue(typeof(T), out Func<object> factory))
            {
                throw new InvalidOperationException("No factory registered for " + typeof(T).FullName + ".");
            }

            T instance = (T)factory();
            if (instance is DataRepository repository)
            {
                repository.Locator = this;
            }

            return instance;
        }
    }
}
