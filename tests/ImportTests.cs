using System;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using RegexImporter.Common;

namespace Tests
{
	/// <summary>
	/// Runs a shipped configuration's importer behind the library's licence check, as RegexFetcher
	/// does after it, and reads the people table back. Each class's tests share the table in turn.
	/// </summary>
	public abstract class ImportTests<TConnection> where TConnection : DbConnection, new()
	{
		protected static readonly string People = File.ReadAllText(Shipped("people.txt"));

		readonly string config;

		readonly string commandElement;

		readonly string connectionString;

		protected ImportTests(string config, string commandElement)
		{
			this.config = config;
			this.commandElement = commandElement;
			connectionString = ((ImporterBase)Config().Importer).ConnectionString;
			Query("DELETE FROM people");
		}

		protected static string Shipped(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
		}

		protected RegexFetcher Config()
		{
			return RegexFetcher.Deserialize(Shipped(config));
		}

		/// <summary>
		/// The configuration with its commands replaced by these, each given the shipped parameters.
		/// </summary>
		protected RegexFetcher Config(params string[] regmatchSqlOnError)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Shipped(config));
			string parameters = doc.SelectSingleNode("//Parameters").OuterXml, commands = "";
			for (int i = 0; i < regmatchSqlOnError.Length; i += 3)
				commands += "<" + commandElement + " regmatch=\"" + regmatchSqlOnError[i] + "\"><CommandText>" + regmatchSqlOnError[i + 1] +
					"</CommandText><OnError>" + regmatchSqlOnError[i + 2] + "</OnError>" + parameters + "</" + commandElement + ">";
			doc.SelectSingleNode("//Commands").InnerXml = commands;
			return RegexFetcher.Deserialize(doc.DocumentElement);
		}

		protected static int Import(RegexFetcher f, string text)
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

		protected object Query(string sql)
		{
			using (TConnection c = new TConnection())
			{
				c.ConnectionString = connectionString;
				c.Open();
				DbCommand cmd = c.CreateCommand();
				cmd.CommandText = sql;
				return cmd.ExecuteScalar();
			}
		}
	}
}
