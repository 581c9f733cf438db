/*
 * Chooses the application's language identifier once, at construction, from a command-line
 * argument, demo mode or the current thread culture, limited to a supported set with a fixed
 * fallback. It then applies that identifier as both the formatting culture and the UI culture of
 * the constructing thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Dial.Datahub.Telemetry.Abstractions;
using Dial.PlugIns.Standard.Offline.Abstractions.Controller;
using Microsoft.Extensions.Logging;

namespace Dial.PlugIns.Standard.Offline.Controller;

public partial class LanguageController : ILanguageController
{
  private const int DefaultLanguageId = 0x0809;
  private readonly HashSet<int> _supportedLanguages;
  private readonly ILogger<LanguageController> _logger;

  public LanguageController(
    List<int> supportedLanguages,
    string[] args,
    bool demoMode,
    IDatahubTelemetryProvider telemetryProvider)
  {
    // Copying into a set removes duplicates and gives constant-time lookups for the checks in
    // ResolveLanguageId.
    var languages = new HashSet<int>();
    foreach (var language in supportedLanguages)
    {
      languages.Add(language);
    }
    _supportedLanguages = languages;
    _logger = telemetryProvider.CreateLogger<LanguageController>();

    // Resolution reads the thread's existing culture, so it must run before the two assignments
    // below replace it; only the constructing thread is changed.
    LanguageId = DetermineLanguage(args, demoMode);
    var culture = new CultureInfo(LanguageId);
    Thread.CurrentThread.CurrentCulture = culture;
    Thread.CurrentThread.CurrentUICulture = culture;
  }

  private int DetermineLanguage(string[] args, bool demoMode)
  {
    try
    {
      _logger.MethodCalled();
      var lcid = ResolveLanguageId(args, demoMode);
      _logger.LogInformation("Determined language LCID: {Lcid}", lcid);
      return lcid;
    }
    catch (Exception exception)
    {
      _logger.UnhandledException(exception);
      throw;
    }
    finally
    {
      _logger.MethodFinished();
    }
  }

  internal int ResolveLanguageId(string[] args, bool demoMode)
  {
    try
    {
      _logger.MethodCalled();
      // Only the second argument is read. A number that parses but is not supported returns the
      // fallback without trying the thread culture, while an unparsable argument falls through.
      // Example: with 1031 supported, args {"x","1031"} yield 1031 and {"x","7"} yield the
      // fallback.
      if (args.Length > 1 && int.TryParse(args[1], out var lcid))
      {
        return _supportedLanguages.Contains(lcid) ? lcid : DefaultLanguageId;
      }

      // Demo mode ignores the thread culture and always uses the fallback.
      if (demoMode)
      {
        return DefaultLanguageId;
      }

      return _supportedLanguages.Contains(Thread.CurrentThread.CurrentCulture.LCID)
        ? Thread.CurrentThread.CurrentCulture.LCID
        : DefaultLanguageId;
    }
    catch (Exception exception)
    {
      _logger.UnhandledException(exception);
      throw;
    }
    finally
    {
      _logger.MethodFinished();
    }
  }
}
