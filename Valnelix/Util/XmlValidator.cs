using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Valnelix.Util
{
	/// <summary>
	/// Checks XML text against an XSD given as text.
	/// </summary>
	public static class XmlValidator
	{
		/// <summary>
		/// True when xml is well formed and valid against xsd; otherwise message says why.
		/// </summary>
		public static bool Validate(string xml, string xsd, out string message)
		{
			message = "";
			string errors = "";
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.ValidationType = ValidationType.Schema;
				// An element the schema doesn't declare is only a warning: count it too.
				settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
				using (StringReader sr = new StringReader(xsd))
				{
					settings.Schemas.Add(null, XmlReader.Create(sr));
				}
				settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e) { errors += e.Message + "\n"; };
				using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
				{
					while (reader.Read()) { }
				}
			}
			catch (Exception e)
			{
				errors += e.Message;
			}
			message = errors;
			return errors.Length == 0;
		}
	}
}
