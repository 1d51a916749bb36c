// Part of the servers stand-in: the vendor portal (licence validation that always refuses, connection test, update server over a folder of files, upload and crash-report store).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace ServersStandIn
{
	/// <summary>
	/// One URL serves the portal's jobs, told apart by the root element of the posted XML (the
	/// client posts to ValidationUrl, UpdateUrl and UploadUrl, which may all be this server):
	///   ValidationRequest2 (and any other licence request): refused, always, with an Error reply;
	///     the portal signs nothing and knows no licence.
	///   ConnectionTest (POST or GET .../static/ConnectionTest.xml): answered.
	///   UpdateRequest2: an UpdateResponse listing the files of the update folder:
	///     software/*                       files newer than the client's Software/@Version
	///                                      (Type "Software" or "Unknown");
	///     firmware/TYPE[/HWVERSION]/*      images for the nodes of that module type (and hardware
	///                                      version) whose firmware date is older than the image's
	///                                      build time, read from its first four bytes (seconds
	///                                      since 1970 UTC, most significant first);
	///     firmware/readme.rtf              offered with any firmware update
	///                                      (Type "Firmware" or "Unknown").
	///   GET of a file: sent from the update folder.
	///   UploadData2 Type=Request: the portal's last upload and log dates of the appliances and
	///     modules named, from the documents it has kept; Type=Data: kept in KEEP/uploads.
	///   CrashReport: kept in KEEP/crashreports.
	/// Replies carry a Session and an empty Token: they pass the client's schemas, never its token
	/// check.
	/// </summary>
	public class Portal
	{
		private readonly string updateFolder;
		private readonly string uploadFolder;
		private readonly string crashFolder;
		private readonly Dictionary<string, DateTime[]> uploaded = new Dictionary<string, DateTime[]>();
		private int kept;

		public HttpHost Host { get; private set; }

		public Portal(int port, string updateFolder, string keepFolder)
		{
			this.updateFolder = Path.GetFullPath(updateFolder);
			uploadFolder = Path.Combine(keepFolder, "uploads");
			crashFolder = Path.Combine(keepFolder, "crashreports");
			Directory.CreateDirectory(this.updateFolder);
			Directory.CreateDirectory(uploadFolder);
			Directory.CreateDirectory(crashFolder);
			foreach (string file in Directory.GetFiles(uploadFolder, "*.xml"))
			{
				var doc = new XmlDocument();
				try
				{
					doc.Load(file);
					Remember(doc, File.GetLastWriteTime(file));
				}
				catch (Exception)
				{
				}
			}
			Host = new HttpHost("portal", port, Serve);
		}

		private void Serve(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath;
			if (ctx.Request.HttpMethod != "POST")
			{
				if (path.EndsWith("/static/ConnectionTest.xml"))
					ReplyXml(ctx, ConnectionTest());
				else
					SendFile(ctx, path);
				return;
			}

			var request = new XmlDocument();
			request.XmlResolver = null;
			try
			{
				request.LoadXml(HttpHost.ReadBody(ctx));
			}
			catch (Exception)
			{
				ReplyXml(ctx, Error("Request", 3, "The request is not XML."));
				return;
			}
			XmlElement root = request.DocumentElement;
			switch (root.Name)
			{
				case "ConnectionTest":
					ReplyXml(ctx, ConnectionTest());
					break;
				case "UpdateRequest2":
					ReplyXml(ctx, UpdateResponse(root));
					break;
				case "UploadData2":
					ReplyXml(ctx, root.GetAttribute("Type") == "Request" ? UploadDates(root) : KeepUpload(request));
					break;
				case "CrashReport":
					ReplyXml(ctx, KeepCrashReport(request));
					break;
				default:
					// ValidationRequest2 and every other licence request.
					ReplyXml(ctx, Refusal(root));
					break;
			}
		}

		/// <summary>
		/// A licence request is refused: code 1 when it names no licence, 2 when the licence (or
		/// session) it names is not known to this portal, which knows none.
		/// </summary>
		private static XmlDocument Refusal(XmlElement root)
		{
			string licence = Text(root, "LicenseInfo");
			string session = Text(root, "Session");
			if (licence.Length == 0 && session.Length == 0)
				return Error("Validation", 1, "No license given.");
			Program.Log("portal: refused {0} {1} for {2}", root.Name, root.GetAttribute("Type"), licence.Length > 0 ? licence : "session " + session);
			return Error("Validation", 2, "License not known.");
		}

		private static XmlDocument ConnectionTest()
		{
			XmlDocument doc = Reply("ConnectionTest", "");
			doc.DocumentElement.SetAttribute("Version", "1.0");
			return doc;
		}

		private XmlDocument UpdateResponse(XmlElement request)
		{
			XmlDocument doc = Reply("UpdateResponse", Text(request, "Session"));
			XmlElement updates = Add(doc.DocumentElement, "Updates");
			string type = request.GetAttribute("Type");
			if (type != "Firmware")
				AddSoftware(updates, request);
			if (type != "Software")
				AddFirmware(updates, request);
			return doc;
		}

		private void AddSoftware(XmlElement updates, XmlElement request)
		{
			string folder = Path.Combine(updateFolder, "software");
			if (!Directory.Exists(folder))
				return;
			DateTime version;
			XmlElement software = request.SelectSingleNode("Software") as XmlElement;
			if (software == null || !DateTime.TryParse(software.GetAttribute("Version"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out version))
				version = DateTime.MinValue;
			var files = new List<string>(Directory.GetFiles(folder));
			files.Sort(StringComparer.Ordinal);
			XmlElement list = null;
			foreach (string file in files)
			{
				if (File.GetLastWriteTimeUtc(file) <= version)
					continue;
				if (list == null)
					list = Add(updates, "SoftwareUpdate");
				XmlElement elmt = Add(list, "File");
				elmt.SetAttribute("Name", FileUrl(file));
				elmt.SetAttribute("Type", Path.GetExtension(file).TrimStart('.').ToLowerInvariant());
				elmt.SetAttribute("FileSize", new FileInfo(file).Length.ToString());
			}
		}

		private void AddFirmware(XmlElement updates, XmlElement request)
		{
			bool any = false;
			foreach (XmlElement node in request.SelectNodes("Nodes/Node"))
			{
				string mac = node.GetAttribute("MACID");
				string type = node.GetAttribute("Type");
				string hw = node.GetAttribute("HWVersion");
				int itype;
				if (mac.Length == 0 || !int.TryParse(type, out itype))
					continue;
				string image = NewestImage(Path.Combine(updateFolder, "firmware", type, hw));
				if (image == null)
					image = NewestImage(Path.Combine(updateFolder, "firmware", type));
				if (image == null)
					continue;
				string date = ImageTime(image).ToString("yyyy-MM-dd");
				// As the client compares: a node whose firmware date is the image's or later is up
				// to date.
				if (string.CompareOrdinal(node.GetAttribute("FWVersion"), date) >= 0)
					continue;
				XmlElement elmt = Add(updates, "NodeUpdate");
				elmt.SetAttribute("FileName", FileUrl(image));
				elmt.SetAttribute("MACID", mac);
				elmt.SetAttribute("Type", itype.ToString());
				elmt.SetAttribute("HWVersion", hw);
				elmt.SetAttribute("NewFWVersion", date);
				elmt.SetAttribute("FileSize", new FileInfo(image).Length.ToString());
				any = true;
			}
			string readme = Path.Combine(updateFolder, "firmware", "readme.rtf");
			if (any && File.Exists(readme))
				Add(updates, "NodeUpdate").SetAttribute("FileName", FileUrl(readme));
		}

		/// <summary>
		/// The image of a folder with the latest build time, or null.
		/// </summary>
		private static string NewestImage(string folder)
		{
			if (!Directory.Exists(folder))
				return null;
			string newest = null;
			DateTime time = DateTime.MinValue;
			foreach (string file in Directory.GetFiles(folder))
			{
				if (file.ToLowerInvariant().EndsWith("readme.rtf"))
					continue;
				DateTime t = ImageTime(file);
				if (t > time)
				{
					time = t;
					newest = file;
				}
			}
			return newest;
		}

		private static DateTime ImageTime(string file)
		{
			var head = new byte[4];
			using (FileStream fs = File.OpenRead(file))
			{
				if (fs.Read(head, 0, 4) != 4)
					return DateTime.MinValue;
			}
			uint seconds = ((uint)head[0] << 24) | ((uint)head[1] << 16) | ((uint)head[2] << 8) | head[3];
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
		}

		/// <summary>
		/// The path of a file of the update folder as the client appends it to UpdateUrl.
		/// </summary>
		private string FileUrl(string file)
		{
			return Path.GetFullPath(file).Substring(updateFolder.Length).Replace(Path.DirectorySeparatorChar, '/');
		}

		private void SendFile(HttpListenerContext ctx, string path)
		{
			string relative = Uri.UnescapeDataString(path).Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
			string file = Path.GetFullPath(Path.Combine(updateFolder, relative));
			if (!file.StartsWith(updateFolder + Path.DirectorySeparatorChar) || !File.Exists(file))
			{
				HttpHost.Reply(ctx, 404, "text/plain", "Not found.");
				return;
			}
			HttpHost.Reply(ctx, 200, "application/octet-stream", File.ReadAllBytes(file));
		}

		/// <summary>
		/// The dates the portal has for the appliances and modules of an upload request: when
		/// data for each was last uploaded, and the latest log date uploaded for it.
		/// </summary>
		private XmlDocument UploadDates(XmlElement request)
		{
			XmlDocument doc = Reply("UploadResponse", Text(request, "Session"));
			foreach (string list in new string[] { "Appliances/Appliance", "Modules/Module" })
			{
				XmlElement parent = null;
				foreach (XmlElement item in request.SelectNodes(list))
				{
					string uuid = item.GetAttribute("UUID");
					DateTime[] dates;
					lock (uploaded)
					{
						if (!uploaded.TryGetValue(uuid, out dates))
							continue;
					}
					if (parent == null)
						parent = Add(doc.DocumentElement, list.Split('/')[0]);
					XmlElement elmt = Add(parent, item.Name);
					elmt.SetAttribute("UUID", uuid);
					elmt.SetAttribute("LastUploadDate", dates[0].ToString("yyyy-MM-dd HH:mm:ss"));
					elmt.SetAttribute("LastLogDate", dates[1].ToString("yyyy-MM-dd HH:mm:ss"));
				}
			}
			return doc;
		}

		private XmlDocument KeepUpload(XmlDocument upload)
		{
			string file = Keep(uploadFolder, upload);
			Remember(upload, DateTime.Now);
			Program.Log("portal: upload kept in {0}", file);
			return Reply("UploadResponse", Text(upload.DocumentElement, "Session"));
		}

		/// <summary>
		/// Notes the upload date and latest log date of each appliance and module an uploaded
		/// document has log rows for.
		/// </summary>
		private void Remember(XmlDocument upload, DateTime when)
		{
			foreach (XmlElement row in upload.SelectNodes("/UploadData2/LogData/*"))
			{
				string uuid = row.GetAttribute("ApplianceUUID");
				if (uuid.Length == 0)
					uuid = row.GetAttribute("ModuleUUID");
				if (uuid.Length == 0)
					continue;
				DateTime logdate;
				string date = row.HasAttribute("LogDate") ? row.GetAttribute("LogDate") : row.GetAttribute("SwitchOnDate");
				if (!DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out logdate))
					continue;
				lock (uploaded)
				{
					DateTime[] dates;
					if (!uploaded.TryGetValue(uuid, out dates))
						uploaded[uuid] = dates = new DateTime[] { when, logdate };
					if (when > dates[0])
						dates[0] = when;
					if (logdate > dates[1])
						dates[1] = logdate;
				}
			}
		}

		private XmlDocument KeepCrashReport(XmlDocument report)
		{
			string file = Keep(crashFolder, report);
			Program.Log("portal: crash report kept in {0}", file);
			XmlDocument doc = Reply("CrashReportResponse", Text(report.DocumentElement, "Session"));
			Add(doc.DocumentElement, "Report").InnerText = Path.GetFileName(file);
			return doc;
		}

		private string Keep(string folder, XmlDocument doc)
		{
			int n;
			lock (this)
				n = ++kept;
			string file = Path.Combine(folder, string.Format("{0:yyyyMMdd-HHmmss-fff}-{1}-{2}.xml", DateTime.Now, n, doc.DocumentElement.GetAttribute("Type").Length > 0 ? doc.DocumentElement.GetAttribute("Type") : doc.DocumentElement.Name));
			doc.Save(file);
			return file;
		}

		/// <summary>
		/// A reply document: its Date, the session (the client's, or a new one) and an empty
		/// Token, as the portal signs nothing.
		/// </summary>
		private static XmlDocument Reply(string name, string session)
		{
			var doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement root = doc.CreateElement(name);
			doc.AppendChild(root);
			root.SetAttribute("Date", HttpHost.IsoDate(DateTime.Now));
			if (name != "ConnectionTest")
			{
				Add(root, "Session").InnerText = session.Length > 0 ? session : Guid.NewGuid().ToString("N").ToUpperInvariant();
				Add(root, "Token");
			}
			return doc;
		}

		private static XmlDocument Error(string type, int code, string message)
		{
			var doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement root = doc.CreateElement("Error");
			doc.AppendChild(root);
			root.SetAttribute("Type", type);
			Add(root, "Code").InnerText = code.ToString();
			Add(root, "Message").InnerText = message;
			return doc;
		}

		private static XmlElement Add(XmlElement parent, string name)
		{
			XmlElement elmt = parent.OwnerDocument.CreateElement(name);
			parent.AppendChild(elmt);
			return elmt;
		}

		private static string Text(XmlElement parent, string name)
		{
			XmlNode node = parent.SelectSingleNode(name);
			return node == null ? "" : node.InnerText.Trim();
		}

		private static void ReplyXml(HttpListenerContext ctx, XmlDocument doc)
		{
			var settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			using (var ms = new MemoryStream())
			{
				using (XmlWriter w = XmlWriter.Create(ms, settings))
					doc.Save(w);
				HttpHost.Reply(ctx, 200, "text/xml; charset=utf-8", ms.ToArray());
			}
		}
	}
}
