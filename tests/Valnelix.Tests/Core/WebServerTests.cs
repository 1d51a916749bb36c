using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Valnelix.Core;
using Valnelix.Core.Server;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.Core
{
    /// <summary>
    /// The web server on 127.0.0.1 serves pages rendered from templates with the objects of a
    /// database made from the template database.
    /// </summary>
    [Collection("Database")]
    public class WebServerTests : IDisposable
    {
        /// <summary>
        /// Every test gets its own folder and database.
        /// </summary>
        private readonly CoreFolder _folder = new CoreFolder();
        private readonly string _root;
        private readonly int _port;
        private PWWebServer _server;

        public WebServerTests()
        {
            _folder.OpenNewDatabase("EnergyManagerData.db3");
            _root = _folder.File("www");
            Directory.CreateDirectory(Path.Combine(_root, "sys"));
            // Maps file extensions to content types for the server.
            File.WriteAllText(Path.Combine(_root, "sys", "mimetypes.txt"), ".pte=text/html\n.html=text/html\n.txt=text/plain\n");
            // Binds to port 0 to get a free port from the system, then frees it for the server.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            _port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
        }

        public void Dispose()
        {
            // Quit frees the port and stops the server before its folder is deleted.
            if (_server != null) _server.Quit();
            _folder.Dispose();
        }

        private void Start(string user = null, string password = null)
        {
            Hashtable settings = new Hashtable();
            if (user != null) settings["server.user"] = user;
            if (password != null) settings["server.password"] = password;
            settings["server.port"] = _port;
            settings["server.root"] = _root;
            settings["server.accesslog"] = _folder.File("access.log");
            _server = new PWWebServer(settings);
            Assert.True(_server.IsRunning);
        }

        private string Get(string path, ICredentials cred = null)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Credentials = cred;
                return wc.DownloadString(string.Format("http://127.0.0.1:{0}/{1}", _port, path));
            }
        }

        private HttpStatusCode Status(string path, ICredentials cred = null)
        {
            try
            {
                Get(path, cred);
                return HttpStatusCode.OK;
            }
            catch (WebException ex)
            {
                // WebClient throws for any status other than success, so the code is read from the
                // attached response.
                return ((HttpWebResponse)ex.Response).StatusCode;
            }
        }

        [Fact]
        public void ServesAPageRenderedFromATemplate()
        {
            PWAppliance appl = PWAppliance.Get(0);
            appl.Name = "Fridge";
            appl.Store();
            File.WriteAllText(Path.Combine(_root, "index.pte"),
                "<% foreach valnelix.appliances as $a %>[<%= $a.name %>]<% /foreach %> <%= appliance('Fridge').id == " + appl.Id + " %>");
            Directory.CreateDirectory(Path.Combine(_root, "sub"));
            File.WriteAllText(Path.Combine(_root, "sub", "page.html"), "<%= 6 * 7 %>");
            File.WriteAllText(Path.Combine(_root, "sub", "plain.css.txt"), "raw");
            Start();

            // The empty path serves index.pte, rendered with the appliances of the open database.
            Assert.Equal("[Fridge] true", Get(""));
            // A path without an extension finds page.html and renders it as a template.
            Assert.Equal("42", Get("sub/page"));
            Assert.Equal(HttpStatusCode.NotFound, Status("sub/missing.pte"));
            // A path that climbs out of server.root to the database file must not be served.
            Assert.Equal(HttpStatusCode.NotFound, Status("../" + Path.GetFileName(_folder.Dir) + "/EnergyManagerData.db3"));
            // Requests are written to server.accesslog.
            Assert.Contains("GET /sub/page", File.ReadAllText(_folder.File("access.log")));
        }

        [Fact]
        public void BasicAuthAcceptsTheRightPasswordOnly()
        {
            File.WriteAllText(Path.Combine(_root, "index.pte"), "ok");
            Start("admin", "5eb65d433a752f20d1da4eb86c784c8a"); // httpd.ini holds the MD5 of "secret"

            Assert.Equal("ok", Get("", new NetworkCredential("admin", "secret")));
            // A wrong password and no credentials are both refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Status("", new NetworkCredential("admin", "wrong")));
            Assert.Equal(HttpStatusCode.Unauthorized, Status(""));
        }

        private byte[] GetBytes(string path)
        {
            using (WebClient wc = new WebClient())
            {
                return wc.DownloadData(string.Format("http://127.0.0.1:{0}/{1}", _port, path));
            }
        }

        [Fact]
        public void ServesIconsAndGraphs()
        {
            PWAppliance appl = PWAppliance.Get(0);
            appl.Name = "Fridge";
            appl.Store();
            Start();

            byte[] icon = GetBytes("pwimg/16/appliance");
            // 0x89 followed by 'P' starts a PNG signature, so an image came back.
            Assert.Equal(0x89, icon[0]);
            Assert.Equal((byte)'P', icon[1]);
            byte[] graph = GetBytes("pwgraph/?view=u&interval=d&days=-7&width=300&height=200&appids=" + appl.Id);
            Assert.Equal(0x89, graph[0]);
            Assert.Equal((byte)'P', graph[1]);
        }

        [Fact]
        public void ConfigurationChangesNeedTheLicence()
        {
            File.WriteAllText(Path.Combine(_root, "index.pte"), "<%= valnelix.createappliance('Heater') %>");
            Start();

            string page = Get("");
            // The refusal is written into the page, and no appliance is stored.
            Assert.Contains("Not allowed by license", page);
            Assert.Equal(0, PWAppliance.GetByName("Heater").Id);
        }

        [Fact]
        public void ApplicationStartsNoWebServerWithoutTheLicenceFeature()
        {
            // Port and root are set in httpd.ini, so only the missing licence feature can keep the
            // server from starting.
            File.WriteAllText(_folder.File("httpd.ini"), "[Server]\nPort=" + _port + "\nRoot=" + _root + "\n");
            PWSettings.HttpdIni = _folder.File("httpd.ini");
            try
            {
                Assert.False(PWApplication.StartWebServer());
                Assert.False(PWApplication.WebServerIsRunning);
                // The status holds the code in braces.
                Assert.Equal("{No license}", PWApplication.WebServerStatus);
            }
            finally
            {
                // HttpdIni is static and is cleared for later tests.
                PWSettings.HttpdIni = "";
            }
        }
    }
}
