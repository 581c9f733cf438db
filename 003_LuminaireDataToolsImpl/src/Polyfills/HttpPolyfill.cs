#if NETFRAMEWORK
using System.IO;
using System.Net.Http;

namespace LuminaireDataTools.Impl;

/// <summary>
/// The blocking HttpClient.Send and HttpContent.ReadAsStream that .NET Framework lacks, over their
/// asynchronous forms.
/// </summary>
internal static class HttpPolyfill
{
    public static HttpResponseMessage Send(this HttpClient client, HttpRequestMessage request)
        => client.SendAsync(request).GetAwaiter().GetResult();

    public static Stream ReadAsStream(this HttpContent content)
        => content.ReadAsStreamAsync().GetAwaiter().GetResult();
}
#endif
