/*
 * Classifies files and byte arrays by luminaire or photometry format, and offers small helpers for
 * paths, deletion and temporary files. For a path, existence is checked first, then the extension;
 * only when the extension yields Unknown is the whole file read and classified by its content. The
 * .sld and .uld extensions count only if the product factory can also read the file. Content
 * detection tries ULD, then SLD, then the photometry suite's detector, and finally a trial parse
 * that reports IES. The Try helpers return false instead of throwing.
 */
using System;
using System.IO;
using System.Threading;
using LuminaireDataTools.Abstracts;

namespace LuminaireDataTools.Impl;

public sealed class FileHelper : IFileHelper
  {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static IFileHelper? _instance;
    private readonly IPhotometrySuiteFactory _photometrySuiteFactory;
    private readonly IProductFactory _productFactory;

    public static IFileHelper DefaultInstance
    {
      get
      {
        // Fast path without the lock once the instance exists.
        if (_instance is not null) return _instance;

        try
        {
          DefaultInstanceLock.Wait();
          // Checks again under the lock, so only one instance is created even when several threads
          // arrive together.
          return _instance is not null
            ? _instance
            : _instance ??= new FileHelper(PhotometrySuiteFactory.DefaultInstance, ProductFactory.DefaultInstance);
        }
        finally
        {
          DefaultInstanceLock.Release();
        }
      }
    }

    public FileHelper(IPhotometrySuiteFactory photometrySuiteFactory, IProductFactory productFactory)
    {
      _photometrySuiteFactory = photometrySuiteFactory;
      _productFactory = productFactory;
    }

    public bool TryDelete(string file)
    {
      try
      {
        // File.Delete does not throw for a missing file, so a missing file also returns true. Any
        // exception (access, invalid path) returns false.
        File.Delete(file);
        return true;
      }
      catch
      {
        return false;
      }
    }

    public bool Exists(string file) => File.Exists(file);

    public FileType GetFileType(string file)
    {
      if (!Exists(file))
        return FileType.FileNotExists;

      var fileTypeByExtension = GetFileTypeByExtension(file);
      if (fileTypeByExtension != FileType.Unknown)
        return fileTypeByExtension;

      // Reached only when the extension gave Unknown, including .sld or .uld files the product
      // factory could not read; such files are then classified by their bytes.
      return GetFileTypeByContent(File.ReadAllBytes(file));
    }

    public FileType GetFileType(byte[] data) => GetFileTypeByContent(data);

    public bool TryGetUrl(string path, out string url)
    {
      url = string.Empty;
      if (!TryGetAsUri(path, out var uri))
        return false;

      // Uri normalises the scheme to lower case, so ordinal comparison accepts upper-case HTTP
      // too. Only absolute http and https URIs pass.
      if (!Uri.UriSchemeHttp.Equals(uri?.Scheme, StringComparison.Ordinal) &&
          !Uri.UriSchemeHttps.Equals(uri?.Scheme, StringComparison.Ordinal))
        return false;

      url = uri?.AbsoluteUri ?? string.Empty;
      // On success url is the normalised absolute URI; on failure it stays empty.
      return !string.IsNullOrWhiteSpace(url);
    }

    public bool TryGetLocalPath(string path, out string localPath)
    {
      localPath = string.Empty;
      if (!TryGetAsUri(path, out var uri))
        return false;

      // Only absolute file-scheme URIs are accepted. On Windows an absolute path such as
      // C:\dir\a.ldt parses as one, and its LocalPath is returned.
      if (!Uri.UriSchemeFile.Equals(uri?.Scheme, StringComparison.Ordinal))
        return false;

      localPath = uri?.LocalPath ?? string.Empty;
      return !string.IsNullOrWhiteSpace(localPath);
    }

    public bool TryToSaveTemporary(byte[] bytes, out string savedAt)
    {
      savedAt = string.Empty;
      // The name is random with a .tmp suffix inside the temp directory, so concurrent calls do
      // not overwrite each other's files.
      var tmpFile = Path.Combine(Path.GetTempPath(), CreateRandomFilename());

      try
      {
        File.WriteAllBytes(tmpFile, bytes);
        savedAt = tmpFile;
        return true;
      }
      catch
      {
        // Removes any partly written file before reporting failure; savedAt stays empty.
        TryDelete(tmpFile);
      }

      return false;
    }

    private FileType GetFileTypeByExtension(string file)
    {
      var extension = Path.GetExtension(file);
      if (extension.Equals(".sld", StringComparison.OrdinalIgnoreCase))
      {
        // An .sld extension counts as SLD only when the product factory can read the file;
        // otherwise the result is Unknown, and the caller falls back to content detection.
        var isReadable = _productFactory.IsSldReadable(file);
        if (!isReadable)
          return FileType.Unknown;

        return FileType.SLD;
      }

      if (extension.Equals(".uld", StringComparison.OrdinalIgnoreCase))
      {
        var isReadable = _productFactory.IsUldReadable(file);
        if (!isReadable)
          return FileType.Unknown;

        return FileType.ULD;
      }
      
      var fileTypeDetector = _photometrySuiteFactory.CreateFileTypeDetector();
      // Extensions other than .sld and .uld are mapped through the photometry suite's detector; an
      // unrecognised extension becomes Unknown.
      return GetFileTypeFromPhotometryFileType(fileTypeDetector.GetPhotometryTypeByExtension(file));
    }

    private FileType GetFileTypeByContent(byte[] data)
    {
      // ULD is tested before SLD, so data that both readers accept is reported as ULD.
      if (_productFactory.IsUldReadable(data))
        return FileType.ULD;

      if (_productFactory.IsSldReadable(data))
        return FileType.SLD;

      return GetFileFromNonUldData(data);
    }

    private FileType GetFileFromNonUldData(byte[] data)
    {
      using var ms = new MemoryStream(data);

      var fileTypeDetector = _photometrySuiteFactory.CreateFileTypeDetector();
      var photometryType = fileTypeDetector.GetPhotometryTypeByContent(ms);

      if (photometryType != Dial.PhotometrySuite.Import.Public.PhotometryFileType.None) return GetFileTypeFromPhotometryFileType(photometryType);
      // The same stream the detector read is passed to the trial parse; when the parse succeeds,
      // the data is reported as Ies.
      return IsPhotometryParsable(ms) ? FileType.Ies : FileType.Unknown;
    }

    private bool IsPhotometryParsable(MemoryStream ms)
    {
      try
      {
        var parser = _photometrySuiteFactory.CreatePhotometryParser();
        parser.Parse(ms, false, 0.05);
        return true;
      }
      catch (Dial.PhotometrySuite.Import.ParserException e)
      {
        // A parse failure whose inner exception is LuminaireFluxIsZeroException still counts as
        // parsable. Any other ParserException or exception means Unknown.
        return e.InnerException is Dial.PhotometrySuite.Import.LuminaireFluxIsZeroException;
      }
      catch
      {
        return false;
      }
    }

    private static bool TryGetAsUri(string path, out Uri? uri) => Uri.TryCreate(path, UriKind.Absolute, out uri);

    /// <summary>
    /// CIBSE maps to CibseTm14, None maps to Unknown, and any type without its own case also
    /// becomes Unknown.
    /// </summary>
    private static FileType GetFileTypeFromPhotometryFileType(Dial.PhotometrySuite.Import.Public.PhotometryFileType photometryFileType) =>
      photometryFileType switch
      {
        Dial.PhotometrySuite.Import.Public.PhotometryFileType.None => FileType.Unknown,
        Dial.PhotometrySuite.Import.Public.PhotometryFileType.Eulumdat => FileType.Eulumdat,
        Dial.PhotometrySuite.Import.Public.PhotometryFileType.Eulumdat2 => FileType.Eulumdat2,
        Dial.PhotometrySuite.Import.Public.PhotometryFileType.Ies => FileType.Ies,
        Dial.PhotometrySuite.Import.Public.PhotometryFileType.CIBSE => FileType.CibseTm14,
        Dial.PhotometrySuite.Import.Public.PhotometryFileType.Ltli => FileType.Ltli,
        _ => FileType.Unknown,
      };

    private static string CreateRandomFilename() => Path.GetRandomFileName() + ".tmp";
  }
