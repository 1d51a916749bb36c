using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Valnelix.Utils.Conversions;

namespace Valnelix.ExternalDevices.Helpers
{
    /// <summary>
    /// Reads and writes the meter wizard's XML documents: the Ethernet modules with their Modbus
    /// meters (&lt;modbusmeters&gt;&lt;ethernetdevices&gt;), the Ethernet module types
    /// (&lt;ethernetconfig&gt;) and the Modbus meter types (&lt;modbusconfig&gt;). Elements are
    /// found by their guid; a Set gives an object without a Guid a new one. Until ClearCache,
    /// every Get hands out the same object for the same guid of a document, and a Set makes the
    /// object it was given the one handed out, so callers can compare objects by reference.
    /// </summary>
    public static class WizardUtils
    {
        private const string EthernetDevicesElement = "ethernetdevices";
        private const string EthernetDeviceElement = "ethernetdevice";
        private const string ModBusDeviceElement = "modbusdevice";
        private const string EthernetSettingElement = "ethernetsetting";
        private const string ModBusSettingElement = "modbussetting";

        /// <summary>
        /// Keyed by the XmlDocument instance, then by Key(element, guid). A document stays
        /// referenced here until ClearCache.
        /// </summary>
        private static readonly Dictionary<XmlDocument, Dictionary<string, object>> cache = new Dictionary<XmlDocument, Dictionary<string, object>>();

        /// <summary>
        /// Forgets the objects handed out; the next Get reads them anew from the documents.
        /// </summary>
        public static void ClearCache()
        {
            // This lock guards only the cache; the XML documents themselves are not locked.
            lock (cache)
            {
                cache.Clear();
            }
        }

        #region Cache
        private static string Key(string element, string guid)
        {
            // The element name keeps a guid used by two kinds apart: "modbusdevice:g" and
            // "ethernetdevice:g" are separate entries.
            return element + ":" + guid;
        }

        private static T Cached<T>(XmlDocument doc, string element, string guid) where T : class
        {
            lock (cache)
            {
                Dictionary<string, object> objects;
                object ret;
                // Null guids are never cached, so an element without a guid gives a new object on
                // every Get. An entry of another type also gives null.
                if (guid == null || !cache.TryGetValue(doc, out objects) || !objects.TryGetValue(Key(element, guid), out ret)) return null;
                return ret as T;
            }
        }

        private static void Cache(XmlDocument doc, string element, string guid, object value)
        {
            lock (cache)
            {
                Dictionary<string, object> objects;
                if (!cache.TryGetValue(doc, out objects))
                {
                    objects = new Dictionary<string, object>();
                    cache[doc] = objects;
                }
                // A null value drops the entry.
                if (value == null) objects.Remove(Key(element, guid));
                else objects[Key(element, guid)] = value;
            }
        }
        #endregion

        #region Xml
        private static string NewGuid()
        {
            return System.Guid.NewGuid().ToString();
        }

        private static string Attribute(XmlElement element, string name)
        {
            // A missing attribute gives null and an empty one gives "", so the two stay distinct.
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        private static void SetAttribute(XmlElement element, string name, object value)
        {
            // A null value removes the attribute, so it reads back as null. The invariant culture
            // matches the invariant parsing on read.
            if (value == null) element.RemoveAttribute(name);
            else element.SetAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static int IntAttribute(XmlElement element, string name, int defaultValue)
        {
            string value = Attribute(element, name);
            // A missing or empty attribute gives the default. Other text throws FormatException,
            // and a number outside the int range throws OverflowException.
            return string.IsNullOrEmpty(value) ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Remarks may hold line breaks, so they are kept as the text of a child element.
        /// </summary>
        private static string Remarks(XmlElement element)
        {
            // Only the first direct child element named remarks is read.
            XmlElement remarks = element["remarks"];
            return remarks == null ? null : remarks.InnerText;
        }

        private static void SetRemarks(XmlElement element, string remarks)
        {
            XmlElement old = element["remarks"];
            // The old element is removed first, so there is never more than one. Null leaves none,
            // while "" leaves an empty element that reads back as "".
            if (old != null) element.RemoveChild(old);
            if (remarks == null) return;
            XmlElement e = element.OwnerDocument.CreateElement("remarks");
            e.InnerText = remarks;
            element.AppendChild(e);
        }

        private static List<XmlElement> Elements(XmlDocument doc, string name)
        {
            var ret = new List<XmlElement>();
            if (doc == null || doc.DocumentElement == null) return ret;
            // Searches all descendants of the root, at any depth, in document order. The matches
            // are copied to a list because the node list is live and callers remove elements while
            // iterating.
            foreach (XmlNode node in doc.DocumentElement.GetElementsByTagName(name))
            {
                ret.Add((XmlElement)node);
            }
            return ret;
        }

        private static XmlElement FindElement(XmlDocument doc, string name, string guid)
        {
            if (guid == null) return null;
            foreach (XmlElement element in Elements(doc, name))
            {
                // When a guid repeats, the first element in document order wins.
                if (Attribute(element, "guid") == guid) return element;
            }
            return null;
        }

        private static void RemoveElements(XmlDocument doc, string name, string guid)
        {
            if (guid == null) return;
            foreach (XmlElement element in Elements(doc, name))
            {
                // Every element with the guid is removed, duplicates included, and so is its
                // cached object.
                if (Attribute(element, "guid") == guid) element.ParentNode.RemoveChild(element);
            }
            Cache(doc, name, guid, null);
        }

        /// <summary>
        /// The element of the given guid, or a new one appended to parent.
        /// </summary>
        private static XmlElement GetOrAddElement(XmlDocument doc, XmlNode parent, string name, string guid)
        {
            // The element is searched for in the whole document, so one found outside parent stays
            // where it is.
            XmlElement element = FindElement(doc, name, guid);
            if (element != null) return element;
            element = doc.CreateElement(name);
            element.SetAttribute("guid", guid);
            parent.AppendChild(element);
            return element;
        }
        #endregion

        #region Meters: Ethernet devices and their Modbus devices
        /// <summary>
        /// The Ethernet devices of the document with their Modbus devices.
        /// </summary>
        public static List<EthernetDevice> GetWizardEthernetDevices(XmlDocument doc)
        {
            var ret = new List<EthernetDevice>();
            foreach (XmlElement element in Elements(doc, EthernetDeviceElement))
            {
                ret.Add(ReadEthernetDevice(doc, element));
            }
            return ret;
        }

        /// <summary>
        /// The Modbus devices of the document that are not inside an Ethernet device.
        /// </summary>
        public static List<ModBusDevice> GetWizardModBusDevices(XmlDocument doc)
        {
            var ret = new List<ModBusDevice>();
            foreach (XmlElement element in Elements(doc, ModBusDeviceElement))
            {
                // Only direct children of an ethernetdevice are skipped; a modbusdevice nested
                // deeper is listed here as well.
                if (element.ParentNode is XmlElement && element.ParentNode.Name == EthernetDeviceElement) continue;
                ModBusDevice device = ReadModBusDevice(doc, element, null);
                // Through the cache, elements sharing a guid give one object, which is listed
                // once.
                if (!ret.Contains(device)) ret.Add(device);
            }
            return ret;
        }

        /// <summary>
        /// Every Modbus device of the document, each once.
        /// </summary>
        public static IEnumerable<ModBusDevice> GetModBusDevices(XmlDocument doc)
        {
            // Meters of Ethernet devices come first, in document order, then the others.
            var ret = new List<ModBusDevice>();
            foreach (EthernetDevice device in GetWizardEthernetDevices(doc))
            {
                foreach (ModBusDevice meter in device.ModBusDevices)
                {
                    if (!ret.Contains(meter)) ret.Add(meter);
                }
            }
            foreach (ModBusDevice meter in GetWizardModBusDevices(doc))
            {
                if (!ret.Contains(meter)) ret.Add(meter);
            }
            return ret;
        }

        private static EthernetDevice ReadEthernetDevice(XmlDocument doc, XmlElement element)
        {
            string guid = Attribute(element, "guid");
            EthernetDevice device = Cached<EthernetDevice>(doc, EthernetDeviceElement, guid);
            // A cached object is returned as it is. The element is not read again until ClearCache
            // or a Set.
            if (device != null) return device;
            device = new EthernetDevice(Attribute(element, "name"));
            device.Guid = guid;
            // A missing model reads as "", so it is written back as an empty attribute rather than
            // left out.
            device.Model = Attribute(element, "model") ?? "";
            device.ModelGuid = Attribute(element, "modelguid");
            device.Host = Attribute(element, "host");
            // Missing attributes keep the defaults of the new EthernetDevice.
            device.Port = IntAttribute(element, "port", device.Port);
            device.SocketTimeout = IntAttribute(element, "sockettimeout", device.SocketTimeout);
            device.Mode = Attribute(element, "mode") ?? device.Mode;
            device.Remarks = Remarks(element);
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null || child.Name != ModBusDeviceElement) continue;
                // A meter that is already cached keeps the Parent it was first read with.
                ModBusDevice meter = ReadModBusDevice(doc, child, device);
                if (!device.ModBusDevices.Contains(meter)) device.ModBusDevices.Add(meter);
            }
            if (guid != null) Cache(doc, EthernetDeviceElement, guid, device);
            return device;
        }

        private static ModBusDevice ReadModBusDevice(XmlDocument doc, XmlElement element, EthernetDevice parent)
        {
            string guid = Attribute(element, "guid");
            ModBusDevice device = Cached<ModBusDevice>(doc, ModBusDeviceElement, guid);
            if (device != null) return device;
            device = new ModBusDevice(Attribute(element, "name"));
            device.Guid = guid;
            device.Model = Attribute(element, "model") ?? "";
            device.ModelGuid = Attribute(element, "modelguid");
            // In the default unchecked context, the cast keeps the low byte: 300 gives 44.
            device.ModBusAddress = (byte)IntAttribute(element, "address", 0);
            device.Remarks = Remarks(element);
            device.Parent = parent;
            if (guid != null) Cache(doc, ModBusDeviceElement, guid, device);
            return device;
        }

        /// <summary>
        /// Writes the Ethernet device with its Modbus devices (in place of what its element held).
        /// A Modbus device elsewhere in the document is left there.
        /// </summary>
        public static void SetEthernetDeviceElement(EthernetDevice device, XmlDocument doc)
        {
            if (device == null || doc == null || doc.DocumentElement == null) return;
            // The new guid is written to the caller's object, so the next Set finds the same
            // element.
            if (string.IsNullOrEmpty(device.Guid)) device.Guid = NewGuid();
            XmlNode parent = doc.DocumentElement[EthernetDevicesElement];
            // Created under the root when missing.
            if (parent == null) parent = doc.DocumentElement.AppendChild(doc.CreateElement(EthernetDevicesElement));
            XmlElement element = GetOrAddElement(doc, parent, EthernetDeviceElement, device.Guid);
            // Drops all attributes and children, so anything not written below is lost, including
            // meters no longer in the list.
            element.RemoveAll();
            // The guid must be set again after RemoveAll.
            SetAttribute(element, "guid", device.Guid);
            SetAttribute(element, "name", device.Name);
            SetAttribute(element, "model", device.Model);
            SetAttribute(element, "modelguid", device.ModelGuid);
            SetAttribute(element, "host", device.Host);
            SetAttribute(element, "port", device.Port);
            SetAttribute(element, "sockettimeout", device.SocketTimeout);
            SetAttribute(element, "mode", device.Mode);
            SetRemarks(element, device.Remarks);
            foreach (ModBusDevice meter in device.ModBusDevices)
            {
                if (string.IsNullOrEmpty(meter.Guid)) meter.Guid = NewGuid();
                // Meter elements are always created new. An element of the same guid elsewhere in
                // the document stays where it is.
                XmlElement child = doc.CreateElement(ModBusDeviceElement);
                SetAttribute(child, "guid", meter.Guid);
                SetAttribute(child, "name", meter.Name);
                SetAttribute(child, "model", meter.Model);
                SetAttribute(child, "modelguid", meter.ModelGuid);
                SetAttribute(child, "address", meter.ModBusAddress);
                SetRemarks(child, meter.Remarks);
                element.AppendChild(child);
                // The given objects replace any cached ones of the same guids, so later Gets
                // return them.
                Cache(doc, ModBusDeviceElement, meter.Guid, meter);
            }
            Cache(doc, EthernetDeviceElement, device.Guid, device);
        }

        /// <summary>
        /// Removes the Ethernet device's element with the Modbus devices in it.
        /// </summary>
        public static void RemoveEthernetDeviceElement(EthernetDevice device, XmlDocument doc)
        {
            if (device == null) return;
            RemoveElements(doc, EthernetDeviceElement, device.Guid);
        }

        /// <summary>
        /// Removes every element of the Modbus device, inside Ethernet devices or not.
        /// </summary>
        public static void RemoveModBusDeviceElement(ModBusDevice device, XmlDocument doc)
        {
            if (device == null) return;
            RemoveElements(doc, ModBusDeviceElement, device.Guid);
        }
        #endregion

        #region Ethernet module types
        /// <summary>
        /// The Ethernet module types of the document; an element that can't be read gives null.
        /// </summary>
        public static EthernetSettings[] GetEthernetSettings(XmlDocument doc)
        {
            var ret = new List<EthernetSettings>();
            foreach (XmlElement element in Elements(doc, EthernetSettingElement))
            {
                // Unreadable elements are kept as null entries, so the array can hold nulls.
                ret.Add(ReadEthernetSetting(doc, element));
            }
            return ret.ToArray();
        }

        public static EthernetSettings GetEthernetSettingByName(XmlDocument doc, string name)
        {
            foreach (EthernetSettings setting in GetEthernetSettings(doc))
            {
                // Returns the first match in document order; names are not checked for uniqueness.
                if (setting != null && setting.Name == name) return setting;
            }
            return null;
        }

        public static EthernetSettings GetEthernetSettingByGUId(XmlDocument doc, string guid)
        {
            foreach (EthernetSettings setting in GetEthernetSettings(doc))
            {
                if (setting != null && setting.Guid == guid) return setting;
            }
            return null;
        }

        private static EthernetSettings ReadEthernetSetting(XmlDocument doc, XmlElement element)
        {
            try
            {
                string guid = Attribute(element, "guid");
                EthernetSettings setting = Cached<EthernetSettings>(doc, EthernetSettingElement, guid);
                if (setting != null) return setting;
                setting = new EthernetSettings(Attribute(element, "name"));
                setting.Guid = guid;
                // Only the exact text "true" counts as true; "True" or "1" read as false.
                setting.ReadOnly = Attribute(element, "readonly") == "true";
                setting.Brand = Attribute(element, "brand");
                setting.Model = Attribute(element, "model") ?? "";
                setting.Host = Attribute(element, "host");
                // 502 is the Modbus TCP port. It and 10 are used when the attribute is missing or
                // empty.
                setting.Port = IntAttribute(element, "port", 502);
                setting.SocketTimeout = IntAttribute(element, "sockettimeout", 10);
                setting.Mode = Attribute(element, "mode");
                setting.Remarks = Remarks(element);
                if (guid != null) Cache(doc, EthernetSettingElement, guid, setting);
                return setting;
            }
            catch (FormatException)
            {
                // A failed read is not cached, so each Get reads the element again and gives null
                // again.
                return null;
            }
        }

        public static void SetEthernetSettingElement(EthernetSettings setting, XmlDocument doc)
        {
            if (setting == null || doc == null || doc.DocumentElement == null) return;
            if (string.IsNullOrEmpty(setting.Guid)) setting.Guid = NewGuid();
            // Module types sit directly under the root, not in a container element.
            XmlElement element = GetOrAddElement(doc, doc.DocumentElement, EthernetSettingElement, setting.Guid);
            element.RemoveAll();
            SetAttribute(element, "guid", setting.Guid);
            // Written as "true" or "false" to match the exact comparison on read.
            SetAttribute(element, "readonly", setting.ReadOnly ? "true" : "false");
            SetAttribute(element, "name", setting.Name);
            SetAttribute(element, "brand", setting.Brand);
            SetAttribute(element, "model", setting.Model);
            SetAttribute(element, "host", setting.Host);
            SetAttribute(element, "port", setting.Port);
            SetAttribute(element, "sockettimeout", setting.SocketTimeout);
            SetAttribute(element, "mode", setting.Mode);
            SetRemarks(element, setting.Remarks);
            Cache(doc, EthernetSettingElement, setting.Guid, setting);
        }

        public static void RemoveEthernetSettingElement(EthernetSettings setting, XmlDocument doc)
        {
            if (setting == null) return;
            RemoveElements(doc, EthernetSettingElement, setting.Guid);
        }
        #endregion

        #region Modbus meter types
        /// <summary>
        /// The Modbus meter types of the document; an element that can't be read gives null.
        /// </summary>
        public static ModBusSettings[] GetModBusSettings(XmlDocument doc)
        {
            var ret = new List<ModBusSettings>();
            foreach (XmlElement element in Elements(doc, ModBusSettingElement))
            {
                ret.Add(ReadModBusSetting(doc, element));
            }
            return ret.ToArray();
        }

        public static ModBusSettings GetModBusSettingByName(XmlDocument doc, string name)
        {
            foreach (ModBusSettings setting in GetModBusSettings(doc))
            {
                if (setting != null && setting.Name == name) return setting;
            }
            return null;
        }

        public static ModBusSettings GetModBusSettingByGUId(XmlDocument doc, string guid)
        {
            foreach (ModBusSettings setting in GetModBusSettings(doc))
            {
                if (setting != null && setting.Guid == guid) return setting;
            }
            return null;
        }

        private static ModBusSettings ReadModBusSetting(XmlDocument doc, XmlElement element)
        {
            try
            {
                string guid = Attribute(element, "guid");
                ModBusSettings setting = Cached<ModBusSettings>(doc, ModBusSettingElement, guid);
                if (setting != null) return setting;
                setting = new ModBusSettings(Attribute(element, "name"));
                setting.Guid = guid;
                setting.ReadOnly = Attribute(element, "readonly") == "true";
                setting.Brand = Attribute(element, "brand");
                setting.Model = Attribute(element, "model") ?? "";
                setting.Remarks = Remarks(element);
                foreach (XmlNode node in element.ChildNodes)
                {
                    XmlElement register = node as XmlElement;
                    // Every other child element is parsed as a register. Names not matched below
                    // are parsed and then ignored, so they can still make the read fail.
                    if (register == null || register.Name == "remarks") continue;
                    // Missing values give 0. In the default unchecked context, a value over 65535
                    // wraps: 70000 gives 4464.
                    ushort address = (ushort)IntAttribute(register, "register", 0);
                    ushort length = (ushort)IntAttribute(register, "length", 0);
                    string multiplier = Attribute(register, "multiplier");
                    // A missing multiplier is 1. The value is parsed with a dot as decimal mark,
                    // so "0.5" works and "0,5" does not.
                    double mult = string.IsNullOrEmpty(multiplier) ? 1 : double.Parse(multiplier, CultureInfo.InvariantCulture);
                    Type type = Conversion.GetType(Attribute(register, "datatype"));
                    switch (register.Name)
                    {
                        case "powerusage": setting.SetPowerUsage(address, length, mult, type); break;
                        case "energyusage": setting.SetEnergyUsage(address, length, mult, type); break;
                        case "powerproduction": setting.SetPowerProduction(address, length, mult, type); break;
                        case "energyproduction": setting.SetEnergyProduction(address, length, mult, type); break;
                    }
                }
                if (guid != null) Cache(doc, ModBusSettingElement, guid, setting);
                return setting;
            }
            catch (FormatException)
            {
                // One bad attribute anywhere makes the whole meter type null, not just that
                // reading.
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        private static void AddRegister(XmlElement element, string name, ushort register, ushort length, double multiplier, Type type)
        {
            // A reading without a data type is not set.
            if (type == null) return;
            XmlElement e = element.OwnerDocument.CreateElement(name);
            SetAttribute(e, "register", register);
            SetAttribute(e, "length", length);
            // "R" keeps every digit, so the value parses back to the same double: 0.1 stays "0.1".
            SetAttribute(e, "multiplier", multiplier.ToString("R", CultureInfo.InvariantCulture));
            // Stored as the full name, "System.Int32" for int, and looked up with
            // Conversion.GetType on read.
            SetAttribute(e, "datatype", type.FullName);
            element.AppendChild(e);
        }

        public static void SetModBusSettingElement(ModBusSettings setting, XmlDocument doc)
        {
            if (setting == null || doc == null || doc.DocumentElement == null) return;
            if (string.IsNullOrEmpty(setting.Guid)) setting.Guid = NewGuid();
            XmlElement element = GetOrAddElement(doc, doc.DocumentElement, ModBusSettingElement, setting.Guid);
            // Drops the old register elements, so readings without a data type disappear from the
            // element.
            element.RemoveAll();
            SetAttribute(element, "guid", setting.Guid);
            SetAttribute(element, "readonly", setting.ReadOnly ? "true" : "false");
            SetAttribute(element, "name", setting.Name);
            SetAttribute(element, "brand", setting.Brand);
            SetAttribute(element, "model", setting.Model);
            SetRemarks(element, setting.Remarks);
            AddRegister(element, "powerusage", setting.PowerUsageRegister, setting.PowerUsageLength, setting.PowerUsageMultiplier, setting.PowerUsageDataType);
            AddRegister(element, "energyusage", setting.EnergyUsageRegister, setting.EnergyUsageLength, setting.EnergyUsageMultiplier, setting.EnergyUsageDataType);
            AddRegister(element, "powerproduction", setting.PowerProductionRegister, setting.PowerProductionLength, setting.PowerProductionMultiplier, setting.PowerProductionDataType);
            AddRegister(element, "energyproduction", setting.EnergyProductionRegister, setting.EnergyProductionLength, setting.EnergyProductionMultiplier, setting.EnergyProductionDataType);
            Cache(doc, ModBusSettingElement, setting.Guid, setting);
        }

        public static void RemoveModBusSettingElement(ModBusSettings setting, XmlDocument doc)
        {
            if (setting == null) return;
            RemoveElements(doc, ModBusSettingElement, setting.Guid);
        }
        #endregion
    }
}
