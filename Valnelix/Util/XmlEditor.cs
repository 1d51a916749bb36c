using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Valnelix.Util
{
	/// <summary>
	/// Small helpers to build XML documents element by element.
	/// </summary>
	public static class XmlEditor
	{
		public static void AddAttribute(XmlElement elmt, string name, string value)
		{
			elmt.SetAttribute(name, value);
		}

		/// <summary>
		/// Adds a child element named child with one attribute and returns the child.
		/// </summary>
		public static XmlElement AddAttribute(XmlElement elmt, string child, string name, string value)
		{
			XmlElement c = AddChildElement(elmt, child);
			c.SetAttribute(name, value);
			return c;
		}

		/// <summary>
		/// Creates an element in the document of parent without adding it.
		/// </summary>
		public static XmlElement CreateChildElement(XmlElement parent, string name)
		{
			return parent.OwnerDocument.CreateElement(name);
		}

		public static XmlElement AddChildElement(XmlElement parent, string name)
		{
			return (XmlElement)parent.AppendChild(CreateChildElement(parent, name));
		}

		public static XmlElement AddChildElement(XmlElement parent, XmlElement child)
		{
			return (XmlElement)parent.AppendChild(child);
		}

		public static XmlElement AddChildElementText(XmlElement parent, string name, string text)
		{
			XmlElement c = AddChildElement(parent, name);
			c.InnerText = text ?? "";
			return c;
		}

		public static XmlElement AddChildElementTextAtStart(XmlElement parent, string name, string text)
		{
			XmlElement c = CreateChildElement(parent, name);
			c.InnerText = text ?? "";
			return (XmlElement)parent.PrependChild(c);
		}

		public static XmlElement AddChildElementData(XmlElement parent, string name, string data)
		{
			XmlElement c = AddChildElement(parent, name);
			c.AppendChild(parent.OwnerDocument.CreateCDataSection(data ?? ""));
			return c;
		}

		/// <summary>
		/// One element per row under a new element listName; see AddXmlRow.
		/// </summary>
		public static XmlElement AddXmlList(XmlElement parent, string listName, string itemName, List<Hashtable> rows, List<string> columns)
		{
			XmlElement list = AddChildElement(parent, listName);
			foreach (Hashtable row in rows)
			{
				AddXmlRow(list, itemName, row, columns);
			}
			return list;
		}

		/// <summary>
		/// An element name with one attribute per column; dates are written as ISO dates, missing
		/// values are left out.
		/// </summary>
		public static XmlElement AddXmlRow(XmlElement parent, string name, Hashtable row, List<string> columns)
		{
			XmlElement elmt = AddChildElement(parent, name);
			foreach (string col in columns)
			{
				object val = row[col];
				if (val == null || val is DBNull) continue;
				if (val is DateTime)
					elmt.SetAttribute(col, PWFormat.ISODateTimeString((DateTime)val));
				else
					elmt.SetAttribute(col, Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture));
			}
			return elmt;
		}

		/// <summary>
		/// The document as UTF-8 text with its declaration.
		/// </summary>
		public static string ToString(XmlDocument doc)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Encoding = new UTF8Encoding(false);
				using (XmlWriter w = XmlWriter.Create(ms, settings))
				{
					doc.Save(w);
				}
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}
	}
}
