using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// The command code table, read from the resource Protocol_overview: which four-character
    /// code each command interface has, which class implements it from which command group
    /// version on, and which protocol each firmware (module type and timestamp) speaks.
    /// </summary>
    public class ProtocolDefinition
    {
        private class CommandRow
        {
            public string Code;
            public Type Interface;
            public PWSimpleVersion FromVersion;
            public Type Implementation;
        }

        private static ProtocolDefinition _instance;
        private static readonly object _lock = new object();

        private List<CommandRow> _commands = new List<CommandRow>();

        public static ProtocolDefinition Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new ProtocolDefinition(Properties.Resources.Protocol_overview);
                    }
                    return _instance;
                }
            }
        }

        public Dictionary<PWModuleType, Dictionary<DateTime, PWSupportedProtocols>> DeviceToProtocols { get; private set; }

        /// <summary>
        /// Reads the table. Lines are "C;code;interface;from command group version;class" (names
        /// under Valnelix.IO.Commands) and
        /// "F;module type;firmware timestamp (UTC);base version;command group version"; '#'
        /// starts a comment line.
        /// </summary>
        internal ProtocolDefinition(string pvTable)
        {
            DeviceToProtocols = new Dictionary<PWModuleType, Dictionary<DateTime, PWSupportedProtocols>>();

            using (StringReader reader = new StringReader(pvTable))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                        continue;
                    string[] f = line.Split(';');
                    if (f[0] == "C" && f.Length == 5)
                    {
                        CommandRow row = new CommandRow();
                        row.Code = f[1];
                        row.Interface = GetCommandType(f[2]);
                        row.FromVersion = new PWSimpleVersion(f[3]);
                        row.Implementation = f[4].Length > 0 ? GetCommandType(f[4]) : null;
                        _commands.Add(row);
                    }
                    else if (f[0] == "F" && f.Length == 5)
                    {
                        PWModuleType type = (PWModuleType)Enum.Parse(typeof(PWModuleType), f[1]);
                        DateTime stamp = DateTime.SpecifyKind(DateTime.ParseExact(f[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), DateTimeKind.Utc);
                        if (!DeviceToProtocols.ContainsKey(type))
                            DeviceToProtocols[type] = new Dictionary<DateTime, PWSupportedProtocols>();
                        DeviceToProtocols[type][stamp] = new PWSupportedProtocols(new PWComplexVersion(new PWSimpleVersion(f[3]), new PWSimpleVersion(f[4])));
                    }
                    else
                    {
                        throw new FormatException("Protocol overview: invalid line: " + line);
                    }
                }
            }
        }

        /// <summary>
        /// A type named relative to Valnelix.IO.Commands, such as V10.PWAckReplyV1_0.
        /// </summary>
        private static Type GetCommandType(string pvName)
        {
            return typeof(ProtocolDefinition).Assembly.GetType("Valnelix.IO.Commands." + pvName, true);
        }

        public string GetCommandNumberFromInterface(Type pvInterface)
        {
            foreach (CommandRow row in _commands)
            {
                if (row.Interface == pvInterface)
                    return row.Code;
            }
            return null;
        }

        /// <summary>
        /// The interface of a code the device sends (a receivable), or null for an unknown code.
        /// </summary>
        public Type GetReceivableInterfaceFromCommandNumber(string pvCode)
        {
            foreach (CommandRow row in _commands)
            {
                if (row.Code == pvCode && row.Interface.Namespace.EndsWith(".Receivable", StringComparison.Ordinal))
                    return row.Interface;
            }
            return null;
        }

        public Type GetCommandImplementation(Type pvInterface, PWModuleInfoResult pvModuleInfo, string pvCode)
        {
            PWSimpleVersion version = pvModuleInfo != null && pvModuleInfo.Version != null ? pvModuleInfo.Version.CommandVersion : new PWSimpleVersion(1, 0);
            return GetCommandImplementation(pvInterface, version, pvCode);
        }

        /// <summary>
        /// The class for the interface (and code, if given) with the highest start version not
        /// above pvVersion. A module older than every implementation gets the oldest one.
        /// </summary>
        public Type GetCommandImplementation(Type pvInterface, PWSimpleVersion pvVersion, string pvCode)
        {
            CommandRow best = null;
            CommandRow oldest = null;
            foreach (CommandRow row in _commands)
            {
                if (row.Interface != pvInterface || row.Implementation == null || (pvCode != null && row.Code != pvCode))
                    continue;
                if (oldest == null || row.FromVersion < oldest.FromVersion)
                    oldest = row;
                if (row.FromVersion <= pvVersion && (best == null || row.FromVersion > best.FromVersion))
                    best = row;
            }
            if (best == null)
                best = oldest;
            return best == null ? null : best.Implementation;
        }

        /// <summary>
        /// The protocol of the firmware: that of the timestamp itself, else of the latest known
        /// firmware before it; null when the type or no earlier firmware is known.
        /// </summary>
        public PWComplexVersion GetFirstProtocolVersionFromTimestamp(PWModuleType pvType, DateTime pvTimestamp)
        {
            Dictionary<DateTime, PWSupportedProtocols> firmwares;
            if (!DeviceToProtocols.TryGetValue(pvType, out firmwares))
                return null;
            DateTime? best = null;
            foreach (DateTime stamp in firmwares.Keys)
            {
                if (stamp <= pvTimestamp && (best == null || stamp > best.Value))
                    best = stamp;
            }
            return best == null ? null : firmwares[best.Value].DefaultVersion;
        }
    }
}
