/*
 * Drives an import: it chooses files by a filename regex, finds the first content regex that
 * matches each file's text, and passes every match of that regex to the configured importer,
 * summing the counts it returns. Deserialize builds the fetcher with XmlSerializer and then builds
 * the importer from the raw Importer element. Fetch opens the importer, walks a single file or a
 * directory, and closes the importer in a finally block even when an import throws. Before a
 * stream is read, a licence check rejects an expired trial or an unknown serial.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;

namespace RegexImporter.Common
{
	[XmlTypeAttribute("RegexImporter")]	
	public class RegexFetcher
	{
		//expired|registred|trial|wrong
		internal enum LicenceCheckResult
		{
			Registred = 0,
			Trial		= 1,
			Expired	= 2,
			WrongSerial	= 3
		};


		RegexExtent fileRegex;

		RegexesCollection regexes = new RegexesCollection();

		IImporter importer;

		XmlNode _importerNode;

		/// <summary>
		/// Holds the serial as set; the SerialNumber getter returns a status word instead of this
		/// string.
		/// </summary>
		string serialNumber = "trial";

		/// <summary>
		/// The serial "trial" is compared against a fixed expiry to give Trial or Expired. Any
		/// other serial is MD5-hashed over its ASCII bytes, Base64-encoded and looked up in
		/// HashedKeys, and a digest not in the list gives WrongSerial.
		/// </summary>
		private LicenceCheckResult CheckLicence()
		{
			string serialNumber = this.serialNumber;
			DateTime expirationDate = new DateTime(2006, 7, 30);
			
			if (serialNumber == "trial")
			{
				if (DateTime.Now > expirationDate)
				{
					return LicenceCheckResult.Expired;
				}
				else
				{
					return LicenceCheckResult.Trial;
				}
			}
			else
			{
				MD5 md5 = new MD5CryptoServiceProvider();
				md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(serialNumber));
				string hash = Convert.ToBase64String(md5.Hash);
				if (Array.IndexOf(HashedKeys, hash) == -1)
				{
					return LicenceCheckResult.WrongSerial;
				}
				return LicenceCheckResult.Registred;
			}
		}

		/// <summary>
		/// CheckLicence compares the digest of a supplied serial against these Base64 strings.
		/// </summary>
		static string[] HashedKeys = new string[] 
		{
			"c/+wgWud03a2zBlVbJgFNg=="
			,"jRXuwIzMvDRHF+Zq53oKiA=="
			,"+EIxRN/7eyZdeaNAgcow4Q=="
			,"ONqPz8zdKeyXrPDDvEa0vA=="
			,"De9/wpRkB6i81cJFrzWwkg=="
			,"OizvKvtF+956OulB/mvyjA=="
			,"b8H5j2iiyng+L67nCS2+zQ=="
			,"7mL/fuyqKt1UaYMQ7a2vnQ=="
			,"e4OyprApq/tdI7mqeRfIMQ=="
			,"ajbY2iEN2SR5Up12aOaNoQ=="
			,"/8vqIXC9aOZWC5RYQBYZ0w=="
			,"0QL43VA7FKve86zoWG25og=="
			,"NkcURzO8qUaI2iFtHspX2Q=="
			,"40URzyI9pzkVjEq5Flle1g=="
			,"Q1QebMbO/C0c/geMCce6RA=="
			,"AWh+vcmIlH40NXxRLkMILg=="
			,"ox//nrGS/TOCdlsEm6RY8A=="
			,"H0CmHrPRB6gh+gj3mKfWjw=="
			,"0OZLO58yN0fByjLMakMpHw=="
			,"pIKx49qgycXUczA5FDpCIA=="
			,"Bydbsrl1X0eZEIwFPIsvtw=="
			,"16Cjn2IX9xAHtl++2EPUDA=="
			,"Iz9ogl5/Czrptr5O5iNdUg=="
			,"3qM+GGMRsGmX6RENXO5ArA=="
			,"m+V5O/pRR9IxUQmvQuvhVA=="
			,"E0zI8pQnH1UajI24bFKrWw=="
			,"I+tasSL5/fudxmwqGNFwGg=="
			,"DZhvWQPRvgmuM2jB2WQRfg=="
			,"WMW32931R3J90Zc3/2Y1cw=="
			,"slujTy+uKZGClpmwVK6YlA=="
			,"zl0U5itFd8+pkUkHcI5F4Q=="
			,"rE7AEtSByEmu7hCXr/860A=="
			,"G9cCRs1dAOvEdCmULjw7vQ=="
			,"TIoCvtFKHITtLkLXaE548A=="
			,"DIx+r3jlzKIdYbKpSaLdAA=="
			,"/165RtmQuzpJ+aI8GoRiEA=="
			,"NjGhic9Y1baAtTDQLUedLg=="
			,"P/D0u+fC12DDuSendSzfdA=="
			,"tInkFkgS6a+rh2X1vb81hw=="
			,"h61K7qZJ7O6/rmzZRW3glQ=="
			,"p9BTzU+++mnwamld0uIIOg=="
			,"J/lgsuB0Xn8QvVDNgpO8YQ=="
			,"DBVcs5Z74LX1JztmrQWWKg=="
			,"ruINPkLATegDc0SoJR6QWw=="
			,"hUullkf5KRVD7PNGTWgVLw=="
			,"qMslj91VuMTmKOzcAJ73jg=="
			,"XWbme9DE0zoL3cOQDPde6A=="
			,"8fi5UCzR0oPGfcg0SVJdcA=="
			,"IaxKcHi/m6mNtHFd6OX4zw=="
			,"Yl8FLof+pNzfF+QsHdXG3w=="
			,"Pc18yB13xYKzlqA6ZXytvg=="
			,"8F6UmDCU0iaXvWXufaT2eg=="
			,"x53NGFHGveNs5lUsnmEP/w=="
			,"KjSAOsGHt3eEAjWKSyPyzA=="
			,"GO3E2PsxEvmXL9xrxrSv3g=="
			,"D0+IPcZVM1sFXXqwMJRbeg=="
			,"pN98SOcdQ6JN6jG6GODK5w=="
			,"5ujnD/2IIZNoXtk1xhCjVA=="
			,"Yl+sv1NxP0IXqNSQ05JQ5g=="
			,"RXb3Hme5/ARIbqJDj/RB1Q=="
			,"atkovhNu/mevpw+fi6q/7Q=="
			,"8Q1Xa5x86VN+8wkG8GwVIw=="
			,"Nwh6+AMMZQCkYPBXHyJvAQ=="
			,"t/Re+n4iSmd7tHGlurSVzg=="
			,"PB6mLvXSoK9/XDmJSvGyig=="
			,"t80tUp+PxxnxOOFnQNNrcQ=="
			,"xb4wFdJXK6ztQSiRXUgYJA=="
			,"SMW7qllQQFL6dut0s6q21A=="        
			,"idLHtJHco3FHNoJiNYUOvA=="
			,"ZEFw20DiruXCWX+vzhF6Ng=="
			,"F8ZIhK41BJj587Jz2DR9zg=="
			,"sXhtGLcoHePvNGBls4kuaQ=="
			,"49z8rHmuaqXGrb0SkbUYZQ=="
			,"hgZIa4e3+FBtMX+gum2WWw=="
			,"sMk+mIY+AW05DTRFSSrIQA=="
			,"tvbMi8loCLytQjq3/MR1yA=="
			,"Gml01HrkMsT1Fy3LGRhQ9A=="
			,"g94XgJT4DDnvDI+SJjeP6w=="
			,"VnzlgVuWKNn+8cAJfcFHfA=="
			,"p4X5MBdCcoQcyoPbTmXDzg=="
			,"6hkzqLsNWOdMJCCOAf0BwQ=="
			,"5kAUg5r3sH+EL0kXcfW3YA=="
			,"rcwvs8gBAaie+CYdH6TLyw=="
			,"3mllOko0rhHBpWSAvrophw=="
			,"PuRuiETbev9WZYVLuSZcIA=="
			,"/0FfaxFpweSiKKzrXy1xtg=="
			,"EOzH5Ze/vAMun2QWOiZ2hQ=="
			,"W3bR5F7q3Bj+4g43Rh+HUA=="
			,"B7oJ7sn7a1dawbk/pzDzOg=="
			,"rqPv8xwMt/HnLnvuY/AjhQ=="
			,"fIEETN9v8JErrBiz323M7g=="
			,"k1hRSoyzqE7pJ8JN1YFEBA=="
			,"XhUg1F6fH9yWN5KnF0jujQ=="
			,"Om9VVODEcYzcIRWaCPV9vg=="
			,"41XxKUB/L7WLytOLQXtyTA=="
			,"r1Pivp67U0I7R1ATy1nkeQ=="
			,"FcgYJpm+QNDI2YL0pPsNUQ=="
			,"dTgsJZ7YZvWtL7QsA5lU8g=="			
			,"X0c/23Y2HP/dLADg7NiqRw=="	
			,"m56yOX1dCCOPWTWifqYRjg=="
		};

		/// <summary>
		/// The getter returns the licence status, not the serial: "trial", "expired", "registred",
		/// or "unregistred" for WrongSerial. With DefaultValue("trial"), XmlSerializer leaves the
		/// element out while the status reads "trial"; the setter stores "trial" in place of null.
		/// </summary>
		[XmlElementAttribute("SerialNumber")]
		[DefaultValue("trial")]
		public string SerialNumber
		{
			get
			{
				switch(CheckLicence())
				{
					case LicenceCheckResult.Expired:
						return "expired";
					case LicenceCheckResult.Registred:
						return "registred";
					case LicenceCheckResult.Trial:
						return "trial";
					default:
						return "unregistred";
				}
			}
			set 
			{
				if(value == null)
					serialNumber = "trial";
				else 
				{
					serialNumber = value;
				}
			}
		}

		[XmlElementAttribute("FileRegex")]
		public RegexExtent FileRegex
		{
			get {return fileRegex;}
			set {fileRegex = value;}
		}

		[XmlArrayAttribute("Regexes")]
		public RegexesCollection ContentRegexes
		{
			get {return regexes;}
			set {regexes = value;}
		}

		[XmlAnyElement("Importer")]
		public XmlNode importerNode
		{
			get
			{
				return _importerNode;
			}
			set
			{
				_importerNode = value;
			}
		}

		[XmlIgnoreAttribute()]
		public IImporter Importer
		{
			get {return importer;}
			set {importer = value;}
		}

		public RegexFetcher() 
		{
			// The default pattern ".*" accepts every filename.
			fileRegex = new RegexExtent (".*", ""); 
		}

		/// <summary>
		/// fm is the filename match; it is passed unchanged to each Import call.
		/// </summary>
		public int Fetch(Stream s, Match fm)
		{
			this.Importer.Open();
			try
			{
				return this.fetchImpl(s, fm);
			}
			finally
			{
				this.Importer.Close();
			}
		}

		public int Fetch(string filename, bool recursive)
		{
			this.Importer.Open();
			try
			{
				return fetchImpl(filename, recursive);
			}
			finally
			{
				this.Importer.Close();
			}
		}

		/// <summary>
		/// Expired and WrongSerial throw before anything is read, while Trial and Registred
		/// proceed; the stream is then read fully into memory.
		/// </summary>
		int fetchImpl(Stream s, Match fm)
		{
			switch (this.CheckLicence())
			{
				case LicenceCheckResult.Expired:
				case LicenceCheckResult.WrongSerial:
					throw new Exception("You must register RegexImporter library!");
			}

			StreamReader sr = new StreamReader(s);

			string content = sr.ReadToEnd();
			
			int ret = 0;

			// j counts the regexes tried, so once one matches, regexes[j-1] is that regex. For
			// example, with regexes A, B and C, if A fails and B matches, then j is 2, B's matches
			// are imported, and C is never tried; with no regexes the result is 0.
			int j = 0, contPatSize = this.regexes.Count;
			Match m;

			if(contPatSize > 0)
				m = this.regexes[j++].Match(content);
			else
				return 0;

			while(!m.Success && j < contPatSize)
				m = this.regexes[j++].Match(content);

			if(j == contPatSize && !m.Success)
				return 0;
			
			// Every later match of that one regex is imported too, through NextMatch.
			while (m.Success) 
			{
				ret += this.importer.Import(this.regexes[j-1], this.fileRegex, m, fm);
				m = m.NextMatch();
			}
			
			return ret;
		}

		int fetchImpl(string filename, bool recursive)
		{
			int ret = 0;

			// A path that is a file is imported only if FileRegex matches the full path string; a
			// file that does not match adds 0 and raises no error.
			if (File.Exists(filename)) 
			{
				if (this.FileRegex.IsMatch(filename)) 
					using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))	
						ret += this.fetchImpl(fs, this.FileRegex.Match(filename));
			}
			else 
			{	
				// Any other path is treated as a directory; a path that does not exist makes
				// GetFileSystemInfos throw DirectoryNotFoundException.
				DirectoryInfo di = new DirectoryInfo(filename);
				FileSystemInfo[] fiSubDirs;
			    
				fiSubDirs = di.GetFileSystemInfos();
			    
				// Files are always visited, while subdirectories are entered only when recursive
				// is true.
				foreach (FileSystemInfo fiSubDir in fiSubDirs)
					if (File.Exists(fiSubDir.FullName) || recursive)
						ret += fetchImpl(fiSubDir.FullName, recursive);

			}
			return ret;
		}


		#region Statics

		/// <summary>
		/// XmlSerializer fills the plain properties and keeps the Importer element raw;
		/// ImporterBase.Deserialize then builds the concrete importer from it.
		/// </summary>
		public static RegexFetcher Deserialize(XmlNode node)
		{
			XmlSerializer x = new XmlSerializer(typeof(RegexFetcher));
			XmlNodeReader r = new XmlNodeReader(node);			
			RegexFetcher ret = (RegexFetcher) x.Deserialize(r);
			r.Close();

			ret.Importer = ImporterBase.Deserialize(ret.importerNode);

			return ret;
		}

		public static RegexFetcher Deserialize(string filename)
		{
			XmlDocument xDoc = new XmlDocument();
			// With XmlResolver set to null, external resources such as DTDs are not resolved while
			// the file loads.
			xDoc.XmlResolver = null;
			xDoc.Load(filename);			
			return RegexFetcher.Deserialize(xDoc.DocumentElement);
		}

		#endregion
	}
}
