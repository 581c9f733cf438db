// Stand-in for the OpenTelemetry collector (an outside server) behind the configuration's OtelHost:
// answers GET <host>/health as the collector's health check does, and records every OTLP export
// it receives (gRPC or HTTP) as one line in a record file: time, path, size and the printable text
// of the body, so a tracking record's JSON can be found in it.
using System.Buffers;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Core.Features;
using Microsoft.Extensions.Logging;

namespace OtelCollector;

public static class Collector
{
    private static readonly Lock RecordLock = new();

    /// <summary>
    /// Starts listening on 127.0.0.1:port (HTTP/1.1 and cleartext HTTP/2 for gRPC) and returns the
    /// running application; dispose it to stop.
    /// </summary>
    public static async Task<WebApplication> StartAsync(int port, string recordPath)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            // The connections marked below look like TLS ones while their requests say "http".
            kestrel.AllowAlternateSchemes = true;
            kestrel.Listen(IPAddress.Loopback, port, listen =>
            {
                listen.Protocols = HttpProtocols.Http1AndHttp2;
                listen.Use(next => connection => SelectHttp2ByPreface(connection, next));
            });
        });

        var app = builder.Build();

        app.MapGet("{**path}", (string path) => path.EndsWith("health")
            ? Results.Json(new { status = "Server available" })
            : Results.NotFound());

        app.MapPost("{**path}", async (HttpContext context) =>
        {
            using var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            var bytes = body.ToArray();

            var text = new StringBuilder();
            foreach (var character in Encoding.UTF8.GetString(bytes))
            {
                text.Append(char.IsControl(character) ? '.' : character);
            }

            lock (RecordLock)
            {
                File.AppendAllText(recordPath,
                    $"{DateTime.UtcNow:O} {context.Request.Path} {bytes.Length} bytes {text}{Environment.NewLine}");
            }

            if (context.Request.ContentType?.StartsWith("application/grpc") == true)
            {
                // An empty Export*ServiceResponse: a 5-byte frame of length 0, then grpc-status OK.
                context.Response.ContentType = "application/grpc";
                await context.Response.Body.WriteAsync(new byte[5]);
                context.Response.AppendTrailer("grpc-status", "0");
                return;
            }

            context.Response.StatusCode = StatusCodes.Status200OK;
        });

        await app.StartAsync();

        return app;
    }

    private static readonly byte[] Http2Preface = "PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n"u8.ToArray();

    /// <summary>
    /// Without TLS Kestrel serves HTTP/1.1 only on a mixed endpoint; gRPC clients open cleartext
    /// HTTP/2 with the connection preface, so a connection that starts with it is marked as one
    /// that negotiated "h2", which is what Kestrel reads to choose HTTP/2. Nothing is consumed.
    /// </summary>
    private static async Task SelectHttp2ByPreface(ConnectionContext connection, ConnectionDelegate next)
    {
        var result = await connection.Transport.Input.ReadAtLeastAsync(Http2Preface.Length);
        var start = result.Buffer.Slice(0, Math.Min(result.Buffer.Length, Http2Preface.Length)).ToArray();
        connection.Transport.Input.AdvanceTo(result.Buffer.Start);

        if (start.AsSpan().SequenceEqual(Http2Preface))
        {
            var negotiated = new Http2Negotiated();
            connection.Features.Set<ITlsConnectionFeature>(negotiated);
            connection.Features.Set<ITlsApplicationProtocolFeature>(negotiated);
        }

        await next(connection);
    }

    private sealed class Http2Negotiated : ITlsConnectionFeature, ITlsApplicationProtocolFeature
    {
        public ReadOnlyMemory<byte> ApplicationProtocol => "h2"u8.ToArray();

        public X509Certificate2 ClientCertificate { get; set; }

        public Task<X509Certificate2> GetClientCertificateAsync(CancellationToken cancellationToken) =>
            Task.FromResult<X509Certificate2>(null);
    }
}
