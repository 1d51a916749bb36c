using System;

namespace Valnelix.Net
{
	/// <summary>
	/// The XSDs the replies and uploads of the portal are checked with (XmlValidator). Each names
	/// the elements the code reads; attributes are free.
	/// </summary>
	public class XMLSchemas
	{
		private const string Head = @"<?xml version=""1.0"" encoding=""utf-8""?><xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"" elementFormDefault=""qualified"">";
		private const string Tail = @"</xs:schema>";
		// The token of a reply is made with its Date.
		private const string DateAttribute = @"<xs:attribute name=""Date"" type=""xs:string"" use=""required""/><xs:anyAttribute processContents=""skip""/>";
		private const string Any = @"<xs:complexType mixed=""true""><xs:sequence><xs:any minOccurs=""0"" maxOccurs=""unbounded"" processContents=""skip""/></xs:sequence><xs:anyAttribute processContents=""skip""/></xs:complexType>";

		/// <summary>
		/// Reply to ValidationRequest2: session, levels, feature hash, servers and token.
		/// </summary>
		public static string ValidationService
		{
			get
			{
				return Head + @"<xs:element name=""ValidationService""><xs:complexType><xs:all>"
					+ @"<xs:element name=""Session"" type=""xs:string""/>"
					+ @"<xs:element name=""LicenseInfo"" type=""xs:string"" minOccurs=""0""/>"
					+ @"<xs:element name=""FirmwareLevel"" type=""xs:int""/>"
					+ @"<xs:element name=""SoftwareLevel"" type=""xs:int""/>"
					+ @"<xs:element name=""Hash"" type=""xs:string""/>"
					+ @"<xs:element name=""Actions"" minOccurs=""0""><xs:complexType><xs:sequence><xs:element name=""Action"" type=""xs:string"" minOccurs=""0"" maxOccurs=""unbounded""/></xs:sequence></xs:complexType></xs:element>"
					+ @"<xs:element name=""UpdateServer"" type=""xs:string""/>"
					+ @"<xs:element name=""UploadServer"" type=""xs:string""/>"
					+ @"<xs:element name=""Token"" type=""xs:string""/>"
					+ @"</xs:all>" + DateAttribute + "</xs:complexType></xs:element>" + Tail;
			}
		}

		/// <summary>
		/// Reply to an update check: session, the Updates list and token.
		/// </summary>
		public static string UpdateResponse
		{
			get
			{
				return Head + @"<xs:element name=""UpdateResponse""><xs:complexType><xs:all>"
					+ @"<xs:element name=""Session"" type=""xs:string""/>"
					+ @"<xs:element name=""Updates"">" + Any + "</xs:element>"
					+ @"<xs:element name=""Token"" type=""xs:string""/>"
					+ @"</xs:all>" + DateAttribute + "</xs:complexType></xs:element>" + Tail;
			}
		}

		/// <summary>
		/// The upload document (UploadData2) as PWPortal builds it.
		/// </summary>
		public static string UploadData
		{
			get { return Head + @"<xs:element name=""UploadData2"">" + Any + "</xs:element>" + Tail; }
		}

		/// <summary>
		/// Reply to an upload: session, the dates of the appliances and modules the portal has,
		/// and token.
		/// </summary>
		public static string UploadResponse
		{
			get
			{
				return Head + @"<xs:element name=""UploadResponse""><xs:complexType><xs:all>"
					+ @"<xs:element name=""Session"" type=""xs:string""/>"
					+ @"<xs:element name=""Appliances"" minOccurs=""0"">" + Any + "</xs:element>"
					+ @"<xs:element name=""Modules"" minOccurs=""0"">" + Any + "</xs:element>"
					+ @"<xs:element name=""Token"" type=""xs:string""/>"
					+ @"</xs:all>" + DateAttribute + "</xs:complexType></xs:element>" + Tail;
			}
		}
	}
}
