/*
 * Reports whether ULD export is enabled, based on a per-user registry setting. The check only
 * applies on Windows; on other platforms it always reports false without touching the registry.
 * The registry reader is injected, and a shared instance built on the shared registry reader is
 * created lazily under a lock.
 */
using System.Threading;
using DcfCommunication.Extensions;
using LuminaireDataTools.Abstracts;

namespace LuminaireDataTools.Impl;

public class RalnerenProfile : IRalnerenProfile
  {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static IRalnerenProfile? _instance;
    private readonly IRegistryAccess _registryAccess;

    public static IRalnerenProfile DefaultInstance
    {
      get
      {
        // Fast path without the lock once the instance exists.
        if (_instance is not null) return _instance;

        try
        {
          DefaultInstanceLock.Wait();
          // Checks again under the lock, so waiting threads reuse the instance that was just
          // created.
          return _instance is not null
            ? _instance
            : _instance ??= new RalnerenProfile(RegistryAccess.DefaultInstance);
        }
        finally
        {
          DefaultInstanceLock.Release();
        }
      }
    }

    /// <summary>
    /// The parameterless constructor uses its own new RegistryAccess instead of the shared one.
    /// </summary>
    public RalnerenProfile() : this(new RegistryAccess())
    {
    }

    public RalnerenProfile(IRegistryAccess registryAccess) => _registryAccess = registryAccess;

    public bool IsUldExportEnabled()
    {
      if (!PlatformDetectionExtensions.IsWindows()) return false;

      // Reads the integer value EnableULDExport from the current user's application key; a missing
      // value comes back as null.
      var key = _registryAccess.GetInt("HKEY_CURRENT_USER\\SOFTWARE\\DIAL GmbH\\RalneRen 2.0\\Global",
        "EnableULDExport");

      // A missing value or 0 means disabled, and any other integer, for example 1 or -1, means
      // enabled.
      return key is not null && key != 0;
    }
  }
