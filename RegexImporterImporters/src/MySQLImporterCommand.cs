/*
 * Holds one MySqlCommand that is reused on every call, with XML-serialized settings for the
 * pattern, text, error mode and parameters; the connection is set from outside, and
 * ExecuteNonQuery rebuilds the command from the current settings and returns the number of
 * affected rows.
 */
using MySql.Data.MySqlClient;
using RegexImporter.Common;
using System.Xml.Serialization;
namespace RegexImporter.Importers
{
	public class MySQLImporterCommand:IImporterCommand
	{
		MySqlCommand cmd = new MySqlCommand();
		string regMatch = ".*";
		string cmdText = "";
		string onError = "Break";
		ParamsCollection parameters = new ParamsCollection(); 

		 public MySQLImporterCommand() {}
		[XmlAttribute("regmatch")]
		public string RegMatch {get {return(regMatch);}set{regMatch = value;}}
		[XmlElement("CommandText")]
		public string CommandText {get {return(cmdText);}set{cmd.CommandText = cmdText; cmdText = value;}}
		[XmlElement("OnError")]
		public string OnError {get {return(onError);} set{onError = value;}}
		[XmlArray("Parameters")]
		public ParamsCollection Parameters{ get{return(parameters);}set{parameters = value;}}
		[XmlIgnore]
		public MySqlConnection Connection {get {return(cmd.Connection);}set{cmd.Connection = value;}}
	
		public int ExecuteNonQuery()
		{
			// The same command object serves every call, so its text is set again and its
			// parameters cleared, or each call would add duplicate names.
			cmd.CommandText = cmdText;cmd.Parameters.Clear();
			for(int i = 0; i < parameters.Count; i++) 
			{
				cmd.Parameters.Add(parameters[i].ParameterName, (MySqlDbType)parameters[i].GetDatabaseTypeAsObject());
				if(parameters[i].Size > 0)
				{cmd.Parameters[i].Size = parameters[i].Size;}
				// Precision is copied only when Scale is positive; a zero Size or Scale leaves the
				// provider's default.
				if(parameters[i].Scale > 0)
				{
					cmd.Parameters[i].Scale = parameters[i].Scale;
					cmd.Parameters[i].Precision = parameters[i].Precision;
				}
				cmd.Parameters[i].Value = parameters[i].Value;
			}
			return(cmd.ExecuteNonQuery());
		}
			
	}
}
