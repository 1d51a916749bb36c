using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml;

using Valnelix.Net;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core
{
    public static class PWPortal
    {
        #region "Variables and properties"

        /// <summary>
        /// License is created lazily by CheckLicenseHash, replaced by StoreLicenseHash, and set to
        /// null by ClearLicenseHash and by a failed check of an unconfirmed license.
        /// </summary>
        public static PWLicense License = null;

        /// <summary>
        /// Error is set by StoreLicenseHash on failure, in brace form, and is not cleared on
        /// success.
        /// </summary>
        public static string Error = null;

        /// <summary>
        /// Filled by _checkForFirmwareUpdate with one entry per module, and cleared by each check
        /// that returns updates.
        /// </summary>
        public static Dictionary<PWModule, FirmwareUpdate> FirmwareUpdates
        {
            get { return _firmwareupdates; }
        }
        private static Dictionary<PWModule, FirmwareUpdate> _firmwareupdates = new Dictionary<PWModule, FirmwareUpdate>();

        /// <summary>
        /// Maps "Type_HWVersion" to a local temp path. The firmware check does not clear it, so an
        /// earlier entry wins over a later file with the same key.
        /// </summary>
        public static Dictionary<string, string> FirmwareFiles
        {
            get { return _firmwarefiles; }
        }
        private static Dictionary<string, string> _firmwarefiles = new Dictionary<string, string>();

        public static FirmwareUpdate GetFirmwareUpdate(PWModule mod)
        {
            FirmwareUpdate firmup;
            if (_firmwareupdates.TryGetValue(mod, out firmup))
            {
                // NeedsImage is recomputed from the entry's current state on every lookup.
                firmup.NeedsImage = !firmup.IsUpToDate && !firmup.ReadyForActivate;
                return firmup;
            }
            // Returns null for a module without an entry in the last firmware check that found
            // updates.
            return null;
        }

        public static void DownloadFirmware()
        {
            HttpDownload http = new HttpDownload((IPWPercentageIndicator)null);

            int i_file = 0;
            while (true)
            {
                // Past the end of UpdateFiles the name comes back empty, which ends the loop.
                string name = GetFirmwareName(i_file);
                if (name.Length == 0)
                    break;
                // Readme entries are skipped; the index must still advance or the loop would not
                // end.
                if (name.ToLower().Contains("readme."))
                {
                    i_file++;
                    continue;
                }
                name = PWSettings.GetTempFileName(name);
                int firmtype = GetFirmwareType(i_file);
                // A non-numeric Type stops the loop, so later files are not downloaded.
                if (firmtype < 0)
                    break;

                PWCore.dbgWrite("PWPortal: {0} Downloading {1}...", i_file, name);
                // The file is downloaded before the key check, so a second file with an existing
                // key is still fetched but not registered.
                http.Download(GetFirmwareUrl(i_file), name);

                // For example, Type "5" and HWVersion "2" give "5_2".
                string hardtype = PWPortal.GetHardwareType(i_file);

                if (!PWPortal.FirmwareFiles.ContainsKey(hardtype))
                    PWPortal.FirmwareFiles.Add(hardtype, name);

                i_file++;
            }
        }

        #endregion

        #region "Portal connection"

        public static bool HasInternetConnection
        {
            get
            {
                // False when no license is loaded.
                return ((License != null) && License.HasInternetConnection);
            }
        }

        public static bool CheckServerConnection()
        {
            if (License == null)
                return false;
            if (License.CheckServerConnection())
                return true;
            // Auto proxy stays enabled after this call whether or not the retry succeeds.
            Http.UseAutoProxy = true;
            return License.CheckServerConnection();
        }

        #endregion

        #region "Upload and portal initialization"

        /// <summary>
        /// Initializes the portal.
        /// </summary>
        public static void Init()
        {
            // With the core closed or settings read-only nothing changes, not even the Http proxy.
            if (!PWCore.IsOpen)
                return;
            if (PWSettings.ReadOnly)
                return;

            try
            {
                // A missing or unreadable setting lands in the catch, which switches off the
                // manual proxy. Entries already written stay in ProxySettings but SetupProxy
                // ignores them.
                if (PWSetting.GetByName("Proxy.Manual").Bool)
                {
                    PWSettings.ProxySettings["manual"] = true;
                    PWSettings.ProxySettings["address"] = PWSetting.GetByName("Proxy.Address").String;
                    PWSettings.ProxySettings["port"] = PWSetting.GetByName("Proxy.Port").Int;
                    PWSettings.ProxySettings["user"] = PWSetting.GetByName("Proxy.User").String;
                    PWSettings.ProxySettings["password"] = PWSetting.GetByName("Proxy.Password").String;
                }
            }
            catch (Exception)
            {
                PWSettings.ProxySettings["manual"] = false;
            }
            // This also runs for non-manual settings so that Http drops any earlier proxy.
            SetupProxy();
        }

        public static void SaveProxySettings()
        {
            // With OverruleProxySettings, the in-memory values are applied but not persisted.
            if (!PWSettings.OverruleProxySettings)
            {
                // The unboxing casts need a boxed bool and int; other types throw
                // InvalidCastException, which this method does not catch.
                PWSetting.GetByName("Proxy.Manual").Bool = (bool)PWSettings.ProxySettings["manual"];
                if ((bool)PWSettings.ProxySettings["manual"])
                {
                    PWSetting.GetByName("Proxy.Address").String = PWSettings.ProxySettings["address"].ToString();
                    PWSetting.GetByName("Proxy.Port").Int = (int)PWSettings.ProxySettings["port"];
                    PWSetting.GetByName("Proxy.User").String = PWSettings.ProxySettings["user"].ToString();
                    PWSetting.GetByName("Proxy.Password").String = PWSettings.ProxySettings["password"].ToString();
                }
            }
            SetupProxy();
        }

        public static bool ClearLicenseHash()
        {
            // Returns false and leaves stored settings untouched when no license is loaded.
            if (License == null)
                return false;
            PWSetting.GetByName("LicenseHash").String = "";
            PWSetting.GetByName("LicenseConfirmed").Bool = false;
            PWSetting.GetByName("LicenseUUid").String = "";
            License = null;
            return true;
        }

        public static bool StoreLicenseHash(string hash)
        {
            PWSetting pwhash = PWSetting.GetByName("LicenseHash"), pwuuid = PWSetting.GetByName("LicenseUUid");
            pwhash.String = hash;
            // A non-positive Id after the assignment is treated as the hash not being stored; the
            // UUID is blanked and Error set.
            if (pwhash.Id <= 0)
            {
                pwuuid.String = "";
                Error = "{Can not store license.}";
                return false;
            }
            // An existing 32-character UUID is kept. Otherwise a new GUID is used without dashes
            // and uppercased: 36 characters minus 4 dashes gives 32 hex digits.
            if (pwuuid.String.Length != 32)
                pwuuid.String = Guid.NewGuid().ToString().Replace("-", "").ToUpper();
            // Resetting confirmation makes the next CheckLicense(bool) validate online.
            PWSetting.GetByName("LicenseConfirmed").Bool = false;
            License = new PWLicense();
            return true;
        }

        public static bool CheckLicense(bool connect)
        {
            // With no hash, the confirmed flag is cleared before code 2 is thrown.
            if (!CheckLicenseHash())
            {
                PWSetting.GetByName("LicenseConfirmed").Bool = false;
                throw new PWPortalException(2, "{License missing. Run configuration wizard.}");
            }
            bool result;
            PWSetting pwcon = PWSetting.GetByName("LicenseConfirmed");
            // ReadOnly skips validation, but only after the hash check above.
            if (PWSettings.ReadOnly)
                return true;
            try
            {
                // This connects when asked to or when the license was never confirmed. After
                // CheckLicenseHash, License is not null, so the overload either returns true or
                // throws, and success stores confirmed = true.
                result = pwcon.Bool = CheckLicense(License, connect || !pwcon.Bool);
            }
            catch (PWPortalException ex)
            {
                // A license confirmed earlier survives a failed check; an unconfirmed one is
                // dropped.
                if (!pwcon.Bool)
                    License = null;
                throw ex;
            }
            return result;
        }

        public static bool GetLicenseFeatures(PWLicense license)
        {
            return license.Validate(PWSettings.ValidationUrl, "CheckFeatures");
        }

        public static bool CheckLicense(PWLicense license, bool connect)
        {
            if (license == null)
                return false;
            // DoNotSendInfo accepts the license without contacting the server.
            if (PWSettings.DoNotSendInfo)
                return true;

            // With connect false nothing is validated and true is returned.
            if (connect && !license.Validate(PWSettings.ValidationUrl))
            {
                // A System error with code -1 is reported as code 5.
                if ((license.ErrorType == "System") && (license.ErrorCode == -1))
                    throw new PWPortalException(5, "{No internet connection.}");
                // Error 99 is tolerated and falls through to true. Other codes map to translation
                // keys, so code 3 becomes "{registererror_3}".
                if (license.ErrorCode != 99)
                    throw new PWPortalException(license.ErrorCode, "{" + string.Format("registererror_{0}", license.ErrorCode) + "}");
            }
            // The feature cache is cleared only when the license reports a connection.
            if (license.HasInternetConnection)
                PWSettings.ClearFeatures();
            return true;
        }

        public static XmlElement AddXMLNodeInfo(XmlElement parent, PWModule mod, bool onlineonly)
        {
            XmlElement elmt = null;
            if (mod.Id > 0)
            {
                // 24 * 3600 is 86400 seconds. The method returns null when the module is skipped
                // here or its Id is not positive.
                if (!onlineonly || mod.LastSeenSeconds < (24 * 3600))
                {
                    elmt = XmlEditor.AddChildElement(parent, "Node");
                    XmlEditor.AddAttribute(elmt, "ID", mod.Id.ToString());
                    // ZigBee modules send their MAC address as UUID as well.
                    XmlEditor.AddAttribute(elmt, "UUID", (mod.IsZigBee ? mod.MACAddress : mod.UUId));
                    XmlEditor.AddAttribute(elmt, "MACID", mod.MACAddress);
                    XmlEditor.AddAttribute(elmt, "Type", mod.Type.ToString());
                    XmlEditor.AddAttribute(elmt, "FWVersion", mod.FirmwareDate);
                    XmlEditor.AddAttribute(elmt, "HWVersion", mod.HardwareVersion);
                    XmlEditor.AddAttribute(elmt, "LastCommunication", PWFormat.ISODateTimeString(mod.LastSeenDate));
                    XmlEditor.AddAttribute(elmt, "Offline", (mod.Online ? "false" : "true"));
                }
            }
            return elmt;
        }

        public static bool AddXMLExtraInfo(XmlElement parent, PWLicense lic, object tag)
        {
            // Each call adds at most one missing section, PersonalInfo first and then Nodes; once
            // both exist it adds nothing. The result is always true.
            XmlNodeList nl = parent.GetElementsByTagName("PersonalInfo");
            if (nl.Count == 0)
            {
                XmlElement elmt;
                List <PWPersonalInfo> mylist = PWPersonalInfo.List;
                List<DictionaryEntry> list = new List<DictionaryEntry>();
                // There are 100 slots indexed by XmlOrder. An XmlOrder of 100 or more throws
                // ArgumentOutOfRangeException, 0 or below is skipped, and a duplicate order
                // overwrites the earlier entry. Unused slots keep a null Key and emit nothing, so
                // the output follows XmlOrder.
                for (int i = 0; i < 100; i++)
                    list.Add(new DictionaryEntry());
                bool sendinfo = PWPersonalInfo.GetByName("SendInfo").Value == "True";
                foreach (PWPersonalInfo obj in mylist)
                {
                    if (obj.XmlOrder > 0)
                    {
                        if (obj.Name == "SendInfo")
                        {
                            list[obj.XmlOrder] = new DictionaryEntry(obj.Name, (sendinfo ? "1" : "0"));
                        }
                        else if (obj.Type == "B")
                        {
                            // Boolean fields of type "B" send "1" only when set and either
                            // required or SendInfo is on.
                            list[obj.XmlOrder] = new DictionaryEntry(obj.Name, ((obj.Bool && (obj.Required || sendinfo)) ? "1" : "0"));
                        }
                        else
                        {
                            // Non-required values are sent as empty text when SendInfo is off; the
                            // element itself is still written.
                            list[obj.XmlOrder] = new DictionaryEntry(obj.Name, (((obj.Required || sendinfo)) ? obj.Value : ""));
                        }
                    }
                }
                elmt = XmlEditor.AddChildElement(parent, "PersonalInfo");
                for (int i = 0, j = list.Count; i < j; i++)
                {
                    DictionaryEntry entry = list[i];
                    if (entry.Key != null)
                    {
                        XmlEditor.AddChildElementText(elmt, list[i].Key.ToString(), list[i].Value.ToString());
                    }
                }
                return true;
            }
            nl = parent.GetElementsByTagName("Nodes");
            if (nl.Count == 0)
            {
                XmlElement elmt = XmlEditor.AddChildElement(parent, "Nodes");
                foreach (PWModule mod in PWModule.List)
                {
                    // SED modules are reported even while offline.
                    if (mod.Online || mod.IsSED)
                        AddXMLNodeInfo(elmt, mod, false);
                }
                return true;
            }
            return true;
        }

        public static XmlElement AddXMLPersonalInfo()
        {
            // The element belongs to a new XmlDocument. Placing it in another document requires
            // importing it, because System.Xml rejects nodes owned by a different document.
            XmlElement elmt = new XmlDocument().CreateElement("PersonalInfo");
            List<PWPersonalInfo> mylist = PWPersonalInfo.List;
            List<DictionaryEntry> list = new List<DictionaryEntry>();
            for (int i = 0; i < 100; i++)
                list.Add(new DictionaryEntry());
            bool sendinfo = PWPersonalInfo.GetByName("SendInfo").Value == "True";
            foreach (PWPersonalInfo obj in mylist)
            {
                if (obj.XmlOrder > 0)
                {
                    if (obj.Name == "SendInfo")
                    {
                        list[obj.XmlOrder] = new DictionaryEntry(obj.Name, (sendinfo ? "1" : "0"));
                    }
                    else
                    {
                        // Unlike AddXMLExtraInfo, fields of type "B" are sent with their raw Value
                        // text.
                        list[obj.XmlOrder] = new DictionaryEntry(obj.Name, (((obj.Required || sendinfo)) ? obj.Value : ""));
                    }
                }
            }
            for (int i = 0, j = list.Count; i < j; i++)
            {
                DictionaryEntry entry = list[i];
                if (entry.Key != null)
                {
                    XmlEditor.AddChildElementText(elmt, list[i].Key.ToString(), list[i].Value.ToString());
                }
            }
            return elmt;
        }

        public static XmlDocument BuildUpdateRequest(PWEnum.UpdateType updatetype, IList<PWModule> mods, bool onlineonly)
        {
            string type = (updatetype == PWEnum.UpdateType.Software) ? "Software" : ((updatetype == PWEnum.UpdateType.Firmware) ? "Firmware" : "Unknown");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(@"<?xml version=""1.0"" encoding=""UTF-8""?>" +
                "<UpdateRequest2></UpdateRequest2>");
            XmlEditor.AddAttribute(doc.DocumentElement, "Type", type);

            XmlElement sysinfo = XmlEditor.AddChildElement(doc.DocumentElement, "SystemInfo");
            XmlElement elmt = XmlEditor.AddChildElement(sysinfo, "OSVersion");
            XmlEditor.AddAttribute(elmt, "Text", System.Environment.OSVersion.ToString());
            XmlEditor.AddAttribute(elmt, "Platform", "Text", System.Environment.OSVersion.Platform.ToString());
            XmlEditor.AddAttribute(elmt, "Version", "Text",
                System.Environment.OSVersion.Version.Major.ToString() + "." +
                System.Environment.OSVersion.Version.Minor.ToString());
            XmlEditor.AddAttribute(elmt, "Subversion", "Text", System.Environment.OSVersion.Version.Build.ToString());


            XmlElement soft = XmlEditor.AddAttribute(doc.DocumentElement, "Software",
                "Product", PWSettings.ApplicationProductName);
            // The reported version is the build date. ForceSoftwareUpdate sends a date one day
            // earlier than the actual build.
            if (PWSettings.ForceSoftwareUpdate)
                XmlEditor.AddAttribute(soft, "Version",
                    PWFormat.ISOUTCDateString(PWSettings.ApplicationBuildVersion.AddDays(-1)));
            else
                XmlEditor.AddAttribute(soft, "Version",
                    PWFormat.ISOUTCDateString(PWSettings.ApplicationBuildVersion));
            if (PWSettings.IsAlphaVersion || PWSettings.IsBetaVersion)
                XmlEditor.AddAttribute(soft, "Beta", "1");

            PWSetting pwsetting = PWSetting.GetByName("DatabaseVersion");
            XmlEditor.AddAttribute(doc.DocumentElement, "Database",
                "Version", pwsetting.String);

            XmlElement nodesElmt = XmlEditor.AddChildElement(doc.DocumentElement, "Nodes");
            // With mods null, the request carries an empty Nodes element.
            if (mods != null)
            {
                List<PWModule> mlist = new List<PWModule>();
                foreach (PWModule mod in mods)
                {
                    // A module is listed only if first seen after VALNELIX_EPOCH, last seen on or
                    // after the day it was first seen, and, with onlineonly, seen within the last
                    // 24 hours. All others are left out of Nodes.
                    if (mod.FirstSeenDate > Constant.VALNELIX_EPOCH)
                    {
                        if ((mod.LastSeenDate.Date >= (mod.FirstSeenDate.Date))
                            && (!onlineonly || (mod.LastSeenSeconds < (24 * 3600))))
                        {
                            // onlineonly is passed as false because the age test was already
                            // applied above.
                            AddXMLNodeInfo(nodesElmt, mod, false);
                            continue;
                        }
                    }
                    mlist.Add(mod);
                }
            }
            return doc;
        }


        public static List<XmlNode> UpdateFiles
        {
            get { return _updateFiles; }
        }
        private static List<XmlNode> _updateFiles = new List<XmlNode>();

        public static int GetReadMeIndex()
        {
            for (int i = 0; i < _updateFiles.Count; i++)
            {
                // Name is tried before FileName, case-insensitively. A missing attribute throws
                // NullReferenceException, which is swallowed so the next one is tried.
                foreach (string attr in new string[] { "Name", "FileName" })
                {
                    try
                    {
                        if (_updateFiles[i].Attributes[attr].InnerText.ToLower().EndsWith("readme.rtf"))
                        {
                            return i;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return -1;
        }


        public static string GetFileType(int i)
        {
            // Only the upper bound is checked; a negative index or a missing Type attribute
            // throws.
            if (i >= _updateFiles.Count)
                return "";
            return _updateFiles[i].Attributes["Type"].InnerText.ToLower();
        }
        public static int GetFirmwareType(int i)
        {
            if (i >= _updateFiles.Count)
                return -1;
            int fwt;
            // Returns -1 both past the end and for a non-numeric Type.
            if (!Int32.TryParse(_updateFiles[i].Attributes["Type"].InnerText, out fwt))
                return -1;
            return fwt;
        }
        public static string GetHardwareType(int i)
        {
            if (i >= _updateFiles.Count)
                return "";
            return string.Format("{0}_{1}", _updateFiles[i].Attributes["Type"].InnerText,
                PWPortal._updateFiles[i].Attributes["HWVersion"].InnerText);
        }
        public static string GetFirmwareUrl(int i)
        {
            if (i >= _updateFiles.Count)
                return "";
            return PWSettings.UpdateUrl + _updateFiles[i].Attributes["FileName"].InnerText;
        }
        public static string StripName(string url)
        {
            // Split always returns at least one element. The result is the text after the last
            // '/', so "fw/a.bin" gives "a.bin"; input without '/' is returned unchanged.
            string[] parts = url.Split('/');
            if (parts.Length <= 0)
                return "";
            return parts[parts.Length - 1];
        }
        public static string GetFirmwareName(int i)
        {
            return StripName(PWPortal.GetFirmwareUrl(i));
        }

        public static string GetFilePath(int i)
        {
            if (i >= _updateFiles.Count)
                return "";
            // Name is preferred over FileName; the result is empty when neither exists.
            try
            {
                return _updateFiles[i].Attributes["Name"].InnerText;
            }
            catch (Exception)
            {
            }
            try
            {
                return _updateFiles[i].Attributes["FileName"].InnerText;
            }
            catch (Exception)
            {
            }
            return "";
        }
        public static string GetFileUrl(int i)
        {
            if (i >= _updateFiles.Count)
                return "";
            try
            {
                return PWSettings.UpdateUrl + _updateFiles[i].Attributes["Name"].InnerText;
            }
            catch { }
            try
            {
                return PWSettings.UpdateUrl + _updateFiles[i].Attributes["FileName"].InnerText;
            }
            catch (Exception)
            {
            }
            return "";
        }
        public static string GetFileName(int i)
        {
            return StripName(PWPortal.GetFileUrl(i));
        }

        public static PWEnum.UpdateType AvailableUpdateType { get; set; }
        public static PWEnum.UpdateType CheckForSoftwareUpdate(IList<PWModule> mods)
        {
            // If the check throws, the assignment does not happen and AvailableUpdateType keeps
            // its previous value.
            return AvailableUpdateType = _checkForSoftwareUpdate(mods);
        }
        public static PWEnum.UpdateType _checkForSoftwareUpdate(IList<PWModule> mods)
        {
            if (!PWCore.IsOpen)
                return PWEnum.UpdateType.None;
            // Each gate returns None silently; only a null response from CheckForUpdates throws.
            if (!PWPersonalInfo.GetByName("SendData").Bool)
                return PWEnum.UpdateType.None;

            if (!PWPortal.CheckLicenseHash())
                return PWEnum.UpdateType.None;
            // Without a list, only the MC and NC of each open network are reported.
            if (mods == null)
            {
                mods = new List<PWModule>();
                foreach (PWNetwork net in PWCore.OpenNetworks)
                {
                    mods.Add(net.MC);
                    mods.Add(net.NC);
                }
            }
            string url = PWSettings.ValidationUrl;
            // CheckLicenseHash above guarantees that License is not null here.
            if (!License.Validate(url))
                return PWEnum.UpdateType.None;

            XmlDocument request = BuildUpdateRequest(PWEnum.UpdateType.Software, mods, false);
            XmlDocument doc = License.CheckForUpdates(request);
            if (doc == null)
            {
                throw new PWPortalException(1, "{Error during update check.}");
            }
            XmlNode ndups = doc.DocumentElement.OwnerDocument.SelectSingleNode("/UpdateResponse/Updates");
            XmlNode upd = ndups.SelectSingleNode("SoftwareUpdate");
            // The list is cleared only after a response arrives, so a failed validation leaves the
            // previous list; an empty SoftwareUpdate empties it.
            _updateFiles.Clear();
            if ((upd == null) || ((upd.ChildNodes.Count == 0) &&
                (upd.SelectNodes("Script").Count == 0) && (upd.SelectNodes("File").Count == 0)))
            {
                return PWEnum.UpdateType.None;
            }
            foreach (XmlNode fileUpdate in upd.ChildNodes)
            {
                _updateFiles.Add(fileUpdate);
            }
            return PWEnum.UpdateType.Software;
        }

        public static PWEnum.UpdateType CheckForFirmwareUpdate(IList<PWModule> mods, bool onlineonly)
        {
            return AvailableUpdateType = _checkForFirmwareUpdate(mods, onlineonly);
        }
        public static PWEnum.UpdateType _checkForFirmwareUpdate(IList<PWModule> mods, bool onlineonly)
        {
            if (!PWCore.IsOpen)
                return PWEnum.UpdateType.None;
            if (!PWPersonalInfo.GetByName("SendData").Bool)
                return PWEnum.UpdateType.None;
            if (!PWPortal.CheckLicenseHash())
                return PWEnum.UpdateType.None;

            if (mods == null)
            {
                mods = new List<PWModule>();
                foreach (PWNetwork net in PWCore.OpenNetworks)
                {
                    foreach (PWModule mod in net.Modules)
                    {
                        // This collects modules seen in the last 2 days, but BuildUpdateRequest
                        // with onlineonly keeps only those seen within 24 hours. Modules seen 1 to
                        // 2 days ago therefore never reach the request.
                        if (onlineonly && (DateTime.Now.Subtract(mod.LastSeenDate).TotalDays > 2))
                            continue;
                        mods.Add(mod);
                    }
                }
            }
            // The loop iterates a copy because removing from a list while enumerating it throws.
            // The caller's list is modified, and a fixed-size IList such as an array throws
            // NotSupportedException on Remove.
            foreach (PWModule mod in new List<PWModule>(mods))
            {
                if ((mod.Type == PWModule.TYPE_MC) && PWSettings.NoMCUpdate)
                    mods.Remove(mod);
                if ((mod.Type == PWModule.TYPE_NC) && PWSettings.NoNCUpdate)
                    mods.Remove(mod);
            }

            string url = PWSettings.ValidationUrl;
            if (!License.Validate(url))
                return PWEnum.UpdateType.None;

            XmlDocument request = BuildUpdateRequest(PWEnum.UpdateType.Firmware, mods, onlineonly);
            XmlDocument doc = License.CheckForUpdates(request);
            if (doc == null)
            {
                throw new PWPortalException(1, "{Error during update check.}");
            }
            XmlNode ndups = doc.DocumentElement.OwnerDocument.SelectSingleNode("/UpdateResponse/Updates");
            XmlNodeList updlist = ndups.SelectNodes("NodeUpdate");
            // Returning here keeps _updateFiles and FirmwareUpdates from the previous check.
            if (updlist.Count <= 0)
                return PWEnum.UpdateType.None;

            _updateFiles.Clear();
            _firmwareupdates.Clear();
            List<string> myfiles = new List<string>();
            foreach (XmlNode fwUpdate in updlist)
            {
                string name = fwUpdate.Attributes["FileName"].InnerText;
                // This readme match is case-sensitive, unlike GetReadMeIndex and DownloadFirmware.
                // Readme entries are added without the duplicate check below.
                if (name.EndsWith("readme.rtf"))
                {
                    _updateFiles.Add(fwUpdate);
                    continue;
                }
                PWModule mod = PWModule.GetByAddress(fwUpdate.Attributes["MACID"].InnerText);
                // A MAC address that resolves to Id 0 is skipped.
                if (mod.Id == 0)
                    continue;
                // int.Parse throws FormatException on a non-numeric Type, which ends the check
                // after both lists have already been cleared.
                if (mod.Type != int.Parse(fwUpdate.Attributes["Type"].InnerText))
                    continue;
                // The first NodeUpdate per module wins.
                if (_firmwareupdates.ContainsKey(mod))
                    continue;
                FirmwareUpdate firmup = new FirmwareUpdate(mod,
                    fwUpdate.Attributes["HWVersion"].InnerText,
                    fwUpdate.Attributes["NewFWVersion"].InnerText,
                    PWPortal.StripName(name),
                    int.Parse(fwUpdate.Attributes["FileSize"].InnerText));
                // Every matching module gets its own entry even when its file is already listed,
                // so one download can serve several modules.
                _firmwareupdates.Add(mod, firmup);

                // Make sure the download list doesn't have duplicates
                if (!myfiles.Contains(name))
                {
                    myfiles.Add(name);
                    _updateFiles.Add(fwUpdate);
                }
            }
            return PWEnum.UpdateType.Firmware;
        }

        /// <summary>
        /// This flag is shared by UploadFullStructure and UploadData; each refuses to start while
        /// it is set.
        /// </summary>
        private static bool _isUploading = false;

        public static bool CheckLicenseHash()
        {
            if (License == null)
                License = new PWLicense();
            return (License.hash != "");
        }

        public static bool SendPersonalInfo(bool isUpdate)
        {
            // The storage cache is flushed so the registration reads current stored values.
            PWClassObject.FlushStorageCache("SendPersonalInfo()");
            if (!CheckLicenseHash())
                return false;
            // Without an internet connection nothing is sent and true is returned.
            if (!License.HasInternetConnection)
                return true;
            string url = PWSettings.ValidationUrl;
            if (!License.Register(url, new PWLicense.AddExtraXML(PWPortal.AddXMLExtraInfo),
                isUpdate ? "Update" : "Registration"))
            {
                // ErrorCode 99 and Validation error 4 return false; any other failure throws with
                // its translation key.
                if ((License.ErrorCode == 99)
                    || ((License.ErrorType == "Validation") && (License.ErrorCode == 4)))
                    return false;
                throw new PWPortalException(License.ErrorCode, "{" + string.Format("registererror_{0}", License.ErrorCode) + "}");
            }
            try
            {
                // A failure to trigger the upload is ignored, so a successful registration still
                // returns true.
                Threads.PortalUploadThread.TriggerUpload();
            }
            catch (Exception) { }
            return true;
        }

        public static void SetupProxy()
        {
            try
            {
                // Any missing or mistyped entry lands in the catch, which turns manual off and
                // clears the proxy.
                if ((bool)PWSettings.ProxySettings["manual"])
                {
                    Http.SetupProxy(PWSettings.ProxySettings["address"].ToString(),
                        (int)PWSettings.ProxySettings["port"],
                        PWSettings.ProxySettings["user"].ToString(),
                        PWSettings.ProxySettings["password"].ToString());
                }
                else
                {
                    Http.SetupProxy(null, 0, null, null);
                }
            }
            catch (Exception)
            {
                PWSettings.ProxySettings["manual"] = false;
                Http.SetupProxy(null, 0, null, null);
            }
        }

        public static void DownloadFile(string url, string outfile)
        {
            HttpDownload http = new HttpDownload();
            http.Download(url, outfile);
        }

        private static bool AddStructure(XmlElement parent, string period, bool anonymous)
        {
            try
            {
                List<Hashtable> list;
                string[] empty = new string[] { };
                list = PWAppliance.Root.FetchList(period, null, 0);
                // In anonymous mode, Name is replaced by a translated type label and the ID, such
                // as "Appliance 12". Modules and networks keep their names.
                if (anonymous)
                {
                    foreach (Hashtable row in list)
                    {
                        row["Name"] = string.Format("{0} {1}", PWTranslate.T("{Appliance}"), row["ID"]);
                    }
                }
                // Column names come from the first row; an empty list gives an element without
                // columns.
                List<string> elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Appliances", "Appliance", list, elmtdataNames);
                list.Clear();

                list = PWGroup.Root.FetchList(period, null, 0);
                if (anonymous)
                {
                    foreach (Hashtable row in list)
                    {
                        row["Name"] = string.Format("{0} {1}", PWTranslate.T("{Group}"), row["ID"]);
                    }
                }
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Groups", "Group", list, elmtdataNames);
                list.Clear();

                list = PWModule.Root.FetchList(period, null, 0);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Modules", "Module", list, elmtdataNames);
                list.Clear();

                list = PWNetwork.Root.FetchList(period, null, 0);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Networks", "Network", list, elmtdataNames);
                list.Clear();

                list = PWRoom.Root.FetchList(period, null, 0);
                if (anonymous)
                {
                    foreach (Hashtable row in list)
                    {
                        row["Name"] = string.Format("{0} {1}", PWTranslate.T("{Room}"), row["ID"]);
                    }
                }
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Rooms", "Room", list, elmtdataNames);
                list.Clear();

                list = PWSchedule.Root.FetchList(period, null, 0);
                if (anonymous)
                {
                    foreach (Hashtable row in list)
                    {
                        row["Name"] = string.Format("{0} {1}", PWTranslate.T("{Schedule}"), row["ID"]);
                    }
                }
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Schedules", "Schedule", list, elmtdataNames);
                list.Clear();

                list = PWScheduleItem.Root.FetchList(period, null, 0);
                if (anonymous)
                {
                    foreach (Hashtable row in list)
                    {
                        row["Name"] = string.Format("{0} {1}", PWTranslate.T("{ScheduleItem}"), row["ID"]);
                    }
                }
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "ScheduleItems", "ScheduleItem", list, elmtdataNames);
                list.Clear();

                list = PWTariff.Root.FetchList(period, null, 0);
                if (anonymous)
                {
                    foreach (Hashtable row in list)
                    {
                        row["Name"] = string.Format("{0} {1}", PWTranslate.T("{Tariff}"), row["ID"]);
                    }
                }
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Tariffs", "Tariff", list, elmtdataNames);
                list.Clear();

                list = PWTrigger.Root.FetchList(period, null, 0);
                if (anonymous)
                {
                    foreach (Hashtable row in list)
                    {
                        row["Name"] = string.Format("{0} {1}", PWTranslate.T("{Trigger}"), row["ID"]);
                    }
                }
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Triggers", "Trigger", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWAppliance), typeof(PWScheduleItem), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Appliance_ScheduleItem", "Relation", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWGroup), typeof(PWAppliance), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Group_Appliance", "Relation", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWGroup), typeof(PWScheduleItem), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Group_ScheduleItem", "Relation", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWGroup), typeof(PWTrigger), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Group_Trigger", "Relation", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWModule), typeof(PWAppliance), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Module_Appliance", "Relation", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWModule), typeof(PWTrigger), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Module_Trigger", "Relation", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWNetwork), typeof(PWModule), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Network_Module", "Relation", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWRoom), typeof(PWAppliance), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Room_Appliance", "Relation", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWRoom), typeof(PWModule), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Room_Module", "Relation", list, elmtdataNames);
                list.Clear();

                list = PWClassObject.GetAllRelationRows(typeof(PWSchedule), typeof(PWScheduleItem), period);
                elmtdataNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                XmlEditor.AddXmlList(parent, "Schedule_ScheduleItem", "Relation", list, elmtdataNames);
                list.Clear();
            }
            catch (Exception)
            {
                // Any exception stops the remaining sections. Sections already added stay in
                // parent, and both callers post the document regardless of this result.
                return false;
            }
            return true;
        }

        public static bool UploadFullStructure()
        {
            if (_isUploading || PWSettings.DoNotSendData)
            {
                return false;
            }
            _isUploading = true;
            try
            {
                // DoNotSendInfo makes the structure anonymous.
                bool doNotSendInfo = PWSettings.DoNotSendInfo;

                if (!PWPersonalInfo.GetByName("SendData").Bool)
                {
                    return false;
                }
                if (!CheckLicenseHash())
                {
                    return false;
                }

                string url = PWSettings.ValidationUrl;
                if (!License.Validate(url))
                {
                    return false;
                }

                try
                {
                    DateTime firstdate = Constant.VALNELIX_VALIDDATE;
                    DateTime lastdate = DateTime.Now;

                    XmlElement dataElmt = CreateDocument(firstdate,
                        lastdate, true);

                    // Selects objects created up to today, compared by date only.
                    string lastmonth = string.Format("(DATEVALUE([CreatedDate])<={0})", PWDBObject.ToSQLDate(DateTime.Now));
                    AddStructure(dataElmt, lastmonth, doNotSendInfo);

                    License.PostRequest(License.UploadUrl, dataElmt.OwnerDocument);
                    // Success is judged by License.ErrorCode, not by the response.
                    if (License.ErrorCode != 0)
                    {
                        return false;
                    }
                    return true;
                }
                catch (Exception)
                {
                }
                return false;
            }
            finally
            {
                // The flag is reset on every exit, including the early returns.
                _isUploading = false;
            }
        }

        /// <summary>
        /// Holds totals only, with no rows. The relation and log counts ignore any period.
        /// </summary>
        internal static XmlElement CreateMetaStructure(XmlElement parent)
        {
            IList<PWAppliance> appls = PWAppliance.List;
            XmlElement elmt = XmlEditor.CreateChildElement(parent, "MetaInfo");
            XmlElement child = XmlEditor.AddChildElement(elmt, "Appliances");
            XmlEditor.AddAttribute(child, "Count", appls.Count.ToString());
            child = XmlEditor.AddChildElement(elmt, "Modules");
            XmlEditor.AddAttribute(child, "Count", PWModule.Count.ToString());
            child = XmlEditor.AddChildElement(elmt, "Networks");
            XmlEditor.AddAttribute(child, "Count", PWNetwork.Count.ToString());
            child = XmlEditor.AddChildElement(elmt, "Groups");
            XmlEditor.AddAttribute(child, "Count", PWGroup.Count.ToString());
            child = XmlEditor.AddChildElement(elmt, "Rooms");
            XmlEditor.AddAttribute(child, "Count", PWRoom.Count.ToString());
            child = XmlEditor.AddChildElement(elmt, "Schedules");
            XmlEditor.AddAttribute(child, "Count", PWSchedule.Count.ToString());
            child = XmlEditor.AddChildElement(elmt, "ScheduleItem");
            XmlEditor.AddAttribute(child, "Count", PWScheduleItem.Count.ToString());
            child = XmlEditor.AddChildElement(elmt, "Tariffs");
            XmlEditor.AddAttribute(child, "Count", PWTariff.Count.ToString());
            child = XmlEditor.AddChildElement(elmt, "Triggers");
            XmlEditor.AddAttribute(child, "Count", PWTrigger.Count.ToString());

            child = XmlEditor.AddChildElement(elmt, "Appliance_ScheduleItem");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWAppliance), typeof(PWScheduleItem)).ToString());
            child = XmlEditor.AddChildElement(elmt, "Group_Appliance");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWGroup), typeof(PWAppliance)).ToString());
            child = XmlEditor.AddChildElement(elmt, "Group_ScheduleItem");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWGroup), typeof(PWScheduleItem)).ToString());
            child = XmlEditor.AddChildElement(elmt, "Group_Trigger");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWGroup), typeof(PWTrigger)).ToString());
            child = XmlEditor.AddChildElement(elmt, "Module_Appliance");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWModule), typeof(PWAppliance)).ToString());
            child = XmlEditor.AddChildElement(elmt, "Module_Trigger");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWModule), typeof(PWTrigger)).ToString());
            child = XmlEditor.AddChildElement(elmt, "Network_Module");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWNetwork), typeof(PWModule)).ToString());
            child = XmlEditor.AddChildElement(elmt, "Room_Appliance");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWRoom), typeof(PWAppliance)).ToString());
            child = XmlEditor.AddChildElement(elmt, "Room_Module");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWRoom), typeof(PWModule)).ToString());
            child = XmlEditor.AddChildElement(elmt, "Schedule_ScheduleItem");
            XmlEditor.AddAttribute(child, "Count", PWClassObject.GetAllRelationRowCount(typeof(PWSchedule), typeof(PWScheduleItem)).ToString());

            child = XmlEditor.AddChildElement(elmt, "Appliance_Log");
            XmlEditor.AddAttribute(child, "Count", PWDataObject.Count(typeof(PWApplianceLog), null).ToString());
            child = XmlEditor.AddChildElement(elmt, "Sense_Log");
            XmlEditor.AddAttribute(child, "Count", PWDataObject.Count(typeof(PWSenseLog), null).ToString());
            child = XmlEditor.AddChildElement(elmt, "Scan_Log");
            XmlEditor.AddAttribute(child, "Count", PWDataObject.Count(typeof(PWScanLog), null).ToString());
            return elmt;
        }

        public delegate bool CheckUploadLimitHandler(XmlDocument doc, ref int maxlines);

        private static bool CheckUploadLimit(XmlDocument doc, ref int maxlines)
        {
            return true;
        }

        public static bool UploadData()
        {
            if (_isUploading || PWSettings.DoNotSendData)
                return false;

            if (!PWPersonalInfo.GetByName("SendData").Bool)
            {
                return false;
            }
            try
            {
                if (!CheckLicenseHash())
                {
                    return false;
                }

                // Send changed objects since previous upload
                string url = PWSettings.ValidationUrl;
                if (!License.Validate(url))
                {
                    return false;
                }

                // The "getstructure" action uploads the full structure first and waits 2 seconds.
                // Without it, the upload only proceeds once PWCore is up and running.
                if (PWSettings.MatchPortalAction("getstructure").Length > 0)
                {
                    UploadFullStructure();
                    System.Threading.Thread.Sleep(2000);
                }
                else if (!PWCore.IsUpAndRunning)
                {
                    return false;
                }

                // _isUploading is set only here, after the UploadFullStructure call above, because
                // that method returns false at once while the flag is set and would never upload.
                _isUploading = true;
                // The storage cache is flushed so the queries below read current stored data.
                PWClassObject.FlushStorageCache("UploadData()");
                bool donotsendinfo = PWSettings.DoNotSendInfo;

                DateTime firstdate = Constant.VALNELIX_MAXDATE;
                DateTime tomorrow = Constant.VALNELIX_VALIDDATE;
                DateTime mostrecentuploaddate = Constant.VALNELIX_VALIDDATE;
                DateTime oldestlogdate = DateTime.MaxValue;

                Dictionary<string, DateTime> appdates = new Dictionary<string, DateTime>();
                Dictionary<string, DateTime> moddates = new Dictionary<string, DateTime>();

                // FullXmlDump covers the last year up to today and FullXmlUpload covers VALIDDATE
                // up to today. Both skip the server request below.
                if (PWSettings.FullXmlDump != null)
                {
                    firstdate = DateTime.Now.AddYears(-1);
                    tomorrow = DateTime.Today;
                    oldestlogdate = firstdate;
                }
                else if (PWSettings.FullXmlUpload)
                {
                    firstdate = Constant.VALNELIX_VALIDDATE;
                    tomorrow = DateTime.Today;
                    oldestlogdate = firstdate;
                }
                else
                {
                    // The getperiod rule is split on '|': part 1 is the first date and part 2 the
                    // end date. Missing parts keep VALIDDATE and today.
                    string rule = PWSettings.MatchPortalAction("getperiod");
                    if (rule.Length > 0)
                    {
                        firstdate = Constant.VALNELIX_VALIDDATE;
                        tomorrow = DateTime.Today;
                        string[] parts = rule.Split('|');
                        // DateTime.TryParse writes DateTime.MinValue to its out argument on
                        // failure, so an unparsable first date replaces VALIDDATE with MinValue.
                        // The clamp on oldestlogdate further down lifts the log start back to
                        // VALIDDATE.
                        if ((parts.Length > 1) && (parts[1].Length > 0))
                            DateTime.TryParse(parts[1], out firstdate);
                        // An unparsable end date likewise becomes MinValue, which puts tomorrow
                        // before firstdate and sends this pass down the incremental branch below.
                        if ((parts.Length > 2) && (parts[2].Length > 0))
                            DateTime.TryParse(parts[2], out tomorrow);
                        oldestlogdate = firstdate;
                    }
                }
                // The incremental branch runs whenever tomorrow precedes firstdate. With no dump,
                // no full upload and no getperiod rule, the defaults MAXDATE and VALIDDATE decide
                // this, provided MAXDATE is the later of the two.
                if (tomorrow < firstdate)
                {
                    TimeSpan delta = DateTime.Now.Subtract(PWSettings.LastXmlUpload);
                    // At most one incremental request runs per 15 minutes, measured from
                    // LastXmlUpload. That value is only updated when the server returned device
                    // dates.
                    if (delta.TotalMinutes < 15)
                    {
                        return false;
                    }

                    // The window starts at today's midnight, or at the last upload if that was
                    // later today, and spans one day.
                    firstdate = DateTime.Now.Date;
                    if (PWSettings.LastXmlUpload > firstdate)
                        firstdate = PWSettings.LastXmlUpload;
                    tomorrow = firstdate.AddDays(1);
                    XmlDocument customer = new XmlDocument();
                    customer.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>" +
                        "<UploadData2></UploadData2>");
                    XmlEditor.AddAttribute(customer.DocumentElement, "Type", "Request");

                    XmlElement request = customer.DocumentElement;
                    XmlElement elmt = XmlEditor.AddChildElement(request, "Token");
                    List<string> elmtNames;

                    string[] empty = new string[] { };
                    List<Hashtable> list = PWAppliance.Root.FetchList("[UUID],[ID],[LastSeenDate]", null, null, 0);
                    elmtNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                    XmlEditor.AddXmlList(request, "Appliances", "Appliance", list, elmtNames);
                    list.Clear();

                    // Only modules of Type 5 and 6 are sent, the same types whose logs
                    // UploadPeriodData uploads.
                    list = PWModule.Root.FetchList("[UUID],[MACAddress],[Type],[LastSeenDate]",
                        "[Type]>=5 AND [Type]<=6", null, 0);
                    elmtNames = (list.Count > 0) ? PWDBObject.ColumnNamens(list[0], empty) : new List<string>();
                    XmlEditor.AddXmlList(request, "Modules", "Module", list, elmtNames);
                    list.Clear();

                    XmlEditor.ToString(customer);
                    XmlDocument response = License.PostRequest(License.UploadUrl, customer);
                    if (response == null)
                    {
                        return false;
                    }

                    // Find node appliance tags
                    XmlNodeList appls = response.SelectNodes("/UploadResponse/Appliances/Appliance");
                    // These dictionaries stay empty when the response lists nothing, and
                    // UploadPeriodData then uses the global range for every device.
                    appdates = new Dictionary<string, DateTime>(appls.Count);
                    foreach (XmlNode appl in appls)
                    {
                        string uuid = appl.Attributes["UUID"].Value;
                        // Every skip below leaves the device out of appdates. If any other
                        // appliance does get an entry, UploadPeriodData starts the skipped one at
                        // VALIDDATE, which means its whole log.
                        if (uuid.Length != 32)
                            continue;

                        DateTime dt1, dt2;
                        if (!DateTime.TryParse(appl.Attributes["LastUploadDate"].Value, out dt1))
                            continue;
                        if (!DateTime.TryParse(appl.Attributes["LastLogDate"].Value, out dt2))
                            continue;

                        PWAppliance papl = (PWAppliance)PWClassObject.FindByUuid(typeof(PWAppliance), uuid);
                        if (papl == null)
                            continue;
                        if (papl.FirstSeenDate < Constant.VALNELIX_VALIDDATE)
                            continue;
                        if (papl.FirstSeenDate == papl.LastSeenDate)
                            continue;
                        if (dt1 < papl.FirstSeenDate)
                            dt1 = papl.FirstSeenDate;
                        // The start date per appliance is LastLogDate if it is after
                        // FirstSeenDate, else LastUploadDate if that is after, else FirstSeenDate.
                        // For example, first seen on day 10, LastLogDate day 5 and LastUploadDate
                        // day 12 give day 12. Add throws on a UUID reported twice, and the outer
                        // catch then ends the whole upload with false.
                        appdates.Add(appl.Attributes["UUID"].Value, (dt2 > papl.FirstSeenDate) ? dt2 : (dt1 > papl.FirstSeenDate) ? dt1 : papl.FirstSeenDate);

                        if (dt1 > mostrecentuploaddate)
                            mostrecentuploaddate = dt1;
                        // oldestlogdate takes the earliest server upload date among devices that
                        // were seen locally after that date and within the last 60 days. Devices
                        // idle longer do not pull the period start back.
                        if ((dt1 < oldestlogdate) && (dt1 < papl.LastSeenDate))
                        {
                            TimeSpan ts = DateTime.Now.Subtract(papl.LastSeenDate);
                            if (ts.TotalDays < 60)
                                oldestlogdate = dt1;
                        }
                    }

                    XmlNodeList mods = response.SelectNodes("/UploadResponse/Modules/Module");
                    moddates = new Dictionary<string, DateTime>(mods.Count);
                    foreach (XmlNode mod in mods)
                    {
                        string uuid = mod.Attributes["UUID"].Value;
                        if (uuid.Length != 32)
                            continue;

                        DateTime dt1, dt2;
                        if (!DateTime.TryParse(mod.Attributes["LastUploadDate"].Value, out dt1))
                            continue;
                        if (!DateTime.TryParse(mod.Attributes["LastLogDate"].Value, out dt2))
                            continue;

                        PWModule pmod = (PWModule)PWClassObject.FindByUuid(typeof(PWModule), uuid);
                        if (pmod == null)
                            continue;
                        if (pmod.FirstSeenDate < Constant.VALNELIX_VALIDDATE)
                            continue;
                        if (pmod.FirstSeenDate == pmod.LastSeenDate)
                            continue;
                        if (dt1 < pmod.FirstSeenDate)
                            dt1 = pmod.FirstSeenDate;

                        // This uses the same start-date rule as for appliances; a duplicate UUID
                        // throws here too.
                        DateTime odt = (dt2 > pmod.FirstSeenDate) ? dt2 : (dt1 > pmod.FirstSeenDate) ? dt1 : pmod.FirstSeenDate;
                        moddates.Add(mod.Attributes["UUID"].Value, odt);

                        if (dt1 > mostrecentuploaddate)
                            mostrecentuploaddate = dt1;
                        if ((dt1 < oldestlogdate) && (dt1 < pmod.LastSeenDate))
                        {
                            if (DateTime.Now.Subtract(pmod.LastSeenDate).TotalDays < 60)
                                oldestlogdate = dt1;
                        }
                    }
                }
                // Raises any earlier value, including MinValue from an unparsable getperiod date,
                // to VALIDDATE.
                if (oldestlogdate < Constant.VALNELIX_VALIDDATE)
                    oldestlogdate = Constant.VALNELIX_VALIDDATE;

                // When the server reported device dates, this covers everything logged or changed
                // since firstdate; otherwise it covers the plain range from firstdate to tomorrow.
                string period = ((appdates.Count > 0) || (moddates.Count > 0)) ?
                    string.Format("[LogDate]>={0} OR [ChangedDate]>={0}", PWDBObject.ToSQLDateTime(firstdate)) :
                    PWDBObject.SQLBetweenDateTimes("LogDate", firstdate, tomorrow);
                Hashtable row = PWDBObject.FetchRow(
                    string.Format("SELECT MIN([LogDate]) AS [LD] FROM [Appliance_Log] WHERE {0}", period));
                DateTime loggeddate = oldestlogdate;
                // Only minima not before VALIDDATE count, and loggeddate can only move earlier
                // here.
                if ((row != null) && ((DateTime)row["LD"] >= Constant.VALNELIX_VALIDDATE) && ((DateTime)row["LD"] < loggeddate))
                    loggeddate = (DateTime)row["LD"];
                row = PWDBObject.FetchRow(
                    string.Format("SELECT MIN([LogDate]) AS [LD] FROM [Sense_Log] WHERE {0}", period));
                if ((row != null) && ((DateTime)row["LD"] >= Constant.VALNELIX_VALIDDATE) && ((DateTime)row["LD"] < loggeddate))
                    loggeddate = (DateTime)row["LD"];
                // Scan_Log uses the range filter when tomorrow is after firstdate, which is not
                // the same condition as the Appliance_Log and Sense_Log filter above.
                period = (tomorrow > firstdate) ? PWDBObject.SQLBetweenDateTimes("SwitchOnDate", firstdate, tomorrow) :
                    string.Format("[SwitchOnDate]>={0} OR [ChangedDate]>={0}", PWDBObject.ToSQLDateTime(firstdate));
                row = PWDBObject.FetchRow(
                    string.Format("SELECT MIN([SwitchOnDate]) AS [LD] FROM [Scan_Log] WHERE {0}", period));
                if ((row != null) && ((DateTime)row["LD"] >= Constant.VALNELIX_VALIDDATE) && ((DateTime)row["LD"] < loggeddate))
                    loggeddate = (DateTime)row["LD"];
                if (loggeddate > firstdate)
                    firstdate = loggeddate;

                // First send the changed objects
                UploadChangedObjects(oldestlogdate, donotsendinfo);
                // Then send the period data
                UploadPeriodData(oldestlogdate, DateTime.Now, appdates, moddates);


                // After a full upload the flag is cleared and LastFullUpload stamped, so the next
                // pass goes back to the other modes.
                if (PWSettings.FullXmlUpload)
                {
                    PWSetting setting = PWSetting.GetByName("LastFullUpload");
                    setting.Date = DateTime.Now;
                    PWSettings.FullXmlUpload = false;
                }
                else if ((appdates.Count > 0) || (moddates.Count > 0))
                {
                    // LastXmlUpload drives both the 15-minute throttle and the start of the next
                    // incremental window.
                    PWSettings.LastXmlUpload = DateTime.Now;
                }
                // True means the pass completed; the results of UploadChangedObjects and
                // UploadPeriodData are not checked.
                return true;
            }
            catch (Exception) { }
            finally
            {
                _isUploading = false;
            }
            return false;
        }

        // Create document template and return the root element where elements can be appended
        internal static XmlElement CreateDocument(DateTime firstdate, DateTime lastdate, bool addmetadata)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?><UploadData2></UploadData2>");
            XmlEditor.AddAttribute(doc.DocumentElement, "Type", "Data");
            XmlElement root = doc.DocumentElement;
            XmlElement elmt = XmlEditor.AddChildElement(root, "Token");
            if (addmetadata)
            {
                // CreateMetaStructure returns its element without attaching it; it is appended to
                // the root here.
                XmlElement metaElmt = PWPortal.CreateMetaStructure(root);
                XmlEditor.AddChildElement(root, metaElmt);
            }

            XmlElement periodElmt = XmlEditor.AddChildElement(root, "Period");
            XmlEditor.AddAttribute(periodElmt, "Version",
                PWSettings.ApplicationBuildVersionString);
            // FirstDate and LastDate are written without time of day.
            XmlEditor.AddAttribute(periodElmt, "FirstDate",
                PWFormat.ISODateString(firstdate));
            XmlEditor.AddAttribute(periodElmt, "LastDate",
                PWFormat.ISODateString(lastdate));
            // Every created document uses up a serial whether or not it is posted. For example,
            // counter 41 gives Serial "41" and stores 42.
            int serial = PWSetting.GetByName("UploadCounter").Int;
            XmlEditor.AddAttribute(periodElmt, "Serial", serial.ToString());
            PWSetting.GetByName("UploadCounter").Int = serial + 1;
            return root;
        }

        public static bool UploadDocument(XmlDocument doc)
        {
            License.PostRequest(License.UploadUrl, doc);
            // ErrorCode 5 triggers one revalidation and one repost. The result is the error code
            // of the last post.
            if (License.ErrorCode == 5)
            {
                if (!License.Validate(PWSettings.ValidationUrl))
                {
                    return false;
                }
                License.PostRequest(License.UploadUrl, doc);
            }
            // Every post, including each chunk from UploadPeriodData, blocks the calling thread
            // for 10 seconds.
            System.Threading.Thread.Sleep(10000);
            return (License.ErrorCode == 0);
        }

        public static bool UploadChangedObjects(DateTime sincedate, bool anonymous)
        {
            XmlElement root = CreateDocument(sincedate, DateTime.Now, true);

            string period = string.Format("[ChangedDate]>={0}",
                PWDBObject.ToSQLDateTime(sincedate));
            AddStructure(root, period, anonymous);
            return UploadDocument(root.OwnerDocument);
        }
        public static int UploadPeriodData(DateTime firstdate, DateTime lastdate, Dictionary<string, DateTime> appdates, Dictionary<string, DateTime> moddates)
        {
            int uploads = 0;
            bool anondates = PWSettings.DoNotSendInfo;
            try
            {
                // This selects objects that existed during the range: created by lastdate and not
                // deleted before firstdate. A DeletedDate earlier than CreatedDate counts as not
                // deleted.
                string period = string.Format("[CreatedDate]<={0} AND ([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate] OR [DeletedDate]>{1})",
                    PWDBObject.ToSQLDateTime(lastdate), PWDBObject.ToSQLDateTime(firstdate));

                XmlElement root = null, child = null;
                List<int> ids = PWDataObject.FetchInts(typeof(PWAppliance), "[ID]", period,
                    "[ID]");
                var flds = null as List<string>;
                int maxlines = 0;
                foreach (int id in ids)
                {
                    // A document is posted only once the count already exceeds 5000 before the
                    // next device, so one device's rows can push it well past 5000. Clearing flds
                    // makes the next document start with its own header line.
                    if (maxlines > 5000)
                    {
                        XmlEditor.AddChildElement(root, child);
                        UploadDocument(root.OwnerDocument);
                        flds = null;
                        root = null;
                    }
                    if (root == null)
                    {
                        // Each chunk takes the next Serial from CreateDocument, and all chunks
                        // carry the same FirstDate and LastDate.
                        root = PWPortal.CreateDocument(firstdate, lastdate, false);
                        child = XmlEditor.CreateChildElement(root, "LogData");
                        maxlines = 0;
                    }

                    PWAppliance appl = PWAppliance.GetFromHistory(id, firstdate, lastdate);
                    if (appl.Id > 0)
                    {
                        DateTime first, last;
                        if (appdates.Count > 0)
                        {
                            // With server dates known, a device the server did not report starts
                            // at VALIDDATE; last is always lastdate.
                            if (!appdates.TryGetValue(appl.UUId, out first))
                                first = Constant.VALNELIX_VALIDDATE;
                            last = lastdate;
                        }
                        else
                        {
                            first = firstdate;
                            last = lastdate;
                        }
                        int rows = GetAppliancesLogPeriod(appl, first, last, ref flds, child);
                        maxlines += rows;
                        uploads += rows;
                    }
                }

                // Modules of Type 5 are read from Sense_Log here and modules of Type 6 from
                // Scan_Log below.
                ids = PWDataObject.FetchInts(typeof(PWModule), "[ID]",
                    string.Format("[Type]=5 AND {0}", period),
                    "[ID]");
                // flds is reset so the first Sense row writes its own header, even inside a
                // document that already holds Appliance rows.
                flds = null;
                foreach (int id in ids)
                {
                    if (maxlines > 5000)
                    {
                        XmlEditor.AddChildElement(root, child);
                        UploadDocument(root.OwnerDocument);
                        flds = null;
                        root = null;
                    }
                    if (root == null)
                    {
                        root = PWPortal.CreateDocument(firstdate, lastdate, false);
                        child = XmlEditor.CreateChildElement(root, "LogData");
                        maxlines = 0;
                    }

                    PWModule mod = PWModule.GetFromHistory(id, firstdate, lastdate);
                    if ((mod != null) && (mod.Id > 0))
                    {
                        DateTime first, last;
                        if (moddates.Count > 0)
                        {
                            if (!moddates.TryGetValue(mod.UUId, out first))
                                first = Constant.VALNELIX_VALIDDATE;
                            last = lastdate;
                        }
                        else
                        {
                            first = firstdate;
                            last = lastdate;
                        }
                        int rows = GetSenseLogPeriod(mod, first, last, ref flds, child);
                        maxlines += rows;
                        uploads += rows;
                    }
                }

                ids = PWDataObject.FetchInts(typeof(PWModule), "[ID]",
                    string.Format("[Type]=6 AND {0}", period),
                    "[ID]");
                flds = null;
                foreach (int id in ids)
                {
                    if (maxlines > 5000)
                    {
                        XmlEditor.AddChildElement(root, child);
                        UploadDocument(root.OwnerDocument);
                        root = null;
                        flds = null;
                    }
                    if (root == null)
                    {
                        root = PWPortal.CreateDocument(firstdate, lastdate, false);
                        child = XmlEditor.CreateChildElement(root, "LogData");
                        maxlines = 0;
                    }

                    PWModule mod = PWModule.GetFromHistory(id, firstdate, lastdate);
                    if ((mod != null) && (mod.Id > 0))
                    {
                        DateTime first, last;
                        if (moddates.Count > 0)
                        {
                            if (!moddates.TryGetValue(mod.UUId, out first))
                                first = Constant.VALNELIX_VALIDDATE;
                            last = lastdate;
                        }
                        else
                        {
                            first = firstdate;
                            last = lastdate;
                        }
                        int rows = GetScanLogPeriod(mod, first, last, ref flds, child);
                        maxlines += rows;
                        uploads += rows;
                    }
                }
                // The remainder is posted here; a document without rows is not posted.
                if (maxlines > 0)
                {
                    XmlEditor.AddChildElement(root, child);
                    UploadDocument(root.OwnerDocument);
                    root = null;
                }
            }
            catch (Exception)
            {
            }
            // The count includes header lines. On an exception the count so far is returned and
            // the unposted remainder is dropped.
            return uploads;
        }

        private static int GetAppliancesLogPeriod(PWAppliance appl, DateTime firstdate, DateTime lastdate, ref List<string> flds, XmlElement logelmt)
        {
            int rows = 0;
            try
            {
                // lastdate not after firstdate means open-ended: rows logged on or after
                // firstdate's day, or changed since firstdate. Otherwise the range ends at 23:59
                // of lastdate's day, so a lastdate of 14:30 still includes rows up to 23:59 that
                // day.
                string period = (lastdate <= firstdate) ?
                    string.Format("[LogDate]>={0} OR [ChangedDate]>={1}", PWDBObject.ToSQLDate(firstdate), PWDBObject.ToSQLDateTime(firstdate)) :
                    PWDBObject.SQLBetweenDates("LogDate", firstdate, lastdate.Date.AddDays(1).AddMinutes(-1));
                int id = appl.Id;
                string uuid = appl.UUId;
                string cmd = string.Format(
                    "SELECT * FROM [Appliance_Log] WHERE [ApplianceID]={0} AND ({1}) ORDER BY [LogDate]", id, period);
                IDataReader logrows = PWDBObject.ReadQuery(cmd);
                Hashtable lograw;
                while ((lograw = PWDBObject.FetchRow(logrows)) != null)
                {
                    // The local ID is replaced by the UUID and TariffID is dropped before the
                    // field list is taken.
                    lograw["ApplianceUUID"] = uuid;
                    lograw.Remove("ApplianceID");
                    lograw.Remove("TariffID");
                    // flds is shared by ref across the devices of one document section, so the
                    // header is written once and every later row uses the same column order.
                    if (flds == null)
                    {
                        flds = PWDBObject.ColumnNamens(lograw, null);
                        string names = "";
                        foreach (string fld in flds)
                            names += "'|'" + fld;
                        // Column names are joined with "'|'" and Substring(3) drops the leading
                        // separator, so ID and LogDate give "ID'|'LogDate".
                        XmlEditor.AddChildElementData(logelmt, "Appliance", names.Substring(3));
                        // The header line counts toward the 5000-line chunk limit.
                        rows++;
                    }
                    XmlEditor.AddXmlRow(logelmt, "Appliance", lograw, flds);
                    rows++;
                }
                logrows.Close();
                logrows.Dispose();
            }
            catch (Exception)
            {
            }
            return rows;
        }

        private static int GetSenseLogPeriod(PWModule mod, DateTime firstdate, DateTime lastdate, ref List<string> flds, XmlElement logelmt)
        {
            int rows = 0;
            try
            {
                // Unlike the appliance query, both bounds are full date-times, with no extension
                // to the end of the day.
                string period = (lastdate <= firstdate) ?
                    string.Format("[LogDate]>={0} OR [ChangedDate]>={0}", PWDBObject.ToSQLDateTime(firstdate)) :
                    PWDBObject.SQLBetweenDateTimes("LogDate", firstdate, lastdate);
                int id = mod.Id;
                string uuid = mod.UUId;
                string cmd = string.Format(
                    "SELECT [RoomID],[LogDate],[Temperature],[Humidity],[ChangedDate] FROM [Sense_Log] WHERE [ModuleID]={0} AND ({1}) ORDER BY [LogDate]", id, period);
                IDataReader logrows = PWDBObject.ReadQuery(cmd);
                Hashtable lograw;
                while ((lograw = PWDBObject.FetchRow(logrows)) != null)
                {
                    lograw["ModuleUUID"] = uuid;
                    // The room is resolved as it was at the row's LogDate, so a module that moved
                    // between rooms reports the room of that time.
                    lograw["RoomUUID"] = PWClassObject.GetFromHistory(typeof(PWRoom),
                        (int)lograw["RoomID"], (DateTime)lograw["LogDate"]).UUId;
                    lograw.Remove("RoomID");
                    if (flds == null)
                    {
                        flds = PWDBObject.ColumnNamens(lograw, null);
                        string names = "";
                        foreach (string fld in flds)
                            names += "'|'" + fld;
                        XmlEditor.AddChildElementData(logelmt, "Sense", names.Substring(3));
                        rows++;
                    }
                    XmlEditor.AddXmlRow(logelmt, "Sense", lograw, flds);
                    rows++;
                }
                logrows.Close();
                logrows.Dispose();
            }
            catch (Exception)
            {
            }
            return rows;
        }

        private static int GetScanLogPeriod(PWModule mod, DateTime firstdate, DateTime lastdate, ref List<string> flds, XmlElement logelmt)
        {
            int rows = 0;
            try
            {
                string period = (lastdate <= firstdate) ?
                    string.Format("[SwitchOnDate]>={0} OR [ChangedDate]>={0}", PWDBObject.ToSQLDateTime(firstdate)) :
                    PWDBObject.SQLBetweenDateTimes("SwitchOnDate", firstdate, lastdate);
                int id = mod.Id;
                string uuid = mod.UUId;
                string cmd = string.Format(
                    "SELECT [RoomID],[SwitchOnDate],[SwitchOffDate],[Minutes],[ChangedDate] FROM [Scan_Log] WHERE [ModuleID]={0} AND ({1}) ORDER BY [SwitchOnDate]", id, period);
                IDataReader logrows = PWDBObject.ReadQuery(cmd);
                Hashtable lograw;
                while ((lograw = PWDBObject.FetchRow(logrows)) != null)
                {
                    lograw["ModuleUUID"] = uuid;
                    // The room is resolved as of SwitchOnDate, as with Sense rows.
                    lograw["RoomUUID"] = PWClassObject.GetFromHistory(typeof(PWRoom),
                        (int)lograw["RoomID"], (DateTime)lograw["SwitchOnDate"]).UUId;
                    lograw.Remove("RoomID");
                    if (flds == null)
                    {
                        flds = PWDBObject.ColumnNamens(lograw, null);
                        string names = "";
                        foreach (string fld in flds)
                            names += "'|'" + fld;
                        XmlEditor.AddChildElementData(logelmt, "Scan", names.Substring(3));
                        rows++;
                    }
                    XmlEditor.AddXmlRow(logelmt, "Scan", lograw, flds);
                    rows++;
                }
                logrows.Close();
                logrows.Dispose();
            }
            catch (Exception)
            {
            }
            return rows;
        }

        /// <summary>
        /// This fills logelmt until the maxlines budget is spent. Appliance rows cost 3 and header
        /// lines cost nothing. The budget is checked per row, so the last device can be cut off
        /// mid-log yet still appear in the returned ids; a device whose query throws is left out.
        /// </summary>
        private static List<int> GetAppliancesLogPeriod(ref int maxlines, ref DateTime firstdate, ref DateTime lastdate, DateTime mostrecentuploaddate,
            bool selectedperiod, Dictionary<string, DateTime> appdates, string[] empty, XmlElement logelmt)
        {
            List<int> ids = new List<int>();
            var flds = null as List<string>;
            string period = "";
            object rows = PWAppliance.Root.FetchListOpen(null, null, 0);
            while (maxlines > 0)
            {
                Hashtable row = PWAppliance.Root.FetchListRow(rows);
                if (row == null)
                    break;
                try
                {
                    int id = (int)row["ID"];
                    string uuid = row["UUID"].ToString();
                    DateTime lastseendate = ((DateTime)row["LastSeenDate"]).Date;
                    // The start date is the server date when known, else FirstSeenDate. With
                    // selectedperiod, the given range applies to every device instead.
                    DateTime first = appdates.ContainsKey(uuid) ? appdates[uuid] : (DateTime)row["FirstSeenDate"];
                    period = selectedperiod ? PWDBObject.SQLBetweenDates(
                        "[LogDate]", firstdate, lastdate) :
                            string.Format("[LogDate]>={0} OR [ChangedDate]>={0}", PWDBObject.ToSQLDate(first));
                    string cmd = string.Format(
                        "SELECT * FROM [Appliance_Log] WHERE [ApplianceID]={0} AND ({1}) ORDER BY [LogDate]", id, period);
                    IDataReader logrows = PWDBObject.ReadQuery(cmd);
                    Hashtable lograw;
                    while (maxlines > 0)
                    {
                        lograw = PWDBObject.FetchRow(logrows);
                        if (lograw == null)
                            break;
                        lograw["ApplianceUUID"] = uuid;
                        lograw.Remove("ApplianceID");
                        lograw.Remove("TariffID");
                        if (flds == null)
                        {
                            flds = PWDBObject.ColumnNamens(lograw, empty);
                            string names = "";
                            foreach (string fld in flds)
                                names += "'|'" + fld;
                            XmlEditor.AddChildElementData(logelmt, "Appliance", names.Substring(3));
                        }
                        XmlEditor.AddXmlRow(logelmt, "Appliance", lograw, flds);
                        DateTime logdate = (DateTime)lograw["LogDate"];
                        maxlines -= 3;
                    }
                    logrows.Close();
                    logrows.Dispose();
                    ids.Add(id);
                }
                catch (Exception)
                {
                }
            }
            PWAppliance.Root.FetchListClose(rows);
            return ids;
        }

        /// <summary>
        /// This is the same budget loop as for appliances, over Type 5 modules, and each Sense row
        /// costs 1.
        /// </summary>
        private static List<int> GetSenseLogPeriod(ref int maxlines, ref DateTime firstdate, ref DateTime lastdate, DateTime mostrecentuploaddate,
            bool selectedperiod, Dictionary<string, DateTime> moddates, string[] empty, XmlElement logelmt)
        {
            List<int> ids = new List<int>();
            var flds = null as List<string>;
            string period = "";
            object rows = PWModule.Root.FetchListOpen("[Type]=5", null, 0);
            while (maxlines > 0)
            {
                Hashtable row = PWModule.Root.FetchListRow(rows);
                if (row == null)
                    break;
                try
                {
                    int id = (int)row["ID"];
                    string uuid = row["UUID"].ToString();
                    DateTime lastseendate = (DateTime)row["LastSeenDate"];
                    DateTime first = moddates.ContainsKey(uuid) ? moddates[uuid] : (DateTime)row["FirstSeenDate"];
                    string macid = row["MACAddress"].ToString();
                    period = selectedperiod ? PWDBObject.SQLBetweenDateTimes("[LogDate]", firstdate, lastdate) :
                        string.Format("[LogDate]>={0} OR [ChangedDate]>={0}", PWDBObject.ToSQLDateTime(first));
                    string cmd = string.Format(
                        "SELECT [RoomID],[LogDate],[Temperature],[Humidity],[ChangedDate] FROM [Sense_Log] WHERE [ModuleID]={0} AND ({1}) ORDER BY [LogDate]", id, period);
                    IDataReader logrows = PWDBObject.ReadQuery(cmd);
                    Hashtable lograw;
                    while (maxlines > 0)
                    {
                        lograw = PWDBObject.FetchRow(logrows);
                        if (lograw == null)
                            break;
                        lograw["ModuleUUID"] = uuid;
                        lograw["RoomUUID"] = PWClassObject.GetFromHistory(typeof(PWRoom),
                            (int)lograw["RoomID"], (DateTime)lograw["LogDate"]).UUId;
                        lograw.Remove("RoomID");
                        if (flds == null)
                        {
                            flds = PWDBObject.ColumnNamens(lograw, empty);
                            string names = "";
                            foreach (string fld in flds)
                                names += "'|'" + fld;
                            XmlEditor.AddChildElementData(logelmt, "Sense", names.Substring(3));
                        }
                        XmlEditor.AddXmlRow(logelmt, "Sense", lograw, flds);
                        DateTime logdate = (DateTime)lograw["LogDate"];
                        maxlines -= 1;
                    }
                    logrows.Close();
                    logrows.Dispose();
                    ids.Add(id);
                }
                catch (Exception)
                {
                }
            }
            PWAppliance.Root.FetchListClose(rows);
            return ids;
        }

        /// <summary>
        /// This is the same budget loop over Type 6 modules, and each Scan row costs 1.
        /// </summary>
        private static List<int> GetScanLogPeriod(ref int maxlines, ref DateTime firstdate, ref DateTime lastdate, DateTime mostrecentuploaddate,
            bool selectedperiod, Dictionary<string, DateTime> moddates, string[] empty, XmlElement logelmt)
        {
            List<int> ids = new List<int>();
            var flds = null as List<string>;
            string period = "";
            object rows = PWModule.Root.FetchListOpen("[Type]=6", null, 0);
            while (maxlines > 0)
            {
                Hashtable row = PWModule.Root.FetchListRow(rows);
                if (row == null)
                    break;
                try
                {
                    int id = (int)row["ID"];
                    string uuid = row["UUID"].ToString();
                    DateTime lastseendate = (DateTime)row["LastSeenDate"];
                    DateTime first = moddates.ContainsKey(uuid) ? moddates[uuid] : (DateTime)row["FirstSeenDate"];
                    string macid = row["MACAddress"].ToString();
                    period = selectedperiod ? PWDBObject.SQLBetweenDateTimes("[SwitchOnDate]", firstdate, lastdate) :
                        string.Format("[SwitchOnDate]>={0} OR [ChangedDate]>={0}", PWDBObject.ToSQLDateTime(first));
                    string cmd = string.Format(
                        "SELECT [RoomID],[SwitchOnDate],[SwitchOffDate],[Minutes],[ChangedDate] FROM [Scan_Log] WHERE [ModuleID]={0} AND ({1}) ORDER BY [SwitchOnDate]", id, period);
                    IDataReader logrows = PWDBObject.ReadQuery(cmd);
                    Hashtable lograw;
                    while (maxlines > 0)
                    {
                        lograw = PWDBObject.FetchRow(logrows);
                        if (lograw == null)
                            break;
                        lograw["ModuleUUID"] = uuid;
                        lograw["RoomUUID"] = PWClassObject.GetFromHistory(typeof(PWRoom),
                            (int)lograw["RoomID"], (DateTime)lograw["SwitchOnDate"]).UUId;
                        lograw.Remove("RoomID");
                        if (flds == null)
                        {
                            flds = PWDBObject.ColumnNamens(lograw, empty);
                            string names = "";
                            foreach (string fld in flds)
                                names += "'|'" + fld;
                            XmlEditor.AddChildElementData(logelmt, "Scan", names.Substring(3));
                        }
                        XmlEditor.AddXmlRow(logelmt, "Scan", lograw, flds);
                        DateTime logdate = (DateTime)lograw["SwitchOnDate"];
                        maxlines -= 1;
                    }
                    logrows.Close();
                    logrows.Dispose();
                    ids.Add(id);
                }
                catch (Exception)
                {
                }
            }
            PWAppliance.Root.FetchListClose(rows);
            return ids;
        }
        #endregion

        public static void SendCrashReport(Exception ex)
        {
            // Requires License to be set, since a null License throws NullReferenceException.
            // Reports go to UpdateUrl, not ValidationUrl.
            PWPortal.License.SendCrashReport(PWSettings.UpdateUrl, ex);
        }
    }
}
