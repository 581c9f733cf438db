using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Program.Tests.Net48
{
    /// <summary>
    /// What the datasheet tests read and give: the PDF's text, a small picture, a logger that keeps
    /// the errors.
    /// </summary>
    internal static class TestPdf
    {
        /// <summary>
        /// The PDF's text, once pdftoppm has rendered its first page.
        /// </summary>
        public static string Text(string pdf)
        {
            Run("pdftoppm", $"-r 30 -png -f 1 -l 1 \"{pdf}\" \"{pdf}\"");
            Assert.True(new FileInfo(pdf + "-1.png").Length > 0);
            return Run("pdftotext", $"-layout \"{pdf}\" -");
        }

        /// <summary>
        /// A PNG file of 4 x 2 red pixels.
        /// </summary>
        public static byte[] Png()
        {
            using (var image = new Image<Rgba32>(4, 2, new Rgba32(200, 50, 50)))
            using (var stream = new MemoryStream())
            {
                image.SaveAsPng(stream);
                return stream.ToArray();
            }
        }

        private static string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }
    }

    internal class ListLogger : ILogger
    {
        public List<string> Errors { get; } = new List<string>();

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (logLevel == LogLevel.Error)
            {
                Errors.Add(formatter(state, exception));
            }
        }
    }
}
