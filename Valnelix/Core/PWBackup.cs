/*
 * Creates and restores password-protected zip backups of the database file. SaveBackup compresses
 * on a background thread that shares static fields (_infile, _outfile, _errmessage, _zipThread)
 * with its callers, so a new call aborts a backup still running, and LastError holds the outcome
 * once the thread ends. The zip comment written by CreateBackupComment holds a description line, a
 * separator, an 8-hex-digit checksum field and the 8-hex-digit database version timestamp.
 * CheckBackup reads that timestamp back and rejects backups from a newer database version.
 * RestoreBackup derives the zip password from the same timestamp and retries with the older
 * XOR-based password form if extraction fails.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core
{
    public class PWBackup
    {
        public static string SYTERIO_FILE_DESCRIPTION;
        public static string SYTERIO_FILE_EXTENTION = ".lemn";

        /// <summary>
        /// PWZip reports (progress, length, pct); PWZip_onProgress swaps the first two before
        /// raising this event, and the calls shown ignore the returned bool.
        /// </summary>
        public delegate bool ProgressHandler(int length, int progress, int pct);
        public static event ProgressHandler onProgress;

        /// <summary>
        /// When true, compressThread flushes the data source and zips a temporary copy instead of
        /// the live file; only CopyAndSaveBackup sets it.
        /// </summary>
        private static bool _copyFirst = false;

        public static void Init()
        {
            SYTERIO_FILE_DESCRIPTION = PWTranslate.T("{Valnelix Source - Backup File}");
        }

        /// <summary>
        /// Password is "L", the hex form of the timestamp's Unix seconds, then "G"; RestoreBackup
        /// rebuilds the same string from the 8 hex characters that CheckBackup returns.
        /// </summary>
        internal static string CreatePass(DateTime timestamp)
        {
            return "L" + PWBin.UInt32ToHexString((uint)PWFormat.UtcDateTimeToUnixDateSeconds(timestamp)) + "G";
        }

        /// <summary>
        /// Older password form: the Unix seconds XORed with a fixed mask before hex encoding;
        /// RestoreBackup uses it only after the current form fails.
        /// </summary>
        internal static string CreateOldPass(DateTime timestamp)
        {
            return PWBin.UInt32ToHexString((uint)(unchecked((int)0x87654321) ^ PWFormat.UtcDateTimeToUnixDateSeconds(timestamp)));
        }

        internal static string CreateBackupComment()
        {
            // Refreshes the translated description so the comment uses the current language.
            Init();
            string comment = string.Format("{0}: {1:yyyy.MM.dd_HHmm}", SYTERIO_FILE_DESCRIPTION, DateTime.Now);
            // CheckBackup searches for this exact separator and parses everything after it by
            // fixed offsets, so the fields below must keep their order and 8-character width.
            comment += "\n\r\n\r";  // Skip 2 lines
            // Fixed value; CheckBackup reads it into versionsum but does not compare it.
            comment += PWBin.UInt32ToHexString(1);   // Version Checksum
            // Same source as CreatePass in compressThread, so the stored timestamp always matches
            // the password used.
            comment += PWBin.UInt32ToHexString((uint)PWFormat.UtcDateTimeToUnixDateSeconds(PWSettings.DatabaseVersion));
            return comment;
        }

        internal static string CheckBackup(string plufilename)
        {
            if (!File.Exists(plufilename))
            {
                throw new PWException(PWTranslate.T("{The file is not a valid Valnelix Source backup file}"));
            }
            string comment = PWZip.ReadZipComment(plufilename);
            // Files without the separator, such as zips made by other tools, are rejected here.
            if (comment.IndexOf("\n\r\n\r") < 0)
            {
                throw new PWException(PWTranslate.T("{The file is not a valid Valnelix Source backup file}"));
            }
            // Skips the 4-character separator; a comment with fewer than 16 characters after it
            // makes Substring throw ArgumentOutOfRangeException instead of PWException.
            comment = comment.Substring(comment.IndexOf("\n\r\n\r") + 4);
            UInt32 versionsum = PWBin.HexStringToUInt32(comment.Substring(0, 8));
            string timestamp = comment.Substring(8, 8);

            DateTime dbts = PWBin.HexStringToTimeStampDateTime(timestamp).Value;
            // Rejects only backups whose timestamp is later than the installed database version;
            // equal or older timestamps pass.
            if (PWSettings.DatabaseVersion.CompareTo(dbts) < 0)
            {
                throw new PWException(PWTranslate.T("{The backup was created with a newer version than the installed version of Valnelix Source.}"));
            }
            // Returns the raw 8 hex characters, not the parsed date, so RestoreBackup can build
            // "L" + ts + "G" without re-encoding.
            return timestamp;
        }

        public static string CreateFilename(string name)
        {
            // Uses local time, giving for example a name "home" followed by _yyyyMMdd_HHmm and the
            // ".lemn" extension.
            return string.Format("{0}_{1:yyyyMMdd_HHmm}{2}", name, DateTime.Now, SYTERIO_FILE_EXTENTION);
        }

        public static string CreateFilename()
        {
            return string.Format("{0:yyyyMMdd_HHmm}{1}", DateTime.Now, SYTERIO_FILE_EXTENTION);
        }

        private static string _infile;
        private static string _outfile;
        private static string _errmessage;
        private static Thread _zipThread;

        /// <summary>
        /// Runs on the thread started by SaveBackup and reads the shared _infile/_outfile; the
        /// progress bridge is hooked only when someone listens, and is unhooked in finally.
        /// </summary>
        private static void compressThread()
        {
            _errmessage = "";
            if (onProgress != null)
            {
                PWZip.onProgress += PWZip_onProgress;
            }

            try
            {
                if (_copyFirst)
                {
                    string tmpfile = PWApplication.Paths.TempPathName;

                    // Flushes pending writes and pauses two seconds before copying, so the copy
                    // includes data written just before the backup.
                    PWDBObject.FlushDataSource();
                    Thread.Sleep(2000);

                    PWFile.Copy(_infile, tmpfile);

                    // From here the zip is built from the temporary copy, not from the file passed
                    // in.
                    _infile = tmpfile;
                }
                // as password use the dbversion
                // version of datbase is checked using the time the database was upgraded.
                string password = CreatePass(PWSettings.DatabaseVersion);
                PWZip.CreateNewZipFile(_outfile, new FileInfo(_infile), CreateBackupComment(), password);
            }
            catch (ThreadAbortException)
            {
                // CancelBackup and a new SaveBackup both abort this thread; LastError then reads
                // "aborted".
                _errmessage = "aborted";
            }
            catch (Exception err)
            {
                _errmessage = err.Message;
            }
            finally
            {
                if (onProgress != null)
                {
                    PWZip.onProgress -= PWZip_onProgress;
                    // Sends a final 100% callback after success, error or abort alike, so a
                    // listener must check LastError to know the result.
                    onProgress(0, 0, 100);
                }
            }
        }

        /// <summary>
        /// Reset to "" at the start of each run; empty after a successful backup.
        /// </summary>
        public static string LastError
        {
            get { return _errmessage; }
        }

        public static void CancelBackup()
        {
            if (_zipThread != null && _zipThread.IsAlive)
            {
                _zipThread.Abort();
            }
        }

        public static Thread CopyAndSaveBackup(string dbfilename, string plufilename)
        {
            _copyFirst = true;
            return SaveBackup(dbfilename, plufilename);
        }

        public static Thread SaveBackup(string dbfilename, string plufilename)
        {
            // Since all runs share the static fields, an older thread is aborted before
            // _infile/_outfile are overwritten for the new one.
            if (_zipThread != null && _zipThread.IsAlive)
            {
                _zipThread.Abort();
            }
            _infile = dbfilename;
            _outfile = plufilename;
            _zipThread = new Thread(compressThread);
            // Background so an unfinished backup does not keep the process alive on exit.
            _zipThread.IsBackground = true;
            _zipThread.Start();

            return _zipThread;
        }

        public static void SaveBackupAndWait(string dbfilename, string plufilename)
        {
            SaveBackup(dbfilename, plufilename);

            // Blocks the caller, polling every 100 ms until the compression thread ends; check
            // LastError afterwards.
            while (_zipThread != null && _zipThread.IsAlive)
            {
                Thread.Sleep(100);
            }
        }

        private static void PWZip_onProgress(int progress, int length, int pct)
        {
            if (onProgress != null)
            {
                onProgress(length, progress, pct);
            }
        }

        /// <summary>
        /// Validates the file, deletes any existing database file, extracts into that file's
        /// directory and renames the extracted file to dbfilename if its path differs; returns
        /// dbfilename.
        /// </summary>
        public static string RestoreBackup(string plufilename, string dbfilename)
        {
            // restore
            string ts = CheckBackup(plufilename);

            string password = "L" + ts + "G";

            FileInfo runfi = new FileInfo(dbfilename);
            if (runfi.Exists)
            {
                // Clears attributes such as read-only first, since Delete would otherwise fail on
                // them.
                runfi.Attributes = FileAttributes.Normal;
                runfi.Delete();
            }

            System.IO.FileInfo runFile = new FileInfo(dbfilename);

            string fn;
            try
            {
                fn = PWZip.ExtractZipFile(new FileInfo(plufilename), runFile.Directory, false, password);
            }
            catch(Exception )
            {
                DateTime dbts = PWBin.HexStringToTimeStampDateTime(ts).Value;
                password = CreateOldPass(dbts);
                fn = PWZip.ExtractZipFile(new FileInfo(plufilename), runFile.Directory, false, password);
            }
            if (fn != null && fn != dbfilename)
            {
                File.Move(fn, dbfilename);
            }
            return dbfilename;
        }
    }
}
