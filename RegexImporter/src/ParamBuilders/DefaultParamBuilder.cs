/*
 * Turns a regex match into a single parameter row. Each Param takes the text of its named group,
 * converted by TypeConverter, or DBNull when that text matches the NullString pattern.
 */
using System;
using System.Xml.Serialization;
using RegexImporter.Common;

namespace RegexImporter.ParamBuilders
{
	[XmlTypeAttribute("ParamBuilder")]	
	public class DefaultParamBuilder : IParamBuilder
	{
		// An empty NullString stands for empty values only.
		private System.Text.RegularExpressions.Regex nullRegex = new System.Text.RegularExpressions.Regex("^$");
	
		protected RegexExtent contentRegex;
		
		protected RegexExtent filenameRegex;

		protected string nullString;

		public DefaultParamBuilder(RegexExtent contentRegex, RegexExtent filenameRegex)
		{
			this.contentRegex = contentRegex;
			this.filenameRegex = filenameRegex;
			this.nullString = "";
		}

		public DefaultParamBuilder() 
		{
			this.nullString = "";
		}

		[XmlElementAttribute()]
		public string NullString
		{			
			get {return nullString;}
			set 
			{
				nullString = value; 
				// A non-empty NullString is used as the regex itself, so "NULL" turns a group text
				// of "NULL" into DBNull; IsMatch finds the pattern anywhere in the text unless the
				// pattern anchors itself.
				nullRegex = new System.Text.RegularExpressions.Regex(nullString == "" ? "^$" : nullString);
			}
		}


		public RowsCollection CreateParams(ParamsCollection buildParameters, System.Text.RegularExpressions.Match m, System.Text.RegularExpressions.Match fm)
		{
			RowsCollection ret = new RowsCollection();

			Utils.TypeConverter t = new RegexImporter.Utils.TypeConverter();			


			// The Param objects of buildParameters get their Value set in place and are added to
			// the root row, so the row and the input list share those objects; fm is not read
			// here.
			foreach(Param p in buildParameters)  
			{
				ret.RootParams.Add(p);
				if (nullRegex.IsMatch(m.Groups[p.RegexGroupName].Value))
					p.Value = DBNull.Value;
				else
					p.Value = t.Convert(p, m.Groups[p.RegexGroupName].Value);				
			}

			return ret;
		}		
	}
}
