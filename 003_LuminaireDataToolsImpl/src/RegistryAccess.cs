namespace LuminaireDataTools.Impl
{
    using System.Threading;
    using Abstracts;
    using Microsoft.Win32;

    /// <summary>
    /// Provides access to the registry.
    /// </summary>
    public class RegistryAccess : IRegistryAccess
    {
        /// <summary>
        /// Serialises the first creation, so concurrent first callers share one instance.
        /// </summary>
        private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
        private static IRegistryAccess? instance;

        /// <summary>
        /// Gets the first instance of the <see cref="IRegistryAccess"/>.
        /// </summary>
        /// <returns>Returns a <see cref="IRegistryAccess"/>.</returns>
        public static IRegistryAccess DefaultInstance
        {
            get
            {
                if (instance is not null)
                {
                    return instance;
                }

                try
                {
                    DefaultInstanceLock.Wait();

                    // Checked again under the lock in case another thread created the instance
                    // while this one waited. The instance holds no state, and each GetInt reads
                    // the registry afresh.
                    return instance ?? (instance = new RegistryAccess());
                }
                finally
                {
                    DefaultInstanceLock.Release();
                }
            }
        }

        /// <summary>
        /// Gets the <paramref name="value"/> at the registry <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The key where to look for the <paramref name="value"/>.</param>
        /// <param name="value">The value that is wanted.</param>
        /// <param name="fallback">The fallback to use if no value can be found.</param>
        /// <returns>Returns the specified value or the fallback.</returns>
        public int? GetInt(string key, string value, int? fallback = null)
            => (int?)Registry.GetValue(key, value, fallback);
    }
}
