// Stand-in for System.Data.OracleClient, which needs an Oracle client and server that can't be
// had here. It holds only the members that OracleImporter calls, and hands the work on to
// PostgreSQL through Npgsql: the connection string is Npgsql's, and :name parameters work as
// in Oracle. A database error comes back as an OracleException.
using System.Collections;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.OracleClient
{
	/// <summary>
	/// The types in use, each standing for the PostgreSQL type it is sent as.
	/// </summary>
	public enum OracleType
	{
		Number = NpgsqlDbType.Numeric,
		VarChar = NpgsqlDbType.Varchar,
		DateTime = NpgsqlDbType.Timestamp
	}

	public class OracleException : Exception
	{
		internal OracleException(NpgsqlException inner) : base(inner.Message, inner) {}
	}

	public class OracleConnection
	{
		internal NpgsqlConnection Connection;

		public OracleConnection(string connectionString)
		{
			Connection = new NpgsqlConnection(connectionString);
		}

		public void Open()
		{
			try
			{
				Connection.Open();
			}
			catch (NpgsqlException e)
			{
				throw new OracleException(e);
			}
		}

		public void Close()
		{
			Connection.Close();
		}
	}

	public class OracleParameter
	{
		internal NpgsqlParameter Parameter;

		internal OracleParameter(string name, OracleType type)
		{
			Parameter = new NpgsqlParameter(name, (NpgsqlDbType)type);
		}

		public int Size
		{
			get {return Parameter.Size;}
			set {Parameter.Size = value;}
		}

		public byte Scale
		{
			get {return Parameter.Scale;}
			set {Parameter.Scale = value;}
		}

		public byte Precision
		{
			get {return Parameter.Precision;}
			set {Parameter.Precision = value;}
		}

		public object Value
		{
			get {return Parameter.Value;}
			set {Parameter.Value = value;}
		}
	}

	public class OracleParameterCollection : CollectionBase
	{
		public OracleParameter Add(string name, OracleType type)
		{
			OracleParameter p = new OracleParameter(name, type);
			List.Add(p);
			return p;
		}

		public OracleParameter this [int idx]
		{
			get {return (OracleParameter) List[idx];}
		}
	}

	public class OracleCommand
	{
		public string CommandText { get; set; }

		public OracleConnection Connection { get; set; }

		public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

		public int ExecuteNonQuery()
		{
			using (NpgsqlCommand cmd = new NpgsqlCommand(CommandText, Connection.Connection))
			{
				foreach (OracleParameter p in Parameters)
					cmd.Parameters.Add(p.Parameter);
				try
				{
					return cmd.ExecuteNonQuery();
				}
				catch (NpgsqlException e)
				{
					throw new OracleException(e);
				}
				finally
				{
					cmd.Parameters.Clear();
				}
			}
		}
	}
}
