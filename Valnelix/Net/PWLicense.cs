using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Security;
using System.Xml;
using Valnelix.Settings;
using Valnelix.Util;


namespace Valnelix.Net
{
    public class PWLicense
	{
		public delegate bool AddExtraXML(XmlElement parent, PWLicense lic, Object tag);
		public delegate void LicenseUpdateHandler(PWLicense lic);

		public static event LicenseUpdateHandler OnLicenseUpdate;

		/// <summary>
		/// Commas in the class are literal. Whitespace, commas, letters and digits are kept, and
		/// every other character is removed.
		/// </summary>
		private static readonly Regex _nonTokenChars = new Regex(@"[^\s,a-z,A-Z,0-9]*", RegexOptions.Compiled);

		private const int LIC_KEY_SIZE = 29;
		private const int LIC_KEY_SIZE_INCHECKSUM = 25;

		private static string XML_TOKEN_SECRET = "XML_TOKEN_SECRET_PLACEHOLDER";
		internal static string Token
		{
			get
			{
				string sres = "";
				// This takes every other character of the secret, starting with the first.
				for (int i = 0; i < XML_TOKEN_SECRET.Length; i+=2)
				{
					sres += XML_TOKEN_SECRET[i];
				}
				return sres;
			}
		}
		private static string FEATURE_SECRET = "FEATURE_SECRET_PLACEHOLDER";
		internal static string Token2
		{
			get
			{
				string sres = "";
				for (int i = 0; i < FEATURE_SECRET.Length; i+=2)
				{
					sres += FEATURE_SECRET[i];
				}
				return sres;
			}
		}
		private static string LICENSE_SEED_STRING1 = "NRKP4M879WV6QH2FDSXGJT3L15C";
		private static string LICENSE_SEED_STRING2 = "NRKP4M879WV6QH2FDSXGJT3L1C";
		private static string LICENSE_SEED_STRING_EXTENDED = "NRKP4M879WV6QH2FDSXGJT3L1CE";

		private string _key;
        private string _hash;
        private string _uuid;

		[Obsolete("Use PTEContext.SessionId instead")]
        public string session;
        public string version;
        public string language;
        public bool HasInternetConnection;
        public string ErrorType;
        public int ErrorCode;
        public string ErrorMessage;
        public string ValidationUrl;
        public string UpdateUrl;
        public string UploadUrl;
		
		private string _usedUrlToValidate = "";
		private string _lastValidationType = "";
		/// <summary>
		/// This starts an hour back, so the first Validate is never inside the two-minute window.
		/// </summary>
		private DateTime _lastValidation = DateTime.Now.AddHours(-1);

        public PWLicense()
        {
            String key = PWSettings.ApplicationLicense;
            String uuid = PWSettings.ApplicationLicenseUUid;

            // A 64-character setting is taken as a stored hash, and the key is left empty.
            if (key.Length == 64)
            {
                _hash = key;
                _key = "";
            }
            else
            {
                _key = key;
                _hash = Hash(key);
            }

            _uuid = uuid;
            session = "";
            language = PWSettings.Language;
            version = "1.0";
        }

        public static string Hash(string key)
        {
            // Only 29-character keys, dashes included, are hashed. Any other length gives an empty
            // hash.
            if (key.Length != 29)
            {
                return "";
            }
            return PWBin.MD5("xx" + key) + PWBin.MD5(PWBin.Reverse("yy" + key));
        }


		// Calculate checksum, with secret supplied.
		// N.b.! First character of the checksum is the 'middle' character of the seed.
		public static string Sum(string key, string seed)
		{
			return Sum(key, seed, seed);
		}

		public static string Sum(string key, string seed, string extendedseed)
		{
			// Dashes are removed before the length check, so a 29-character key with four dashes
			// leaves 25 characters.
			key = key.Replace("-","");

			if (key.Length != LIC_KEY_SIZE_INCHECKSUM) return "";
			
			int sum =0; int index = 0;
			
			// Only the first 23 characters are summed, so the two trailing checksum characters
			// stay out of their own sum.
			for(int i=0; i < LIC_KEY_SIZE_INCHECKSUM - 2; i++)
			{
				index = extendedseed.IndexOf(key[i]);
				
				// Lookup uses the extended string, while the output characters below come from
				// seed.
				if (index < 0) return ""; // For invalid characters
				
				sum += index;
			}

			int l = seed.Length;
			// The sum of positions is split into quotient and remainder by the seed length. For
			// example, with length 27 and sum 100, c0 is index 3 and c1 is index 19.
			char c0 = seed[(int)Math.Floor(((double)sum/(double)l)) ];
			char c1 = seed[(sum % l)];
			
			return c0.ToString() + c1.ToString();
		}
		
		// Check if license key is valid
		// last two characters of key are checksum.
		public static bool CheckSum(string key)
		{
			if (key.Length < LIC_KEY_SIZE) return false;
			if (!key.StartsWith("LE")) return false;

			// Try seed 1
			string sum = Sum(key, LICENSE_SEED_STRING1); 
			// Substring(27) takes everything from the 28th character on, so only a key of exactly
			// 29 characters can equal the two-character sum.
			if (sum == key.Substring(LIC_KEY_SIZE - 2)) return true;
			
			// Try seed2
			sum = Sum(key, LICENSE_SEED_STRING2, LICENSE_SEED_STRING_EXTENDED); 
			if (sum == key.Substring(LIC_KEY_SIZE - 2)) return true;
			
			return false;
		}

		public static string Tokenize(XmlElement pvRoot, string token)
		{
			string content = pvRoot.Attributes["Date"].Value;

			content += ConcatinateValues(pvRoot);
			// The root must carry a Date attribute, because the indexer yields null without one.
			// The Date and the lengths are wrapped by the token on both sides before hashing.
			content = token + content + token;
			return PWBin.MD5(content);
		}

		public static string Tokenize(XmlElement pvRoot)
		{
			return Tokenize(pvRoot, Token);
		}


        public static string ConcatinateValues(XmlElement pvParent)
        {
            StringBuilder result = new StringBuilder();

            foreach (XmlNode xn in pvParent.ChildNodes)
            {
                switch (xn.NodeType)
                {
                    case XmlNodeType.Element:
                        result.Append(ConcatinateValues((XmlElement)xn));
                        break;

                    case XmlNodeType.CDATA:
                    case XmlNodeType.Text:
						// Text directly inside a Token element is skipped, so a token never covers
						// itself.
						if (pvParent.Name != "Token")
                        {
                            string data = _nonTokenChars.Replace(xn.Value, "");
							if (data.Length > 0)
							{
								// Only the length of each cleaned text node is appended, not its
								// text. For example, "abc-1" becomes "abc1" and contributes "4".
								result.Append(data.Length); //'one 'value' is the right amount of chars (for extra security)
							}
                        }
                        break;

                    default:
                        break;
                }
            }
            return result.ToString();
        }

		public static bool VerifyXML(XmlDocument doc)
		{
			string rootname = doc.DocumentElement.Name ;
			XmlNode tokenNode = doc.SelectSingleNode("/"+rootname+"/Token");

			string newToken = PWLicense.Tokenize(doc.DocumentElement);

			return (newToken == tokenNode.InnerText);
		}

		public string hash
		{
			get {  return _hash; }
		}

		public void FinalizeXML(XmlElement root, string sess, string token)
		{
			language = PWSettings.Language;

			XmlEditor.AddAttribute(root, "Version", version);
			XmlEditor.AddAttribute(root, "Language", language);
			XmlEditor.AddAttribute(root, "Release", PWFormat.ISODateTimeString(PWSettings.ApplicationBuildVersion));
			
			XmlEditor.AddAttribute(root, "Date", PWFormat.ISODateStringTZ(DateTime.Now));
			XmlEditor.AddAttribute(root, "Instance", PWSettings.ApplicationLicenseUUid);
			if (PWSettings.ApplicationBrandName.Length > 0)
			{
				XmlEditor.AddAttribute(root, "Brand", PWSettings.ApplicationBrandName);	
			}

			if (sess == "")
			{
				XmlEditor.AddChildElementTextAtStart(root, "LicenseInfo", _hash);
			}
			else
			{
				XmlEditor.AddChildElementTextAtStart(root, "Session", sess);
			}

			// The token is computed last, after Date and the LicenseInfo or Session text are in
			// place. An existing Token element has its text replaced.
			XmlNode x = root.SelectSingleNode("Token"); // Add token
			if (x != null) 
			{
				x.InnerText = PWLicense.Tokenize(root, token);
			}
			else 
			{
				XmlEditor.AddChildElementText(root, "Token", PWLicense.Tokenize(root, token));
			}
		}

		public void FinalizeXML(XmlElement root)
		{
			FinalizeXML(root, session, Token);
		}

		public void ClearError()
		{
			ErrorType = "";
			ErrorCode = 0;
			ErrorMessage = "";
		}

		static string _lastResponseData = "";
		// Post doc to url.
		// Check XML schema if resultschema != null
		// Check token if result checks out.
		// Check for errors.
		// return result document
		public XmlDocument PostRequest(string url, XmlDocument doc, string resultschema)
		{
			ClearError();
			// The request is stamped with the session from the last successful validation, or with
			// the license hash when there is none.
			FinalizeXML(doc.DocumentElement);

            _lastResponseData = Http.XMLRequest(url, XmlEditor.ToString(doc));
            // An empty reply is treated as no connection.
            if (_lastResponseData == "")
			{
				HasInternetConnection = false;
				ErrorType = "System";
				ErrorCode = -1;
				ErrorMessage = Http.lastException != null ? Http.lastException.Message : "";
				return null;
			}

			HasInternetConnection = true;
			XmlDocument result = new XmlDocument();
			try
			{
				result.LoadXml(_lastResponseData);      
			} 
			catch
			{
				ErrorType = "System";
				ErrorCode = -1;
				ErrorMessage = "Response error";
				
				return null;
			}

			XmlNode errorCode = result.SelectSingleNode("/Error/Code");
			if (errorCode != null)
			{
				ErrorType = result.SelectSingleNode("/Error").Attributes["Type"].InnerText;
				// TryParse sets ErrorCode to 0 when Code is not a number.
				int.TryParse(errorCode.InnerText, out ErrorCode);
				ErrorMessage = result.SelectSingleNode("/Error/Message").InnerText;

				return null;
			}

			// With a null schema, neither the token nor the session is checked.
			if (resultschema == null)
			{
				return result;
			}

			string valMessage;
			if (!XmlValidator.Validate(_lastResponseData, resultschema, out valMessage))
			{
				ErrorType = "System";
				ErrorCode = -1;
				ErrorMessage = "Schema validation failed";
				return null;
			}
			
			if (!PWLicense.VerifyXML(result))
			{
				ErrorType = "System";
				ErrorCode = 98;
				ErrorMessage = "Token error";
				return null;
			}
			
			// This session is sent by FinalizeXML in the next request and enables the two-minute
			// shortcut in Validate.
			session = result.SelectSingleNode(result.DocumentElement.Name + "/Session").InnerText;
			return result;
		}

		// Post an upload document; the reply is checked with the upload response schema.
		public XmlDocument PostRequest(string url, XmlDocument doc)
		{
			return PostRequest(url, doc, UploadResponseSchema);
		}

		// Validates license
		// If session was set (by previous validate request)
		// and the type of validation is the same,
		// it will check if that session is links to the given license.
		// If > two minutes has passed, the validation is refreshes
		public bool Validate(string validationurl)
		{
			return Validate(validationurl, "", null, null);
		}

		// Validates license with given type
		// If session was set (by previous validate request)
		// and the type of validation is the same,
		// it will check if that session is links to the given license.
		// If > two minutes has passed, the validation is refreshes
		// Type: LicenseActivateRequest, ValidationService, Expiry, TryActivate
		public bool Validate(string validationurl, string type)
		{
			return Validate(validationurl, type, null, null);
		}



		public static bool AddFeatureLicense(XmlElement parent, PWLicense lic, object tag)
		{
            // The tag is hashed in the same two-part form as Hash, but with different prefixes.
            string hash = PWBin.MD5("xy" + tag.ToString()) + PWBin.MD5(PWBin.Reverse("yx" + tag.ToString()));
			XmlEditor.AddAttribute(parent, "Feature", "Hash", hash);

			return false;
		}

		public bool RegisterFeature(string feature)
		{
			return Validate(null, "RegisterFeature", new AddExtraXML(AddFeatureLicense), feature);
		}

		// Validates license with given type and with a callback function
		// to add xml content to the request.
		// If session was set (by previous validate request)
		// and the type of validation is the same,
		// it will check if that session is links to the given license.
		// If > two minutes has passed, the validation is refreshes
		// Type: LicenseActivateRequest, ValidationService, Expiry, TryActivate
		public bool Validate(string validationurl, string type, AddExtraXML cb, object tag)
		{
			if (validationurl == null)
			{
				validationurl = ValidationUrl;
			}
			else
			{
				ValidationUrl = validationurl;
				_usedUrlToValidate = ValidationUrl;
			}
			
			// Check if still valid
			if (session != "" && _lastValidationType == type)
			{
				
				if (DateTime.Now.Subtract(_lastValidation).TotalMinutes < 2)
				{
					return true;
				}
			}

			_lastValidationType = type;

			// The session is cleared before posting, so a failed validation leaves none behind.
			session = "";
			
			XmlDocument doc = new XmlDocument();
			
			// Build the request
			doc.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?><ValidationRequest2 Version=""1.0"" Language=""" + language + @"""></ValidationRequest2>");
			if (type != "") 
			{
				XmlEditor.AddAttribute(doc.DocumentElement, "Type", type);
			}

			// The callback runs twice, before and after the Software element is added. A false
			// return stops before any request and clears the error.
			if ((cb != null) && (!cb(doc.DocumentElement, this, tag)))
			{
				ClearError();
				return false;
			}

			XmlElement software = XmlEditor.AddAttribute(doc.DocumentElement, "Software", 
				"Product", PWSettings.ApplicationProductName);
			XmlEditor.AddAttribute(software, "Version", PWFormat.ISOUTCDateString(PWSettings.ApplicationBuildVersion));
			XmlEditor.AddAttribute(software, "Features", PWSettings.ApplicationFeatures);
			XmlEditor.AddAttribute(software, "Instance", PWSettings.ApplicationLicenseUUid);
			
			if ((cb != null) && (!cb(doc.DocumentElement, this, tag)))
			{
				ClearError();
				return false;
			}

			doc = PostRequest(validationurl, doc, XMLSchemas.ValidationService);

			if (doc == null) 
			{
				return false;
			}


			// Int32.Parse throws if either level is missing or not an integer.
			PWSettings.BetaFirmwareLevel = Int32.Parse(doc.SelectSingleNode("/ValidationService/FirmwareLevel").InnerText);
			PWSettings.BetaSoftwareLevel = Int32.Parse(doc.SelectSingleNode("/ValidationService/SoftwareLevel").InnerText);

			string hash = doc.SelectSingleNode("/ValidationService/Hash").InnerText;
			PWSettings.ApplicationFeatures = hash;
			if (OnLicenseUpdate != null)
			{
				OnLicenseUpdate(this);
			}
			
			// Enqueue portal actions
			XmlNodeList actions = doc.SelectNodes("/ValidationService/Actions/Action");
			if (actions != null)
			{
				foreach (XmlNode action in actions)
				{
					PWSettings.EnqueuePortalAction(action.InnerText);
				}
			}

			UpdateUrl = PWSettings.UpdateUrl = doc.SelectSingleNode("/ValidationService/UpdateServer").InnerText;
			UploadUrl = PWSettings.UploadUrl = doc.SelectSingleNode("/ValidationService/UploadServer").InnerText;

			// This is updated only on full success, which restarts the two-minute window.
			_lastValidation = DateTime.Now;
			return true;
		}

        public bool CheckServerConnection()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?><ConnectionTest Version=""1.0"" Language=""" + language + @"""></ConnectionTest>");
			doc = PostRequest(PWSettings.ValidationUrl+"/static/" + Constants.CONNECTIONTESTXML, doc, null);
			return (doc != null);
		}

		public bool GetFeatureNames()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?><FeatureNamesRequest Version=""1.0"" Language=""" + language + @"""></FeatureNamesRequest>");
			doc = PostRequest(PWSettings.ValidationUrl + "/static/" + Constants.FEATURESXML, doc, null);
			if (doc == null) 
			{
				return false;
			}
			PWSettings.ApplicationFeatureNames = doc.OuterXml;
			return true;
		}

		public XmlDocument CheckForUpdates(XmlDocument doc)
		{
			// Validation is repeated against the update server unless the URL last passed to
			// Validate was already that server.
			if (_usedUrlToValidate != UpdateUrl && !this.Validate(UpdateUrl))
			{
				return null;
			}

			doc = PostRequest(UpdateUrl, doc, XMLSchemas.UpdateResponse);
			if (doc == null) 
			{
				return null;
			}

			return doc;
		}

		public bool Register(string validationurl, AddExtraXML cb, string type)
		{
			ClearError();
			Validate(validationurl, type, cb, null);
			// The outcome is judged only by ErrorCode, which is cleared first.
			return ErrorCode == 0;
		}

		public void SendCrashReport(string reporturl, Exception e)
		{
			// Any failure while building or sending the report is swallowed.
			try
			{
				// Build the request
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?><CrashReport Version=""1.0"" Language=""" + PWSettings.Language + @"""></CrashReport>");

				AddSystemInfo(doc.DocumentElement);
				
				XmlElement application = XmlEditor.AddChildElement(doc.DocumentElement, "Application");
				XmlEditor.AddAttribute(application, "Version", PWFormat.ISOUTCDateString(PWSettings.ApplicationBuildDateUTC));
				XmlEditor.AddChildElementData(application, "File", Assembly.GetEntryAssembly().Location);
				
				XmlEditor.AddChildElementData(application, "Message", e.Message);
				XmlEditor.AddChildElementData(application, "Source", e.Source);
				XmlEditor.AddChildElementData(application, "Trace", e.StackTrace);

				PostRequest(reporturl, doc, "");
			}
			catch
			{
			}
		}

		public XmlElement AddSystemInfo(XmlElement root)
		{
			// Add system info
			XmlElement systemInfoElement = XmlEditor.AddChildElement(root, "SystemInfo");
			
			XmlElement osVersion = XmlEditor.AddChildElement(systemInfoElement, "OSVersion");
			XmlEditor.AddAttribute(osVersion, "Text", Environment.OSVersion.ToString());
			XmlEditor.AddAttribute(osVersion, "Platform", "Text", Environment.OSVersion.Platform.ToString());
			XmlEditor.AddAttribute(osVersion, "Version", "Text", Environment.OSVersion.Version.Major.ToString()+"."+Environment.OSVersion.Version.Minor.ToString());
			XmlEditor.AddAttribute(osVersion, "Subversion", "Text", Environment.OSVersion.Version.Build.ToString() );

			return systemInfoElement;
		}

        #region ValidateUpload
		public bool ValidateUpload(XmlDocument doc)
		{
			FinalizeXML(doc.DocumentElement);
			string responseMessage;

			bool response;
            response = XmlValidator.Validate(doc.OuterXml, XMLSchemas.UploadData, out responseMessage);
			return response;
		}

		public string UploadResponseSchema
		{
			get { return XMLSchemas.UploadResponse; }
		}
        #endregion
	}
}
