using System;
using System.IO;
using System.Net;
using Valnelix.Net;
using Xunit;

namespace Valnelix.Tests.Net
{
    public class HttpServerTests : IDisposable
    {
        private readonly Loopback _lb = new Loopback();

        public void Dispose()
        {
            _lb.Dispose();
        }

        private static int Status(string url, ICredentials credentials)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Credentials = credentials;
            try
            {
                // Disposing the response releases its connection.
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                    return (int)res.StatusCode;
            }
            catch (WebException e)
            {
                // GetResponse throws WebException on 4xx answers; the status comes from the
                // response attached to the exception.
                return (int)((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void AsksForBasicAuthenticationAndAnswersMissingPagesWithTheErrorHandler()
        {
            string errorstatus = null;
            _lb.Server = new HttpServer(_lb.Port,
                ctx => ctx.User != null && ctx.User.Identity is HttpListenerBasicIdentity
                    && ctx.User.Identity.Name == "user" && ((HttpListenerBasicIdentity)ctx.User.Identity).Password == "secret",
                (ctx, sessionid) => ctx.Request.Url.AbsolutePath == "/" && Loopback.Answer(ctx, "page"),
                (ctx, sessionid) => { errorstatus = ctx.Response.StatusCode.ToString(); return false; },
                1);
            _lb.Server.Realm = "Test";

            // Without credentials the client cannot answer the Basic challenge, so the 401 is
            // final.
            Assert.Equal(401, Status(_lb.Url(""), null));
            Assert.Equal(200, Status(_lb.Url(""), new NetworkCredential("user", "secret")));
            Assert.Equal(401, Status(_lb.Url(""), new NetworkCredential("user", "wrong")));
            Assert.Equal(404, Status(_lb.Url("missing"), new NetworkCredential("user", "secret")));
            // The error handler ran with the status already set to 404.
            Assert.Equal("404", errorstatus);
            Assert.True(_lb.Server.IsRunning);
            // IsRunning is checked on both sides of Quit, so the server is known to have stopped.
            _lb.Server.Quit();
            Assert.False(_lb.Server.IsRunning);
        }
    }
}
