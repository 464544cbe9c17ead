/*
 * Runs a console import that first checks a licence state read from the local machine registry,
 * then loads regex rules from config.xml and imports the file or directory named by the first
 * argument. Main calls CheckLicence, which returns a result and also hands back the registry
 * licence string through an out parameter. On Trial it prints a notice and continues. On Expired
 * it opens a purchase page and the registration tool, then continues. On WrongSerial it starts the
 * tool and stops. The licence string is later written into the loaded fetcher unless that
 * fetcher's serial already reads "registred". Any load or import failure prints a message and ends
 * Main.
 */
using System;
using System.Xml;
using System.Text;
using System.Diagnostics;

using Microsoft.Win32;

using RegexImporter.Common;

using System.Security.Cryptography;

namespace DataImport
{
	/// <summary>
	/// Outcome of CheckLicence; in Main's switch only Registred reaches the default branch, which
	/// does nothing.
	/// </summary>
	public enum LicenceCheckResult
	{
		Registred = 0,
		Trial = 1,
		Expired = 2,
		WrongSerial = 3
	}

	class ImportProgram
	{
		/// <summary>
		/// Base64 text of 16-byte MD5 digests of accepted serials; each entry is 24 characters with
		/// two trailing padding signs, and a serial passes only when its own digest text equals one
		/// entry exactly.
		/// </summary>
		public static string[] HashedKeys = new string [] {"c/+wgWud03a2zBlVbJgFNg==", "jRXuwIzMvDRHF+Zq53oKiA==", "+EIxRN/7eyZdeaNAgcow4Q==", "ONqPz8zdKeyXrPDDvEa0vA==", "De9/wpRkB6i81cJFrzWwkg==", "OizvKvtF+956OulB/mvyjA==", "b8H5j2iiyng+L67nCS2+zQ==", "7mL/fuyqKt1UaYMQ7a2vnQ==", "e4OyprApq/tdI7mqeRfIMQ==", "ajbY2iEN2SR5Up12aOaNoQ==", "/8vqIXC9aOZWC5RYQBYZ0w==", "0QL43VA7FKve86zoWG25og==", "NkcURzO8qUaI2iFtHspX2Q==", "40URzyI9pzkVjEq5Flle1g==", "Q1QebMbO/C0c/geMCce6RA==", "AWh+vcmIlH40NXxRLkMILg==", "ox//nrGS/TOCdlsEm6RY8A==", "H0CmHrPRB6gh+gj3mKfWjw==", "0OZLO58yN0fByjLMakMpHw==", "pIKx49qgycXUczA5FDpCIA==", "Bydbsrl1X0eZEIwFPIsvtw==", "16Cjn2IX9xAHtl++2EPUDA==", "Iz9ogl5/Czrptr5O5iNdUg==", "3qM+GGMRsGmX6RENXO5ArA==", "m+V5O/pRR9IxUQmvQuvhVA==", "E0zI8pQnH1UajI24bFKrWw==", "I+tasSL5/fudxmwqGNFwGg==", "DZhvWQPRvgmuM2jB2WQRfg==", "WMW32931R3J90Zc3/2Y1cw==", "slujTy+uKZGClpmwVK6YlA==", "zl0U5itFd8+pkUkHcI5F4Q==", "rE7AEtSByEmu7hCXr/860A==", "G9cCRs1dAOvEdCmULjw7vQ==", "TIoCvtFKHITtLkLXaE548A==", "DIx+r3jlzKIdYbKpSaLdAA==", "/165RtmQuzpJ+aI8GoRiEA==", "NjGhic9Y1baAtTDQLUedLg==", "P/D0u+fC12DDuSendSzfdA==", "tInkFkgS6a+rh2X1vb81hw==", "h61K7qZJ7O6/rmzZRW3glQ==", "p9BTzU+++mnwamld0uIIOg==", "J/lgsuB0Xn8QvVDNgpO8YQ==", "DBVcs5Z74LX1JztmrQWWKg==", "ruINPkLATegDc0SoJR6QWw==", "hUullkf5KRVD7PNGTWgVLw==", "qMslj91VuMTmKOzcAJ73jg==", "XWbme9DE0zoL3cOQDPde6A==", "8fi5UCzR0oPGfcg0SVJdcA==", "IaxKcHi/m6mNtHFd6OX4zw==", "Yl8FLof+pNzfF+QsHdXG3w==", "Pc18yB13xYKzlqA6ZXytvg==", "8F6UmDCU0iaXvWXufaT2eg==", "x53NGFHGveNs5lUsnmEP/w==", "KjSAOsGHt3eEAjWKSyPyzA==", "GO3E2PsxEvmXL9xrxrSv3g==", "D0+IPcZVM1sFXXqwMJRbeg==", "pN98SOcdQ6JN6jG6GODK5w==", "5ujnD/2IIZNoXtk1xhCjVA==", "Yl+sv1NxP0IXqNSQ05JQ5g==", "RXb3Hme5/ARIbqJDj/RB1Q==", "atkovhNu/mevpw+fi6q/7Q==", "8Q1Xa5x86VN+8wkG8GwVIw==", "Nwh6+AMMZQCkYPBXHyJvAQ==", "t/Re+n4iSmd7tHGlurSVzg==", "PB6mLvXSoK9/XDmJSvGyig==", "t80tUp+PxxnxOOFnQNNrcQ==", "xb4wFdJXK6ztQSiRXUgYJA==", "SMW7qllQQFL6dut0s6q21A==", "idLHtJHco3FHNoJiNYUOvA==", "ZEFw20DiruXCWX+vzhF6Ng==", "F8ZIhK41BJj587Jz2DR9zg==", "sXhtGLcoHePvNGBls4kuaQ==", "49z8rHmuaqXGrb0SkbUYZQ==", "hgZIa4e3+FBtMX+gum2WWw==", "sMk+mIY+AW05DTRFSSrIQA==", "tvbMi8loCLytQjq3/MR1yA==", "Gml01HrkMsT1Fy3LGRhQ9A==", "g94XgJT4DDnvDI+SJjeP6w==", "VnzlgVuWKNn+8cAJfcFHfA==", "p4X5MBdCcoQcyoPbTmXDzg==", "6hkzqLsNWOdMJCCOAf0BwQ==", "5kAUg5r3sH+EL0kXcfW3YA==", "rcwvs8gBAaie+CYdH6TLyw==", "3mllOko0rhHBpWSAvrophw==", "PuRuiETbev9WZYVLuSZcIA==", "/0FfaxFpweSiKKzrXy1xtg==", "EOzH5Ze/vAMun2QWOiZ2hQ==", "W3bR5F7q3Bj+4g43Rh+HUA==", "B7oJ7sn7a1dawbk/pzDzOg==", "rqPv8xwMt/HnLnvuY/AjhQ==", "fIEETN9v8JErrBiz323M7g==", "k1hRSoyzqE7pJ8JN1YFEBA==", "XhUg1F6fH9yWN5KnF0jujQ==", "Om9VVODEcYzcIRWaCPV9vg==", "41XxKUB/L7WLytOLQXtyTA==", "r1Pivp67U0I7R1ATy1nkeQ==", "FcgYJpm+QNDI2YL0pPsNUQ==", "dTgsJZ7YZvWtL7QsA5lU8g==", "X0c/23Y2HP/dLADg7NiqRw==", "m56yOX1dCCOPWTWifqYRjg==" };

		[STAThread]
		static void Main(string[] args)
		{
            string licence;
            // The out licence string is assigned before any branch returns, so it is available to
            // the config step below whatever the result.
            switch (CheckLicence(out licence))
            {
                case LicenceCheckResult.Trial:
                    Console.WriteLine("Unregistred copy.");
                    Console.WriteLine("You should register this software in a 30 day trial period.");
                    Console.WriteLine("To register it run RegisterTrial.exe");
                    break;
                case LicenceCheckResult.Expired:
                    Console.WriteLine("Trial period of using this software is expired!");
                    Console.WriteLine("You must register or remove it!");
                    // Only a failure to start either process ends Main here; if both start,
                    // control leaves the switch and the import still runs.
                    try
                    {
                        Process.Start("https://license.example/purchase.asp?m=PRODUCT_ID_PLACEHOLDER&u=VENDOR_ID_PLACEHOLDER");
                        Process.Start("RegisterTrial.exe");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Could not start registration process. Program will be terminated");
                        Console.WriteLine(e.Message);
                        return;
                    }
                    break;
                case LicenceCheckResult.WrongSerial:
                    Console.WriteLine("Serial number is wrong!");
                    Console.WriteLine("You must enter the correct number");
                    try
                    {
                        Process.Start("RegisterTrial.exe");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Could not start registration process. Program will be terminated");
                        Console.WriteLine(e.Message);
                    }
                    // Unlike the Expired case, this case returns whether or not the registration
                    // tool started.
                    return;
                default:
                    break;
            }
			// Checked after licensing, so a missing argument still shows the licence messages
			// first.
			if (args.Length == 0)
			{
				Console.WriteLine("usage: DataImport [filename|directory]\n"+
					"filename - file to import\n"+
					"directory - name of directory are recursively imported all files\n");
				return;
			}
			string regFile = "config.xml";
			//Deserialize regular expressions file
			RegexFetcher f;
			try
			{
				f = RegexFetcher.Deserialize(regFile);
                // A fetcher whose stored serial is anything other than the literal "registred" is
                // given the registry licence string, for example "trial" or the serial that was
                // entered.
                if(f.SerialNumber!="registred")
                {
                    f.SerialNumber = licence;
                }
			}
			catch (XmlException ex)
			{
				Console.WriteLine("{0} file has a bad formed xml", regFile);
				Console.WriteLine(ex.Message);
				return;
			}
			catch (System.InvalidOperationException ex)
			{
				Console.WriteLine("DataImport could not deserialize {0} file,please check, that all tags go in right order and you write correct regular expression", regFile);
				Console.WriteLine("Error is:\n{0}", ex.InnerException.Message);
				return;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return;
			}

			try
			{
                // The first argument is passed as the path; the returned count is printed as the
                // number of rows imported.
                int r = f.Fetch(args[0], false);
				Console.WriteLine("Rows imported: {0}", r);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return;
			}
		}
        /// <summary>
        /// Opens the key writable because the trial branch may store a start time; the value
        /// "trial" takes the time-limited path and any other string is treated as a serial to hash.
        /// </summary>
        private static LicenceCheckResult CheckLicence(out string licence)
        {
            RegistryKey sk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RalnoRen\RegexImporter", true);
            licence = (string)sk.GetValue("licencetype");
            DateTime start = new DateTime();
            if (licence == "trial")
            {

                object val = sk.GetValue("exp");
                if (val == null)
                {
                    // On the first trial run, the current time is stored as the trial start and
                    // Trial is returned with no date check.
                    sk.SetValue("exp", DateTime.Now);
                }
                else
                {
                    try
                    {
                        start = Convert.ToDateTime(val);
                    }
                    catch (Exception)
                    {
                        // A stored start value that cannot be converted to a date is treated as an
                        // expired trial.
                        return LicenceCheckResult.Expired;
                    }
                    // The trial lasts 30 days from the stored start: stored at noon on day 0, the
                    // copy reports Trial through day 29 and Expired from just after noon on day
                    // 30.
                    if (start.AddDays(30) < System.DateTime.Now)
                    {
                        return LicenceCheckResult.Expired;
                    }
                }
                return LicenceCheckResult.Trial;
            }
            else
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                // The serial's ASCII bytes are hashed, and the digest is read back through the
                // Hash property instead of the return value.
                md5.ComputeHash(Encoding.ASCII.GetBytes(licence));

                // The match is an exact, case-sensitive comparison of the Base64 text against the
                // list.
                if (Array.IndexOf(HashedKeys, Convert.ToBase64String(md5.Hash)) == -1)
                {
                    return LicenceCheckResult.WrongSerial;
                }
                else
                {
                    return LicenceCheckResult.Registred;
                }
            }
        }
	}
}
