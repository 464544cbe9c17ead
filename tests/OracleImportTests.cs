/*
 * Runs the shared ImportTests on config.oracle.xml, whose OracleImporterCommand elements use
 * :-prefixed parameters. The System.Data.OracleClient types here send their work to PostgreSQL,
 * and rows are read back over NpgsqlConnection. A database error is expected as OracleException.
 */
using System;
using System.Data.OracleClient;
using Npgsql;
using RegexImporter.Common;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Oracle importer of config.oracle.xml on the stand-in for System.Data.OracleClient,
	/// against PostgreSQL.
	/// </summary>
	public class OracleImportTests : ImportTests<NpgsqlConnection, OracleException>
	{
		public OracleImportTests() : base("config.oracle.xml", "OracleImporterCommand", ":") {}

		[Fact]
		public void RowsLandWithTheirValuesAndNullStringsAsNull()
		{
			Assert.Equal(3, Import(Config(), People));
			Assert.Equal("Ann Smith", Query("SELECT name FROM people WHERE id = 1"));
			Assert.Equal(new DateTime(1985, 11, 5), Query("SELECT born FROM people WHERE id = 3"));
			Assert.Equal(DBNull.Value, Query("SELECT born FROM people WHERE id = 2"));
			Assert.Equal(DBNull.Value, Query("SELECT name FROM people WHERE id = 3"));
		}

		[Fact]
		public void ProceedNextGoesOnAndBreakThrows()
		{
			// Filling the table first makes every insert below fail on an existing id.
			Import(Config(), People);

			// Each failed insert moves on to the UPDATE, giving three rows named 'next'.
			RegexFetcher next = Config(".*", Insert, "ProceedNext", "^person$", "UPDATE people SET name = 'next' WHERE id = :id", "Break");
			Assert.Equal(3, Import(next, People));
			Assert.Equal(3L, Query("SELECT COUNT(*) FROM people WHERE name = 'next'"));

			Assert.Throws<OracleException>(() => Import(Config(".*", Insert, "Break"), People));
		}
	}
}
