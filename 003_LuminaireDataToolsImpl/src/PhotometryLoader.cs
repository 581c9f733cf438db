using System.IO;
using System.Threading;
using Dial.PhotometrySuite.Core.Public;
using LuminaireDataTools.Abstracts;

namespace LuminaireDataTools.Impl;

/// <summary>
/// Reads EULUMDAT and IES files with the factory's parser. A file the parser cannot read throws
/// its ParserException.
/// </summary>
public sealed class PhotometryLoader : IPhotometryLoader
  {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static IPhotometryLoader? _instance;
    private readonly IPhotometrySuiteFactory _photometrySuiteFactory;

    public static IPhotometryLoader DefaultInstance
    {
      get
      {
        if (_instance is not null) return _instance;

        try
        {
          DefaultInstanceLock.Wait();
          return _instance ??= new PhotometryLoader(PhotometrySuiteFactory.DefaultInstance);
        }
        finally
        {
          DefaultInstanceLock.Release();
        }
      }
    }

    public PhotometryLoader(IPhotometrySuiteFactory photometrySuiteFactory) => _photometrySuiteFactory = photometrySuiteFactory;

    public IPhotometryData CreatePhotometryData(string file) => CreatePhotometryData(File.ReadAllBytes(file));

    /// <summary>
    /// Parsed without cross-validation of the stated light output ratio, with the tolerance of 5 %
    /// the file helper also uses.
    /// </summary>
    public IPhotometryData CreatePhotometryData(byte[] data)
    {
      using var stream = new MemoryStream(data);
      return _photometrySuiteFactory.CreatePhotometryParser().Parse(stream, false, 0.05);
    }
  }
