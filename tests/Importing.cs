using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using RegexImporter.Common;

namespace Tests
{
	/// <summary>
	/// Runs an importer behind the library's licence check, as RegexFetcher does after it.
	/// </summary>
	static class Importing
	{
		public static string Shipped(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
		}

		/// <summary>
		/// The given configuration with its Commands element's children replaced.
		/// </summary>
		public static RegexFetcher Config(string file, string commands)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Shipped(file));
			doc.SelectSingleNode("//Commands").InnerXml = commands;
			return RegexFetcher.Deserialize(doc.DocumentElement);
		}

		public static string Parameters(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Shipped(file));
			return doc.SelectSingleNode("//Parameters").OuterXml;
		}

		public static int Import(RegexFetcher f, string text)
		{
			RegexExtent r = f.ContentRegexes[0];
			int rows = 0;
			f.Importer.Open();
			try
			{
				for (Match m = r.Match(text); m.Success; m = m.NextMatch())
					rows += f.Importer.Import(r, f.FileRegex, m, null);
			}
			finally
			{
				f.Importer.Close();
			}
			return rows;
		}
	}
}
