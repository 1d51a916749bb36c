/*
 * Holds application-wide identity strings, file and sub-path names, and companion executable names
 * as static fields. Sub-paths start with a backslash so they can be appended directly to a base
 * folder. The manual paths are composite format strings with two placeholders. Public fields can
 * be reached from other assemblies; the rest are internal.
 */
using System;

namespace Valnelix.Settings {
    public static class Constants 
    {
        public static string  PRODUCTNAME = "EnergyManager";

        public static string BRANDNAME = "Calberix";

        public static string NODATAEMAIL = "nodata@vendor.example";

        public static string COPYRIGHTLINK = "http://www.vendor.example/";
        
        internal static bool LIMITEDTRIAL = false;
        internal static string PRODUCTVERSION = "2.22";
        internal static DateTime PRODUCTBUILDVERSION = new DateTime(2012, 9, 1, 0, 0, 0, System.DateTimeKind.Utc);
        /// <summary>
        /// {0} sits directly before "Manual", so it must end with a separator. In the second
        /// string, {1} is inserted into the PDF file name.
        /// </summary>
        internal static string MANUALPATH = @"{0}Manual\{1}";
        internal static string UPDATEMANUALPATH = @"{0}Manual\Firmware_update_{1}.pdf";
        internal static string DATASUBFOLDER = @"\Calberix\EnergyManager";
        /// <summary>
        /// Database sub-paths come in .mdb and .db3 pairs, each with an empty template.
        /// EMPTYSUBPATH has the same value as the SQLite template.
        /// </summary>
        internal static string DATABASESUBPATH = @"\DB\EnergyManagerData.mdb";
        internal static string SQLITEDATABASESUBPATH = @"\DB\EnergyManagerData.db3";
        internal static string EMPTYDATABASESUBPATH = @"\DB\empty.mdb";
        internal static string EMPTYSQLITEDATABASESUBPATH = @"\DB\empty.db3";
        internal static string EMPTYSUBPATH = @"\DB\empty.db3";
        /// <summary>
        /// Bare executable file names with no folder.
        /// </summary>
        internal static string CONFIGEXE = @"CalberixConfig.exe";
        internal static string UPDATEEXE = @"CalberixUpdate.exe";
        internal static string BACKUPEXE = @"CalberixBackup.exe";
        internal static string METERWIZARDEXE = @"CalberixMeters.exe";
        internal static string UTILEXE = @"LEMUtil.exe";
        internal static string SERVEREXE = @"EnergyManagerServer.exe";
        internal static string MAINEXE = @"EnergyManager.exe";
        internal static string WATCHDOGEXE = @"CalberixWatchDog.exe";
        internal static string REGSUBPATH = @"Calberix EnergyManager";

        /// <summary>
        /// XML file names with no folder.
        /// </summary>
        public static string FEATURESXML = "LicenseFeaturesCalberix.xml";
        public static string CONNECTIONTESTXML = "ConnectionTest.xml";

        public static string SLPMODELNAME = "ipc";
        public static string SLPUSERNAME = "ipcon";
    }
}
