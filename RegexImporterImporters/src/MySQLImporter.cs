using System.Xml.Serialization;
using MySql.Data.MySqlClient;
using RegexImporter.Common;
using System.Text.RegularExpressions;
namespace RegexImporter.Importers
{
	[XmlType("Importer")]
	public class MySQLImporter:ImporterBase
	{
		MySqlConnection cnn;
		public override void Open()
		{
			cnn = new MySqlConnection(cnnString);
			cnn.Open();
		}
		public override void Close()
		{
			cnn.Close();
		}
		public override int Import(RegexExtent r, RegexExtent fr, Match m, Match fm)
		{
			int current = 0;
			int count = Commands.Count;
			int result = 0;
			MySqlException error = null, lost = null;
			int row = -1;
			bool getout = true;
			// The first command whose RegMatch pattern matches the regex name handles the record.
			// With no match nothing runs and 0 is returned.
			while(current < count && Regex.IsMatch(r.RegexName, Commands[current].RegMatch) == false)
			{current++;}
			if(current == count)
			{return result;}
			((MySQLImporterCommand)Commands[current]).Connection = cnn;
			RowsCollection rows = ParamBuilder.CreateParams(Commands[current].Parameters, m, fm);
			// Each row is tried separately. getout starts true, so an empty row set returns 0.
			foreach(ParamsCollection rowParams in rows)
			{
				getout = false;
				row++;
				// After a ProceedNext failure, later commands whose pattern also matches are tried
				// in order, with the same row of their own parameters, until one succeeds or is skipped.
				for(int j = current; j < count && ! getout; j++)
				{
					if(current == j)
					{
						try
						{
							Commands[j].Parameters = rowParams;
							result+= ((MySQLImporterCommand)Commands[j]).ExecuteNonQuery();
							getout = true;
						}
						catch(MySqlException e)
						{
							// Any OnError value other than Skip or ProceedNext rethrows, the same
							// as Break.
							switch(Commands[j].OnError)
							{
								case "Break": throw(e);
								case "Skip": getout = true;break;
								case "ProceedNext": getout = false;error = e;break;
								default: throw(e);
							}
						}
							

					}
					else
					{
						if(Regex.IsMatch(r.RegexName, Commands[j].RegMatch))
						{
							try
							{
								((MySQLImporterCommand)Commands[j]).Connection = cnn;
								Commands[j].Parameters = ParamBuilder.CreateParams(Commands[j].Parameters, m, fm)[row];
								result+=((MySQLImporterCommand)Commands[j]).ExecuteNonQuery();
								getout = true;
							}
							catch(MySqlException e)
							{
								switch(Commands[j].OnError)
								{
									case "Break": throw(e);
									case "Skip": getout = true;break;
									case "ProceedNext": getout = false;error = e;break;
									default: throw(e);
								}
							}
						}
					}
				}
				if(!getout)
					lost = error;
			}
			// A row that ended on ProceedNext with no later command handling it rethrows its error
			// once the other rows are done.
			if(lost == null)
				return result;
			throw lost;

		}

	}
}
