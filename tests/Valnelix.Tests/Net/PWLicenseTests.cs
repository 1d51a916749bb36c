using System;
using System.Net;
using System.Xml;
using Valnelix.Net;
using Xunit;

namespace Valnelix.Tests.Net
{
    /// <summary>
    /// PWLicense against a loopback server that answers every request with one fixed reply.
    /// </summary>
    public class PWLicenseTests : IDisposable
    {
        private readonly Loopback _lb = new Loopback();
        /// <summary>
        /// Read on every request, so a test may set it after construction and change it between
        /// calls.
        /// </summary>
        private string _reply;

        public PWLicenseTests()
        {
            // Licence server stand-in: answers every request with _reply.
            _lb.Serve(delegate (HttpListenerContext ctx, string sessionid) { return Loopback.Answer(ctx, _reply); });
        }

        public void Dispose()
        {
            _lb.Dispose();
        }

        [Fact]
        public void RefusalOfTheServerIsAnError()
        {
            _reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Error Type=\"Validation\"><Code>2</Code><Message>refused</Message></Error>";
            PWLicense license = new PWLicense();
            Assert.False(license.Validate(_lb.Url("")));
            Assert.Equal("Validation", license.ErrorType);
            Assert.Equal(2, license.ErrorCode);

            XmlDocument upload = new XmlDocument();
            upload.LoadXml("<UploadData2 Version=\"1.0\"/>");
            // An Error reply makes PostRequest return null, and the code of that error stays
            // readable afterwards.
            Assert.Null(license.PostRequest(_lb.Url("upload"), upload));
            Assert.Equal(2, license.ErrorCode);
        }

        [Fact]
        public void ReplyWithoutValidTokenOrSchemaIsRefused()
        {
            // Schema-valid, but the token is not made with the server's secret.
            _reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?><ValidationService Date=\"2026-01-01\"><Session>s</Session><FirmwareLevel>1</FirmwareLevel>"
                + "<SoftwareLevel>1</SoftwareLevel><Hash>WEV</Hash><UpdateServer>u</UpdateServer><UploadServer>u</UploadServer><Token>0</Token></ValidationService>";
            PWLicense license = new PWLicense();
            Assert.False(license.Validate(_lb.Url("")));
            // 98 follows a reply that passes the schema but whose token does not check out.
            Assert.Equal(98, license.ErrorCode);

            // One reply lacks required elements and the other has the wrong root. Both fail the
            // schema before the token is looked at. The same license object is reused, so the
            // message is set anew by each call.
            foreach (string reply in new string[] { "<ValidationService Date=\"2026-01-01\"><Hash>WEV</Hash></ValidationService>", "<Other/>" })
            {
                _reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + reply;
                Assert.False(license.Validate(_lb.Url("")));
                Assert.Equal("Schema validation failed", license.ErrorMessage);
            }
        }
    }
}
