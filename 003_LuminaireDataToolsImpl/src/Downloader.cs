/*
 * Downloads a resource synchronously over HTTP GET and returns its body as bytes. All calls,
 * including those on the lazily created shared instance, go through one static HttpClient.
 */
using System.Net.Http;
using System.Threading;
using LuminaireDataTools.Abstracts;
using M3DToolBox.Extensions;

namespace LuminaireDataTools.Impl;

public sealed class Downloader : IDownloader
  {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static readonly HttpClient HttpClient = new();
    private static IDownloader? _instance;

    public static IDownloader DefaultInstance
    {
      get
      {
        if (_instance is not null) return _instance;

        try
        {
          DefaultInstanceLock.Wait();
          return _instance is not null
            ? _instance
            : _instance ??= new Downloader();
        }
        finally
        {
          DefaultInstanceLock.Release();
        }
      }
    }

    public byte[] Download(string uri)
    {
      using var request = new HttpRequestMessage(HttpMethod.Get, uri);

      using var response = HttpClient.Send(request);
      // A non-success status throws HttpRequestException here, so callers never receive an error
      // page's body as data.
      response.EnsureSuccessStatusCode();

      using var stream = response.Content.ReadAsStream();
      // Reads the response stream into a byte array through the ToArray extension; the request,
      // response and stream are disposed when the method returns.
      return stream.ToArray();
    }
  }
