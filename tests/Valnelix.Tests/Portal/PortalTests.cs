using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Settings;
using Valnelix.Tests.Core;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Portal
{
    /// <summary>
    /// The portal jobs against the portal stand-in. The licence check is refused there, so the
    /// update, download, upload and crash-report code is driven directly behind it, with the
    /// update and upload URLs pointed at the stand-in.
    /// </summary>
    [Collection("Database")]
    public class PortalTests : IDisposable
    {
        /// <summary>
        /// The portal reports this image's NewFWVersion as the date of this time.
        /// </summary>
        private static readonly DateTime ImageTime = new DateTime(2026, 5, 10, 12, 0, 0, DateTimeKind.Utc);

        private readonly CoreFolder _f = new CoreFolder();
        private readonly ServersStandIn _portal;
        private readonly string _updates;
        private readonly string _kept;
        /// <summary>
        /// Process-wide settings, saved so Dispose can put them back.
        /// </summary>
        private readonly string _validationUrl = PWSettings.ValidationUrl;
        private readonly string _tempPath = PWSettings.ApplicationTempPath;
        private readonly PWLicense _license = PWPortal.License;

        public PortalTests()
        {
            _updates = _f.File("updates");
            _kept = _f.File("kept");
            Directory.CreateDirectory(Path.Combine(_updates, "software"));
            // Firmware images lie in one folder per module type, named by its number.
            Directory.CreateDirectory(Path.Combine(_updates, "firmware", PWModule.TYPE_NC.ToString()));
            File.WriteAllText(Path.Combine(_updates, "software", "setup.exe"), "installer");
            File.WriteAllText(Path.Combine(_updates, "software", "readme.rtf"), "{\\rtf1 notes}");
            File.WriteAllBytes(Path.Combine(_updates, "firmware", PWModule.TYPE_NC.ToString(), "nc.bin"), Image(ImageTime));
            // The arguments are the party, a free port, the folder of updates, and the folder
            // where uploads are kept.
            _portal = new ServersStandIn("portal", "0", _updates, _kept);
            PWSettings.ValidationUrl = PWSettings.UpdateUrl = PWSettings.UploadUrl = _portal.Url("portal");
            PWSettings.ApplicationTempPath = _f.File("temp") + "/";
        }

        public void Dispose()
        {
            _portal.Dispose();
            PWSettings.ValidationUrl = _validationUrl;
            PWSettings.UpdateUrl = PWSettings.UploadUrl = "";
            PWSettings.ApplicationTempPath = _tempPath;
            PWPortal.License = _license;
            PWPortal.UpdateFiles.Clear();
            PWPortal.FirmwareFiles.Clear();
            _f.Dispose();
        }

        /// <summary>A firmware image: its build time (seconds since 1970, MSB first), then code.</summary>
        private static byte[] Image(DateTime built)
        {
            // Seconds since 1970 are truncated to a whole uint.
            uint seconds = (uint)(built - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // Each shift followed by a byte cast keeps 8 bits, giving the most significant byte
            // first.
            return new byte[] { (byte)(seconds >> 24), (byte)(seconds >> 16), (byte)(seconds >> 8), (byte)seconds, 0x55, 0xAA, 0x01 };
        }

        private static PWModule NewModule(string mac, int type, DateTime firmware)
        {
            PWModule mod = PWModule.Get(0);
            mod.MACAddress = mac;
            mod.Type = type;
            // Together with the type, this forms the key of FirmwareFiles, for example TYPE_NC +
            // "_9000-0112-01".
            mod.HardwareVersion = "9000-0112-01";
            mod.FirmwareVersion = firmware;
            mod.FirstSeenDate = DateTime.Now.AddDays(-10);
            mod.LastSeenDate = DateTime.Now;
            mod.Store();
            return mod;
        }

        [Fact]
        public void LicenceValidationIsRefused()
        {
            PWLicense license = new PWLicense();
            // The portal answers (so this is not "no internet") ...
            Assert.True(license.CheckServerConnection());
            // ... and refuses the licence, which the client reports as a registration error.
            PWPortalException ex = Assert.Throws<PWPortalException>(() => PWPortal.CheckLicense(license, true));
            Assert.NotEqual(99, ex.ErrorCode);
            // The message is the translation of registererror_ followed by the code.
            Assert.Equal(PWTranslate.T("{registererror_" + ex.ErrorCode + "}"), ex.Message);
            Assert.Equal("Validation", license.ErrorType);
            Assert.True(license.HasInternetConnection);
            Assert.Equal("", license.session);
        }

        [Fact]
        public void FirmwareCheckListsImagesForOldModulesAndDownloadFetchesThem()
        {
            _f.OpenNewDatabase("EnergyManagerData.db3");
            // An older NC, an NC newer than the image, and a router with old firmware of another
            // type. Only the first should be offered an update.
            PWModule nc = NewModule("000D6F0000A1B201", PWModule.TYPE_NC, new DateTime(2025, 1, 1));
            PWModule uptodate = NewModule("000D6F0000A1B202", PWModule.TYPE_NC, new DateTime(2026, 6, 1));
            PWModule router = NewModule("000D6F0000A1B203", PWModule.TYPE_NR, new DateTime(2025, 1, 1));
            XmlDocument request = PWPortal.BuildUpdateRequest(PWEnum.UpdateType.Firmware, new List<PWModule> { nc, uptodate, router }, false);

            PWLicense license = new PWLicense();
            // The reply passes the update schema, but carries no token of the portal, so the
            // client's own check of it fails.
            XmlDocument reply = license.PostRequest(PWSettings.UpdateUrl, (XmlDocument)request.Clone(), null);
            string message;
            Assert.True(XmlValidator.Validate(reply.OuterXml, XMLSchemas.UpdateResponse, out message), message);
            Assert.Null(license.PostRequest(PWSettings.UpdateUrl, (XmlDocument)request.Clone(), XMLSchemas.UpdateResponse));
            Assert.Equal(98, license.ErrorCode);

            // Only the NC with older firmware gets the image of its type.
            XmlNodeList updates = reply.SelectNodes("/UpdateResponse/Updates/NodeUpdate");
            XmlElement update = (XmlElement)Assert.Single(updates);
            Assert.Equal(nc.MACAddress, update.GetAttribute("MACID"));
            Assert.Equal("2026-05-10", update.GetAttribute("NewFWVersion"));

            // A readme listed before the image is passed over.
            XmlElement readme = reply.CreateElement("NodeUpdate");
            // The readme keeps the image's path and only changes the file name.
            readme.SetAttribute("FileName", update.GetAttribute("FileName").Replace(PWPortal.StripName(update.GetAttribute("FileName")), "readme.rtf"));
            PWPortal.UpdateFiles.Clear();
            PWPortal.UpdateFiles.Add(readme);
            PWPortal.UpdateFiles.Add(update);
            PWPortal.DownloadFirmware();
            string image = PWPortal.FirmwareFiles[PWModule.TYPE_NC + "_9000-0112-01"];
            Assert.Equal(Image(ImageTime), File.ReadAllBytes(image));

            // Made as the firmware check makes it; the image is found through the downloaded files.
            FirmwareUpdate firmup = new FirmwareUpdate(nc, update.GetAttribute("HWVersion"), update.GetAttribute("NewFWVersion"),
                PWPortal.StripName(update.GetAttribute("FileName")), int.Parse(update.GetAttribute("FileSize")));
            // The time stamp is read from the image's first four bytes. The module's firmware is
            // older, so it is not up to date.
            Assert.Equal(ImageTime, firmup.ImageTimeStamp);
            Assert.False(firmup.IsUpToDate);
        }

        [Fact]
        public void SoftwareCheckListsTheNewerFilesWithTheirReadme()
        {
            _f.OpenNewDatabase("EnergyManagerData.db3");
            PWLicense license = new PWLicense();
            // A software request takes no module list.
            XmlDocument reply = license.PostRequest(PWSettings.UpdateUrl, PWPortal.BuildUpdateRequest(PWEnum.UpdateType.Software, null, false), null);

            PWPortal.UpdateFiles.Clear();
            foreach (XmlNode file in reply.SelectSingleNode("/UpdateResponse/Updates/SoftwareUpdate").ChildNodes)
                PWPortal.UpdateFiles.Add(file);
            Assert.Equal(2, PWPortal.UpdateFiles.Count);
            int readme = PWPortal.GetReadMeIndex();
            Assert.Equal("readme.rtf", PWPortal.GetFileName(readme));
            // Exactly two files, so the one that is not the readme has index 1 - readme.
            int setup = 1 - readme;
            Assert.Equal("exe", PWPortal.GetFileType(setup));

            string path = _f.File(PWPortal.GetFileName(setup));
            PWPortal.DownloadFile(PWPortal.GetFileUrl(setup), path);
            Assert.Equal("installer", File.ReadAllText(path));

            // Files older than the program are not offered.
            File.SetLastWriteTimeUtc(Path.Combine(_updates, "software", "setup.exe"), PWSettings.ApplicationBuildVersion.AddDays(-1));
            File.SetLastWriteTimeUtc(Path.Combine(_updates, "software", "readme.rtf"), PWSettings.ApplicationBuildVersion.AddDays(-1));
            reply = license.PostRequest(PWSettings.UpdateUrl, PWPortal.BuildUpdateRequest(PWEnum.UpdateType.Software, null, false), null);
            Assert.Null(reply.SelectSingleNode("/UpdateResponse/Updates/SoftwareUpdate"));
        }

        [Fact]
        public void UploadIsKeptAndItsDatesComeBack()
        {
            _f.OpenNewDatabase("EnergyManagerData.db3");
            string uuid = Guid.NewGuid().ToString("N").ToUpper();
            XmlDocument data = new XmlDocument();
            data.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><UploadData2 Type=\"Data\"><Token/><LogData/></UploadData2>");
            System.Collections.Hashtable row = new System.Collections.Hashtable();
            row["ApplianceUUID"] = uuid;
            row["LogDate"] = new DateTime(2026, 12, 1, 10, 0, 0);
            row["Usage"] = 1.5;
            XmlEditor.AddXmlRow((XmlElement)data.SelectSingleNode("/UploadData2/LogData"), "Appliance", row, new List<string> { "ApplianceUUID", "LogDate", "Usage" });

            PWPortal.License = new PWLicense();
            // UploadDocument posts to the license's UploadUrl, which is unset on a new license.
            PWPortal.License.UploadUrl = PWSettings.UploadUrl;
            // Sent and kept, though the client does not take the unsigned reply.
            Assert.False(PWPortal.UploadDocument(data));
            Assert.Equal(98, PWPortal.License.ErrorCode);
            XmlDocument kept = new XmlDocument();
            kept.Load(Assert.Single(Directory.GetFiles(Path.Combine(_kept, "uploads"))));
            Assert.Equal(uuid, ((XmlElement)kept.SelectSingleNode("/UploadData2/LogData/Appliance")).GetAttribute("ApplianceUUID"));

            // The next upload request learns what the portal has of the appliance.
            XmlDocument request = new XmlDocument();
            request.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><UploadData2 Type=\"Request\"><Token/><Appliances/></UploadData2>");
            XmlEditor.AddAttribute(XmlEditor.AddChildElement((XmlElement)request.SelectSingleNode("/UploadData2/Appliances"), "Appliance"), "UUID", uuid);
            XmlDocument reply = PWPortal.License.PostRequest(PWPortal.License.UploadUrl, request, null);
            string message;
            Assert.True(XmlValidator.Validate(reply.OuterXml, XMLSchemas.UploadResponse, out message), message);
            XmlElement dates = (XmlElement)reply.SelectSingleNode("/UploadResponse/Appliances/Appliance");
            Assert.Equal(uuid, dates.GetAttribute("UUID"));
            // LastLogDate is the LogDate of the upload that was kept.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), DateTime.Parse(dates.GetAttribute("LastLogDate")));
        }
    }
}
