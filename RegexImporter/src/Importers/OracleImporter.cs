/*
 * Runs configured Oracle commands once for each row of parameters built from a regex match.
 * OracleImporter keeps one connection open between Open and Close. Import chooses commands whose
 * RegMatch pattern matches the content regex's name, and the param builder supplies the rows. Each
 * OracleImporterCommand rebuilds its OracleCommand parameters from its Param list on every call.
 */
using System.Xml.Serialization;
using RegexImporter.Common;
using RegexImporter.Utils;
using System.Data.OracleClient;
using System.Text.RegularExpressions;

namespace RegexImporter.Importers
{	
	public class OracleImporterCommand : IImporterCommand
	{

		private OracleCommand cmd = new OracleCommand();

		/// <summary>
		/// Import tests this pattern against the content regex's name with Regex.IsMatch; the
		/// default ".*" matches any name.
		/// </summary>
		private string regMatch = ".*";

		private string cmdText = "";

		/// <summary>
		/// Import compares this string exactly and case-sensitively with "Break", "Skip" and
		/// "ProceedNext".
		/// </summary>
		private string onError = "Break";

		private ParamsCollection parameters = new ParamsCollection();

		public OracleImporterCommand() {}

		[XmlAttribute("regmatch")]
		public string RegMatch
		{
			get { return regMatch;}
			set {regMatch = value;}
		}

		[XmlElement("CommandText")]
		public string CommandText
		{
			get {return cmdText;}
			set {cmd.CommandText = cmdText; cmdText = value;}
		}

		// Break/Skip/ProceedNext
		[XmlElement("OnError")]
		public string OnError
		{
			get {return onError;}
			set {onError = value;}
		}

		[XmlArray("Parameters")]
		public ParamsCollection Parameters
		{
			get {return parameters;}
			set {parameters = value;}
		}

		[XmlIgnore]
		public OracleConnection Connection
		{
			get {return cmd.Connection;}
			set {cmd.Connection = value;}
		}

		/// <summary>
		/// Connection must already be set, as Import does before each call. Parameters are cleared
		/// and re-added in list order, so cmd.Parameters[i] belongs to parameters[i]; size is
		/// applied only above zero and precision only with a positive scale. Returns the rows
		/// affected.
		/// </summary>
		public int ExecuteNonQuery()
		{
			cmd.CommandText = cmdText;
			cmd.Parameters.Clear();
			
			for (int i = 0; i < parameters.Count; i++) 
			{
				cmd.Parameters.Add(parameters[i].ParameterName, (OracleType) parameters[i].GetDatabaseTypeAsObject());
				if (parameters[i].Size > 0) cmd.Parameters[i].Size = parameters[i].Size;
				if (parameters[i].Scale > 0) 
				{
					cmd.Parameters[i].Scale = parameters[i].Scale;
					cmd.Parameters[i].Precision = parameters[i].Precision;
				}

				cmd.Parameters[i].Value = parameters[i].Value;
			}

			return cmd.ExecuteNonQuery();
		}
	}

	[XmlTypeAttribute("Importer")]
	public class OracleImporter : ImporterBase
	{		
		OracleConnection cnn;
		
		public override void Open()
		{
			// Each Open creates a new connection from the connection string; Close expects a prior
			// Open, since cnn is unset before it.
			cnn = new OracleConnection(this.cnnString);
			cnn.Open();
		}
		
		public override void Close()
		{
			cnn.Close();
		}		

		/// <summary>
		/// The first command whose RegMatch fits runs for every row. Later commands that fit are
		/// tried only while the row is not imported, with the same row of their own params. Break
		/// and unknown values rethrow. Skip counts the row as done. ProceedNext keeps the exception
		/// and moves on.
		/// </summary>
		public override int Import(RegexExtent r, RegexExtent fr, Match m, Match fm) 
		{
			int i = 0, res = 0, j, cnt = this.Commands.Count, row = -1;
			OracleException ex = null, lost = null;
			bool imported = true;			

			// i is the first command whose RegMatch matches the regex name; when no command
			// matches, the method returns 0 without touching the database.
			for (;i < cnt && !Regex.IsMatch(r.RegexName, this.commands[i].RegMatch); i++) ;
			if (i == cnt) return res;
			
			((OracleImporterCommand)this.Commands[i]).Connection = this.cnn;
			
			// Rows are built from the first matching command's parameter list, and that command is
			// always the first one tried for each row.
			RowsCollection coll = ParamBuilder.CreateParams(this.Commands[i].Parameters, m, fm);
			foreach(ParamsCollection prms in coll) 
			{
				imported = false;
				row++;
				for (j = i; j < cnt && !imported; j++) 
				{
					if (i == j) 
					{
						try 
						{
							this.Commands[j].Parameters = prms;							
							res += ((OracleImporterCommand)this.Commands[j]).ExecuteNonQuery();
							imported = true;

							continue;
	
						} catch(OracleException e) 
						{

							switch(Commands[j].OnError) 
							{
								case "Break":
									throw e;

								case "Skip":
									imported = true;
									break;

								case "ProceedNext":
									imported = false;
									ex = e;
									break;

								default: 
									throw e;
							}

							continue;
						}
					}

					if (Regex.IsMatch(r.RegexName, this.Commands[j].RegMatch)) 
					{
						try {
							((OracleImporterCommand)this.Commands[j]).Connection = this.cnn;
							// A fallback command builds parameters from its own list for the same
							// matches and takes the row at the same index as the current row.
							this.Commands[j].Parameters = ParamBuilder.CreateParams(this.Commands[j].Parameters, m, fm)[row];
							res += ((OracleImporterCommand)this.Commands[j]).ExecuteNonQuery();
							imported = true;
						} catch(OracleException e) 
						{
							switch(Commands[j].OnError) 
							{
								case "Break":
									throw e;

								case "Skip":
									imported = true;
									break;
			
								case "ProceedNext":
									imported = false;
									ex = e;
									break;

								default: 
									throw e;
							}
						}
					}
	
				}
				if (!imported) lost = ex;
			}

			// A row that no command imported throws its kept exception once the other rows are done.
			if (lost == null) return res;
			throw lost;
		}

	}
}
