using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Valnelix.Util
{
	/// <summary>
	/// Zip files of one file, with a comment and an optional password (backups, logs).
	/// </summary>
	public static class PWZip
	{
		public delegate void ProgressHandler(int progress, int length, int pct);
		public static event ProgressHandler onProgress;

		private const int BUFFERSIZE = 65536;

		public static string ReadZipComment(string zip)
		{
			try
			{
				using (ZipFile zf = new ZipFile(zip))
				{
					return zf.ZipFileComment;
				}
			}
			catch (ZipException ex)
			{
				throw new PWException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Writes zip holding file under its own name; comment and password may be null.
		/// </summary>
		public static void CreateNewZipFile(string zip, FileInfo file, string comment, string password)
		{
			using (ZipOutputStream zos = new ZipOutputStream(File.Create(zip)))
			using (FileStream fs = file.OpenRead())
			{
				zos.SetLevel(9);
				if (!string.IsNullOrEmpty(password)) zos.Password = password;
				if (comment != null) zos.SetComment(comment);
				ZipEntry entry = new ZipEntry(ZipEntry.CleanName(file.Name));
				entry.DateTime = file.LastWriteTime;
				entry.Size = fs.Length;
				zos.PutNextEntry(entry);
				Copy(fs, zos, fs.Length);
				zos.CloseEntry();
			}
		}

		/// <summary>
		/// Extracts the files of zip into target and returns the path of the last one. Without
		/// useFolderNames the folders stored in the zip are left out.
		/// </summary>
		public static string ExtractZipFile(FileInfo zip, DirectoryInfo target, bool useFolderNames, string password)
		{
			string result = null;
			using (ZipFile zf = new ZipFile(zip.FullName))
			{
				if (!string.IsNullOrEmpty(password)) zf.Password = password;
				foreach (ZipEntry entry in zf)
				{
					if (!entry.IsFile) continue;
					string name = useFolderNames ? entry.Name : Path.GetFileName(entry.Name);
					string path = Path.Combine(target.FullName, name);
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					using (Stream zs = zf.GetInputStream(entry))
					using (FileStream fs = File.Create(path))
					{
						Copy(zs, fs, entry.Size);
					}
					result = path;
				}
			}
			return result;
		}

		private static void Copy(Stream source, Stream target, long length)
		{
			byte[] buffer = new byte[BUFFERSIZE];
			long done = 0;
			int n;
			while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				target.Write(buffer, 0, n);
				done += n;
				if (onProgress != null)
				{
					onProgress((int)done, (int)length, length > 0 ? (int)(done * 100 / length) : 100);
				}
			}
		}
	}
}
