using System;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using RegexImporter.Common;
using RegexImporter.Utils;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Runs a shipped configuration's importer behind the library's licence check, as RegexFetcher
	/// does after it, and reads the people table back. Each class's tests share the table in turn.
	/// </summary>
	public abstract class ImportTests<TConnection, TError> where TConnection : DbConnection, new() where TError : Exception
	{
		protected static readonly string People = File.ReadAllText(Shipped("people.txt"));

		readonly string config;

		readonly string commandElement;

		readonly string connectionString;

		readonly string prefix;

		/// <summary>
		/// The shipped INSERT, with the provider's parameter prefix.
		/// </summary>
		protected readonly string Insert;

		protected ImportTests(string config, string commandElement, string prefix)
		{
			this.config = config;
			this.commandElement = commandElement;
			this.prefix = prefix;
			Insert = "INSERT INTO people (id, name, born) VALUES (" + prefix + "id, " + prefix + "name, " + prefix + "born)";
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

		/// <summary>
		/// A ParamBuilder, as a configuration may name, that gives a row for each capture of the groups.
		/// </summary>
		class RowPerCapture : IParamBuilder
		{
			public RowsCollection CreateParams(ParamsCollection buildParameters, Match m, Match fm)
			{
				RowsCollection rows = new RowsCollection();
				for (int k = 0; k < m.Groups[buildParameters[0].RegexGroupName].Captures.Count; k++)
				{
					ParamsCollection row = new ParamsCollection();
					foreach (Param p in buildParameters)
						row.Add(new Param(p.RegexGroupName, p.ParameterName, p.DatabaseType, p.Size, p.Precision, p.Scale,
							new TypeConverter().Convert(p, m.Groups[p.RegexGroupName].Captures[k].Value)));
					rows.Add(row);
				}
				return rows;
			}
		}

		[Fact]
		public void EachRowOfAMatchTakesItsOwnValuesAndAFailedRowIsReported()
		{
			// Row 5 is there already, so its insert fails in the middle of each match.
			Query("INSERT INTO people (id, name) VALUES (5, 'old')");

			Func<RegexFetcher, RegexFetcher> rowPerLine = f =>
			{
				((ImporterBase)f.Importer).ParamBuilder = new RowPerCapture();
				f.ContentRegexes[0].Pattern = "(?:(?<id>[0-9]+);(?<name>[^;\n]*);(?<born>[^;\n]*)\n?)+";
				return f;
			};

			RegexFetcher next = rowPerLine(Config(".*", Insert, "ProceedNext", ".*", "UPDATE people SET name = " + prefix + "name WHERE id = " + prefix + "id", "Break"));
			Assert.Equal(3, Import(next, "4;Dan;01.02.2000\n5;Eve;03.04.2001\n6;Fay;05.06.2002"));
			Assert.Equal("Eve", Query("SELECT name FROM people WHERE id = 5"));

			RegexFetcher alone = rowPerLine(Config(".*", Insert, "ProceedNext"));
			Assert.Throws<TError>(() => Import(alone, "7;Gus;01.02.2000\n5;Eve;03.04.2001\n8;Hal;05.06.2002"));
			Assert.Equal(1L, Query("SELECT COUNT(*) FROM people WHERE id = 8"));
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
