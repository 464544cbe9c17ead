using System;
using System.IO;
using MySql.Data.MySqlClient;
using RegexImporter.Common;
using RegexImporter.Importers;
using RegexImporter.ParamBuilders;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The shipped config.xml against MariaDB; one class, so that its tests share the table in turn.
	/// </summary>
	public class MySqlImportTests
	{
		static readonly string People = File.ReadAllText(Importing.Shipped("people.txt"));

		static readonly string Parameters = Importing.Parameters("config.xml");

		static readonly string ConnectionString = ((ImporterBase)RegexFetcher.Deserialize(Importing.Shipped("config.xml")).Importer).ConnectionString;

		public MySqlImportTests()
		{
			Query("DELETE FROM people");
		}

		static object Query(string sql)
		{
			using (MySqlConnection c = new MySqlConnection(ConnectionString))
			{
				c.Open();
				return new MySqlCommand(sql, c).ExecuteScalar();
			}
		}

		static string Command(string regmatch, string sql, string onError)
		{
			return "<MySQLImporterCommand regmatch=\"" + regmatch + "\"><CommandText>" + sql + "</CommandText><OnError>" + onError + "</OnError>" + Parameters + "</MySQLImporterCommand>";
		}

		[Fact]
		public void ShippedConfigBuildsImporterParamBuilderAndCommands()
		{
			RegexFetcher f = RegexFetcher.Deserialize(Importing.Shipped("config.xml"));
			ImporterBase importer = Assert.IsType<MySQLImporter>(f.Importer);
			Assert.IsType<DefaultParamBuilder>(importer.ParamBuilder);
			Assert.Equal(3, Assert.IsType<MySQLImporterCommand>(Assert.Single(importer.Commands)).Parameters.Count);
		}

		[Fact]
		public void RowsLandWithTheirValuesAndNullStringsAsNull()
		{
			Assert.Equal(3, Importing.Import(RegexFetcher.Deserialize(Importing.Shipped("config.xml")), People));
			Assert.Equal("Ann Smith", Query("SELECT name FROM people WHERE id = 1"));
			Assert.Equal(new DateTime(1990, 1, 31), Query("SELECT born FROM people WHERE id = 1"));
			Assert.Equal(DBNull.Value, Query("SELECT born FROM people WHERE id = 2"));
			Assert.Equal(DBNull.Value, Query("SELECT name FROM people WHERE id = 3"));
		}

		[Fact]
		public void RegMatchPicksTheCommand()
		{
			RegexFetcher f = Importing.Config("config.xml",
				Command("^other$", "INSERT INTO nowhere VALUES (@id)", "Break") +
				Command("^person$", "INSERT INTO people (id, name, born) VALUES (@id, @name, @born)", "Break"));
			Assert.Equal(3, Importing.Import(f, People));
		}

		[Fact]
		public void OnErrorDecidesWhatAFailingRowDoes()
		{
			const string insert = "INSERT INTO people (id, name, born) VALUES (@id, @name, @born)";
			Importing.Import(RegexFetcher.Deserialize(Importing.Shipped("config.xml")), People);

			Assert.Equal(0, Importing.Import(Importing.Config("config.xml", Command(".*", insert, "Skip")), People));

			RegexFetcher next = Importing.Config("config.xml",
				Command(".*", insert, "ProceedNext") +
				Command("^other$", "UPDATE people SET name = 'other' WHERE id = @id", "Break") +
				Command("^person$", "UPDATE people SET name = 'next' WHERE id = @id", "Break"));
			Assert.Equal(3, Importing.Import(next, People));
			Assert.Equal(3L, Query("SELECT COUNT(*) FROM people WHERE name = 'next'"));

			Assert.Throws<MySqlException>(() => Importing.Import(Importing.Config("config.xml", Command(".*", insert, "Break")), People));
		}

		[Fact]
		public void FetchOnATrialSerialIsRefused()
		{
			RegexFetcher f = RegexFetcher.Deserialize(Importing.Shipped("config.xml"));
			f.SerialNumber = "trial";
			Exception e = Assert.Throws<Exception>(() => f.Fetch(Importing.Shipped("people.txt"), false));
			Assert.Equal("You must register RegexImporter library!", e.Message);
			Assert.Equal(0L, Query("SELECT COUNT(*) FROM people"));
		}
	}
}
