using System;
using System.IO;
using System.Reflection;
using Valnelix.Settings;
using Valnelix.Tests.Core;

namespace Valnelix.Tests.Meters
{
    /// <summary>
    /// A new database in a temp folder that is also the meter wizard's settings folder, holding
    /// the meter type of the Modbus stand-in as ModbusConfig.xml.
    /// </summary>
    internal sealed class MeterFolder : IDisposable
    {
        public const string StandInTypeGuid = "3f1c2a9e-6b7d-4e51-9a0c-5d2e8b7f4a10";
        public const string StandInTypeName = "StandIn-Meter";

        public readonly CoreFolder Folder = new CoreFolder();

        public MeterFolder()
        {
            Folder.OpenNewDatabase("EnergyManagerData.db3");
            PWSettings.ModBusConfigFolder = Folder.Dir;
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInMeterType.xml"), Folder.File("ModbusConfig.xml"));
        }

        public void Dispose()
        {
            Folder.Dispose();
            // Back to its default, the database folder.
            typeof(PWSettings).GetField("_ModBusConfigFolder", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
