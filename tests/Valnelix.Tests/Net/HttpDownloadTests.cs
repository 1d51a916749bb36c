using System;
using System.IO;
using System.Net;
using System.Threading;
using Valnelix.Net;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Net
{
    public class HttpDownloadTests : IDisposable
    {
        /// <summary>
        /// Keeps the last percentage the download reported.
        /// </summary>
        private class Indicator : IPWPercentageIndicator
        {
            public int Percentage;
            public int GetPercentage() { return Percentage; }
            public void SetPercentage(int pct) { Percentage = pct; }
        }

        private readonly Loopback _lb = new Loopback();

        public HttpDownloadTests()
        {
            // The test's server sends the files of its folder.
            _lb.Serve(delegate (HttpListenerContext ctx, string sessionid)
            {
                // The leading '/' is trimmed because Path.Combine with a rooted second path
                // returns that path alone, outside Dir.
                string file = Path.Combine(_lb.Dir, ctx.Request.Url.AbsolutePath.TrimStart('/'));
                if (!File.Exists(file))
                    return false;
                byte[] data = File.ReadAllBytes(file);
                // HttpListener needs the length before the first write; once the body has started
                // it can no longer be set.
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                return true;
            });
        }

        public void Dispose()
        {
            _lb.Dispose();
        }

        [Fact]
        public void DownloadThreadFetchesAFileAndShowsProgress()
        {
            byte[] data = new byte[20000];
            // A fixed seed makes the 20000 bytes the same on every run.
            new Random(1).NextBytes(data);
            File.WriteAllBytes(Path.Combine(_lb.Dir, "firmware.bin"), data);
            string dest = Path.Combine(_lb.Dir, "got.bin");

            Indicator indicator = new Indicator();
            HttpDownloadThread thread = new HttpDownloadThread(indicator);
            thread.Download(_lb.Url("firmware.bin"), dest);
            // Waits up to 100 × 100 ms = 10 s for the thread to end and report 100.
            for (int i = 0; i < 100 && (thread.IsAlive || indicator.Percentage < 100); i++)
                Thread.Sleep(100);

            Assert.False(thread.IsAlive);
            Assert.Equal(100, indicator.Percentage);
            Assert.Equal(data, File.ReadAllBytes(dest));
        }

        [Fact]
        public void MissingFileIsADownloadError()
        {
            string dest = Path.Combine(_lb.Dir, "none.bin");
            Assert.Throws<HttpDownload.HttpDownloadException>(() => new HttpDownload().Download(_lb.Url("none.bin"), dest));
            // A failed download leaves no file at the destination.
            Assert.False(File.Exists(dest));
        }
    }
}
