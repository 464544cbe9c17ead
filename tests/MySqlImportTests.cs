/*
 * Runs the shared ImportTests against MariaDB with the shipped config.xml, whose
 * MySQLImporterCommand elements use @-prefixed parameters. Added checks cover what deserialising
 * builds, null-string handling, how regmatch picks commands and OnError handles a duplicate-key
 * failure, and Fetch refusing a trial serial. The base constructor empties the people table before
 * each test.
 */
using System;
using MySql.Data.MySqlClient;
using RegexImporter.Common;
using RegexImporter.Importers;
using RegexImporter.ParamBuilders;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The shipped config.xml against MariaDB.
	/// </summary>
	public class MySqlImportTests : ImportTests<MySqlConnection, MySqlException>
	{
		public MySqlImportTests() : base("config.xml", "MySQLImporterCommand", "@") {}

		[Fact]
		public void ShippedConfigBuildsImporterParamBuilderAndCommands()
		{
			ImporterBase importer = Assert.IsType<MySQLImporter>(Config().Importer);
			Assert.IsType<DefaultParamBuilder>(importer.ParamBuilder);
			Assert.Equal(3, Assert.IsType<MySQLImporterCommand>(Assert.Single(importer.Commands)).Parameters.Count);
		}

		[Fact]
		public void RowsLandWithTheirValuesAndNullStringsAsNull()
		{
			Assert.Equal(3, Import(Config(), People));
			Assert.Equal("Ann Smith", Query("SELECT name FROM people WHERE id = 1"));
			Assert.Equal(new DateTime(1990, 1, 31), Query("SELECT born FROM people WHERE id = 1"));
			Assert.Equal(DBNull.Value, Query("SELECT born FROM people WHERE id = 2"));
			Assert.Equal(DBNull.Value, Query("SELECT name FROM people WHERE id = 3"));
		}

		[Fact]
		public void WithoutANullStringValuesStay()
		{
			// A fresh DefaultParamBuilder replaces the configured one, which turns null strings
			// into NULL.
			RegexFetcher f = Config();
			((ImporterBase)f.Importer).ParamBuilder = new DefaultParamBuilder();
			// Only the first line of people.txt is imported, so exactly one match and one row.
			Assert.Equal(1, Import(f, People.Split('\n')[0]));
			Assert.Equal("Ann Smith", Query("SELECT name FROM people WHERE id = 1"));
		}

		[Fact]
		public void RegMatchPicksTheCommand()
		{
			// Only "^person$" matches the content regex name, so the nowhere insert never runs and
			// each match inserts one row.
			Assert.Equal(3, Import(Config("^other$", "INSERT INTO nowhere VALUES (@id)", "Break", "^person$", Insert, "Break"), People));
		}

		[Fact]
		public void OnErrorDecidesWhatAFailingRowDoes()
		{
			// This first import fills the table, so every later insert hits an existing id.
			Import(Config(), People);

			// Under Skip a failing row counts zero and the import goes on.
			Assert.Equal(0, Import(Config(".*", Insert, "Skip"), People));

			RegexFetcher next = Config(".*", Insert, "ProceedNext",
				"^other$", "UPDATE people SET name = 'other' WHERE id = @id", "Break",
				"^person$", "UPDATE people SET name = 'next' WHERE id = @id", "Break");
			// Under ProceedNext the failed insert passes on to the next command whose regmatch
			// fits, so each row is renamed.
			Assert.Equal(3, Import(next, People));
			Assert.Equal(3L, Query("SELECT COUNT(*) FROM people WHERE name = 'next'"));

			Assert.Throws<MySqlException>(() => Import(Config(".*", Insert, "Break"), People));
		}

		[Fact]
		public void FetchOnATrialSerialIsRefused()
		{
			RegexFetcher f = Config();
			f.SerialNumber = "trial";
			// The trial serial is refused before any row is written, as the zero count shows.
			Exception e = Assert.Throws<Exception>(() => f.Fetch(Shipped("people.txt"), false));
			Assert.Equal("You must register RegexImporter library!", e.Message);
			Assert.Equal(0L, Query("SELECT COUNT(*) FROM people"));
		}
	}
}
