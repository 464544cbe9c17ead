/*
 * Runs DataImport.exe under mono as a separate process and checks only its standard output. Each
 * run gets a fresh temporary folder that holds both the registry mono reads and the config.xml
 * found in the working directory. Run builds that folder and Value builds one registry entry. The
 * tests pair licence entries with the shipped or a broken configuration to check the licence
 * notices, the usage text and the report of bad XML.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
	/// <summary>
	/// DataImport as a process, each run with a registry folder of its own.
	/// </summary>
	public class DataImportTests
	{
		static string Run(string registryValues, string config, params string[] args)
		{
			// A new GUID-named folder per call keeps runs from sharing registry values or
			// configuration.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string key = Path.Combine(dir, "registry", "LocalMachine", "software", "ralnoren", "regeximporter");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values>" + registryValues + "</values>");
			File.WriteAllText(Path.Combine(dir, "config.xml"), config);

			// The executable path is quoted so a base directory with spaces stays one argument.
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataImport.exe") + "\" " + string.Join(" ", args));
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			// Mono emulates the registry with values.xml files under this path, one folder per
			// key.
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
			using (Process p = Process.Start(psi))
			{
				// Reading all output before WaitForExit keeps the child from blocking on a full
				// redirected pipe.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		/// <summary>
		/// The name and value go into the XML unescaped, so they must be plain text.
		/// </summary>
		static string Value(string name, string value)
		{
			return "<value name=\"" + name + "\" type=\"string\">" + value + "</value>";
		}

		static readonly string ShippedConfig = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml"));

		static readonly string People = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "people.txt");

		[Fact]
		public void TrialWithoutArgumentShowsNoticeAndUsage()
		{
			string output = Run(Value("licencetype", "trial"), ShippedConfig);
			Assert.Contains("Unregistred copy.", output);
			Assert.Contains("usage: DataImport [filename|directory]", output);
		}

		[Theory]
		[InlineData("trial", "2020-01-01 00:00:00", "Trial period of using this software is expired!")]
		[InlineData("not-a-serial", null, "Serial number is wrong!")]
		public void LicenceRefusalStopsBeforeTheImport(string licence, string exp, string notice)
		{
			// The exp entry is written only when given, so the wrong-serial case has licencetype
			// alone.
			string output = Run(Value("licencetype", licence) + (exp == null ? "" : Value("exp", exp)), ShippedConfig, People);
			Assert.Contains(notice, output);
			Assert.Contains("Could not start registration process", output);
			// With no "Rows imported" line, the refusal stopped the run before any import.
			Assert.DoesNotContain("Rows imported", output);
		}

		[Fact]
		public void ShippedConfigEndsInTheLibraryLicenceRefusal()
		{
			string output = Run(Value("licencetype", "trial"), ShippedConfig, People);
			Assert.Contains("You must register RegexImporter library!", output);
		}

		[Fact]
		public void BadlyFormedConfigIsReported()
		{
			// A lone unclosed root element makes config.xml fail to parse.
			string output = Run(Value("licencetype", "trial"), "<RegexImporter>", People);
			Assert.Contains("config.xml file has a bad formed xml", output);
		}
	}
}
