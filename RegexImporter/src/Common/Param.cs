/*
 * Defines the XML-serializable model that importers share: parameter descriptions tied to named
 * regex groups, named regexes, rows of parameters, commands, and an abstract importer base that
 * builds itself from XML. Loading starts at ImporterBase.Deserialize, which reads assembly and
 * class attributes to choose the concrete types for the importer, its param builder and its
 * commands. It holds the raw child elements until those concrete serializers can run. At import
 * time a param builder fills Param values from a match into a RowsCollection, and a command copies
 * those params into its database call.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;

namespace RegexImporter.Common
{
	/// <summary>
	/// Describes one database parameter: its name, its type string, size, precision, scale and
	/// format, and the regex group whose captured text supplies its value. In XML the metadata are
	/// attributes and the group name is the element text, so &lt;Parameter name="p"
	/// type="t"&gt;grp&lt;/Parameter&gt; gives RegexGroupName "grp".
	/// </summary>
	[XmlTypeAttribute("Parameter")]
	public class Param
	{
		private string parameterName;
		
		/// <summary>
		/// The value is filled in at import time by the param builder and is never written to XML,
		/// because Value is XmlIgnore.
		/// </summary>
		private object parameterValue;

		/// <summary>
		/// The type is kept as a string and is only converted when GetDatabaseTypeAsObject is
		/// called.
		/// </summary>
		private string parameterType;

		private string format;
		
		private string regexGroupName;

		/// <summary>
		/// -1 means no size was given; OracleImporterCommand applies Size only when it is above
		/// zero.
		/// </summary>
		private int size = -1;
		
		/// <summary>
		/// OracleImporterCommand copies precision only when Scale is above zero, so with the
		/// default scale of 0 this default precision of 2 is not sent.
		/// </summary>
		private byte precision = 2;

		private byte scale = 0;
				
		/// <summary>
		/// Sets only the value, leaving name, type and group name null.
		/// </summary>
		public Param(object value) 
		{
			parameterValue = value;
		}

		public Param(string paramName, string paramType)
		{
			parameterName = paramName;
			parameterType = paramType;
		}

		public Param(string paramName, string paramType, int size)
		{
			parameterName = paramName;
			parameterType = paramType;
			this.size = size;
		}

		/// <summary>
		/// Here the first string is the regex group name, while in the two-string overload the
		/// first string is the parameter name.
		/// </summary>
		public Param(string regexGroupName, string paramName, string paramType)
		{
			parameterName = paramName;
			parameterType = paramType;
			this.regexGroupName = regexGroupName;
		}

		public Param(string regexGroupName, string paramName, string paramType, int size)
		{
			parameterName = paramName;
			parameterType = paramType;
			this.size = size;
			this.regexGroupName = regexGroupName;
		}

		/// <summary>
		/// This overload takes scale before precision. The overloads that also take a value take
		/// precision before scale, so check the argument order when calling.
		/// </summary>
		public Param(string regexGroupName, string paramName, string paramType, int size, byte scale, byte precision)
		{
			parameterName = paramName;
			parameterType = paramType;
			this.size = size;
			this.regexGroupName = regexGroupName;
			this.scale = scale;
			this.precision = precision;
		}

		/// <summary>
		/// Takes precision before scale, unlike the six-argument overload without a value.
		/// </summary>
		public Param(string regexGroupName, string paramName, string paramType, int size, byte precision, byte scale, object value)
		{
			this.regexGroupName = regexGroupName;
			parameterName = paramName;
			parameterType = paramType;
			this.size = size;
			this.precision = precision;
			this.scale = scale;
			parameterValue = value;
		}
		public Param(string paramName, string paramType, object value) 
		{
			parameterName = paramName;
			parameterType = paramType;
			parameterValue = value;
		}

		public Param(string paramName, string paramType, int size, byte precision, byte scale, object value) 
		{
			parameterName = paramName;
			parameterType = paramType;
			parameterValue = value;
			this.size = size;
			this.precision = precision;
			this.scale = scale;		
		}

	
		/// <summary>
		/// XmlSerializer needs this parameterless constructor, and then sets the properties from
		/// the attributes and text.
		/// </summary>
		public Param() {}
		
		[XmlAttribute("name")]
		public string ParameterName
		{
			get {return parameterName;}
			set {parameterName = value;}
		}

		[XmlIgnore]
		public object Value
		{
			get {return parameterValue;}
			set {parameterValue = value;}
		}

		[XmlAttribute("type")]
		public string DatabaseType
		{
			get {return parameterType;}
			set {parameterType = value;}
		}

		[XmlAttribute("size")]
		public int Size
		{
			get {return size;}
			set {size = value;}
		}

		[XmlAttribute("precision")]
		public byte Precision
		{
			get {return precision;}
			set {precision = value;}
		}

		[XmlAttribute("scale")]
		public byte Scale
		{
			get {return scale;}
			set {scale = value;}
		}

		[XmlAttributeAttribute("format")]
		public string Format
		{
			get {return format;}
			set {format = value;}
		}

		[XmlText]
		public string RegexGroupName
		{
			get {return regexGroupName;}
			set {regexGroupName = value;}
		}
	
		/// <summary>
		/// Delegates to Utils.TypeConverter; OracleImporterCommand casts the result to OracleType
		/// when it binds the parameter.
		/// </summary>
		public object GetDatabaseTypeAsObject()
		{
			return new Utils.TypeConverter().GetDatabaseTypeFromString(this.DatabaseType);
		}		
	}

	/// <summary>
	/// Order matters: OracleImporterCommand adds its parameters in this order and then addresses
	/// each one by the same index.
	/// </summary>
	[XmlTypeAttribute("Parameters")]
	public class ParamsCollection : CollectionBase
	{		
		public int Add(Param prm)
		{
			return List.Add(prm);
		}

		public void Remove(Param prm)
		{
			List.Remove(prm);
		}

		public Param this [int idx]
		{
			get {return (Param) List[idx];}
			set {List[idx] = value;}
		}

		/// <summary>
		/// Scans linearly with the ordinal, case-sensitive == on ParameterName and returns the
		/// first match, so with duplicate names the later ones are unreachable by name; returns
		/// null when no name matches.
		/// </summary>
		public Param this [string paramName]
		{
			get 
			{
				int i = 0, cnt = List.Count;

				for (; i < cnt && ((Param) List[i]).ParameterName != paramName; i++);
				if (i >= cnt)
					return null;
				else
					return (Param) List[i];
			}
			set 
			{
				// When no name matches, the setter does nothing rather than appending.
				int i = 0, cnt = List.Count;
			
				for (; i < cnt && ((Param) List[i]).ParameterName != paramName; i++);
				if (i < cnt)
					List[i] = value;
			}
		}

		public int IndexOf(Param p)
		{
			return List.IndexOf (p);
		}
		public ParamsCollection() {}
	}

	/// <summary>
	/// Wraps a compiled Regex together with a name; the Regex element carries the name as an
	/// attribute and the pattern as its text.
	/// </summary>
	[XmlTypeAttribute("Regex")]
	public class RegexExtent
	{
		/// <summary>
		/// Every constructor assigns r, and the Pattern setter depends on this because it reads
		/// r.Options.
		/// </summary>
		protected System.Text.RegularExpressions.Regex r;

		private string regexName = "";

		private string pattern = "";

		public RegexExtent() 
		{
			// Compiles the empty pattern with Multiline so that XmlSerializer can create the
			// object and then assign Pattern; Multiline lets ^ and $ match at each line break.
			r = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Multiline);
		}
		
		public RegexExtent(string pattern) 
		{
			this.pattern = pattern;
			r = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Multiline);
		}

		public RegexExtent(string pattern, string regexName) 
		{
			this.RegexName = regexName;
			this.pattern = pattern;
			r = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Multiline);
		}

		/// <summary>
		/// This is the only constructor that takes options other than Multiline.
		/// </summary>
		public RegexExtent(string pattern, string regexName, System.Text.RegularExpressions.RegexOptions regexOptions) 
		{
			this.RegexName = regexName;
			this.pattern = pattern;
			r = new System.Text.RegularExpressions.Regex(pattern, regexOptions);
		}

		[XmlAttribute("name")]
		public string RegexName
		{
			get {return regexName;}
			set {regexName = value;}
		}
		
		[XmlText]
		public string Pattern
		{
			get {return pattern;}
			// Recompiles the regex with the options already in use, so options from the
			// four-argument constructor survive a pattern change; an invalid pattern throws
			// ArgumentException.
			set 
			{
				pattern = value;
				r = new System.Text.RegularExpressions.Regex(pattern, r.Options);
			}
		}

		public System.Text.RegularExpressions.Match Match(string input)
		{
			return r.Match(input);
		}

		public bool IsMatch(string input)
		{
			return r.IsMatch(input);
		}

	}

	/// <summary>
	/// The order of items is the order in which RegexFetcher tries the regexes against a file's
	/// content.
	/// </summary>
	[XmlTypeAttribute("Regexes")]
	public class RegexesCollection : CollectionBase
	{		
		public int Add(RegexExtent prm)
		{
			return List.Add(prm);
		}

		public void Remove(RegexExtent prm)
		{
			List.Remove(prm);
		}

		public RegexExtent this [int idx]
		{
			get {return (RegexExtent) List[idx];}
			set {List[idx] = value;}
		}

		/// <summary>
		/// Finds the first item whose RegexName equals the key, with an ordinal comparison; the
		/// getter returns null and the setter does nothing when no item matches.
		/// </summary>
		public RegexExtent this [string regexExtentName]
		{
			get 
			{
				int i = 0, cnt = List.Count;

				for (; i < cnt && ((RegexExtent) List[i]).RegexName != regexExtentName; i++);
				if (i >= cnt)
					return null;
				else
					return (RegexExtent) List[i];
			}
			set 
			{
				int i = 0, cnt = List.Count;
			
				for (; i < cnt && ((RegexExtent) List[i]).RegexName != regexExtentName; i++);
				if (i < cnt)
					List[i] = value;
			}
		}

		public int IndexOf(RegexExtent p)
		{
			return List.IndexOf (p);
		}

		public RegexesCollection() {}
	}


	/// <summary>
	/// Holds rows of parameters, one ParamsCollection per row; row 0 is exposed as RootParams.
	/// </summary>
	public class RowsCollection : CollectionBase 
	{
		
		public int Add(ParamsCollection prms)
		{
			return List.Add(prms);
		}

		public void Remove(ParamsCollection prms)
		{
			List.Remove(prms);
		}

		public ParamsCollection this [int idx]
		{
			get {return (ParamsCollection) List[idx];}
			set {List[idx] = value;}
		}

		public ParamsCollection RootParams
		{
			get
			{
				// Reading RootParams on an empty collection adds an empty row, so a mere read
				// raises Count from 0 to 1.
				if (List.Count == 0) 
					List.Add(new ParamsCollection ());

				return (ParamsCollection) List[0];
			}
			set
			{
				// Replaces row 0 if it exists; otherwise appends the value as the first row.
				if (List.Count > 0) 
					List[0] = value;
				else
					List.Add(value);
			}
		}
	}


	public class CommandsCollection : CollectionBase
	{		
		public CommandsCollection() {}

		public int Add(IImporterCommand cmd)
		{
			return List.Add(cmd);
		}

		public void Remove(IImporterCommand cmd)
		{
			List.Remove(cmd);
		}

		public IImporterCommand this [int idx]
		{
			get {return (IImporterCommand) List[idx];}
			set {List[idx] = value;}
		}

		/// <summary>
		/// The node's assembly and class attributes choose one command type for all child elements;
		/// each child is deserialized as one command and appended after any existing items, and the
		/// method returns this. A missing attribute leaves Attributes[...] null, so reading .Value
		/// throws NullReferenceException.
		/// </summary>
		public CommandsCollection Deserialize(System.Xml.XmlNode node)
		{
			string assembly = node.Attributes["assembly"].Value;
			string className = node.Attributes["class"].Value;

			Type t = Utils.TypeConverter.LoadTypeFromAssembly(assembly, className);
			

			System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer (t);		

			System.Xml.XmlNodeReader r;
			foreach(System.Xml.XmlNode n in node) 
			{
				r = new System.Xml.XmlNodeReader(n);
				Add((IImporterCommand) x.Deserialize(r));
				r.Close();
			}

			return this;
		}
	}	

	/// <summary>
	/// ParamBuilder and Commands are XmlIgnore, so XmlSerializer keeps only their raw elements in
	/// paramNode and cmdsNode; Deserialize turns these into objects afterwards.
	/// </summary>
	public abstract class ImporterBase : IImporter
	{
		protected string cnnString;

		protected IParamBuilder paramBuilder;

		protected System.Xml.XmlNode paramNode;
		
		protected System.Xml.XmlNode cmdsNode;

		[XmlElement("ConnectionString")]
		public string ConnectionString
		{
			get {return cnnString;}
			set {cnnString = value;}
		}

		[XmlAnyElementAttribute("ParamBuilder")]
		public System.Xml.XmlNode paramBuilderNode
		{
			get {return paramNode;} 
			set {paramNode = value;}
		}

		[XmlIgnoreAttribute()]
		public IParamBuilder ParamBuilder
		{
			get {return paramBuilder;}
			set {paramBuilder = value;}
		}
				
		[XmlAnyElementAttribute("Commands")]
		public System.Xml.XmlNode commandsNode
		{
			get {return cmdsNode;} 
			set {cmdsNode = value;}
		}

		[XmlIgnoreAttribute()]
		public CommandsCollection Commands
		{
			get {return commands;}
			set {commands = value;}
		}

		/// <summary>
		/// Runs in three phases: it deserializes the concrete importer type named by the node, then
		/// the param builder from the raw ParamBuilder element, then appends commands from the raw
		/// Commands element.
		/// </summary>
		public static ImporterBase Deserialize(System.Xml.XmlNode node)
		{
			string assembly = node.Attributes["assembly"].Value;
			string className = node.Attributes["class"].Value;
			
			Type t;
			XmlSerializer x;
			XmlNodeReader r;
			ImporterBase ret;

			t = Utils.TypeConverter.LoadTypeFromAssembly(assembly, className);
			x = new System.Xml.Serialization.XmlSerializer (t);		
			r = new XmlNodeReader(node);

			ret = (ImporterBase) x.Deserialize(r);
			r.Close();

			// Deserialize ParamBuilder...

			assembly = ret.paramBuilderNode.Attributes["assembly"].Value;
			className = ret.paramBuilderNode.Attributes["class"].Value;
			
			t = Utils.TypeConverter.LoadTypeFromAssembly(assembly, className);
			x = new System.Xml.Serialization.XmlSerializer (t);		
			r = new XmlNodeReader(ret.paramBuilderNode);

			ret.ParamBuilder = (IParamBuilder) x.Deserialize(r);
			r.Close();

			// The field initializer for commands keeps Commands non-null here, so commands parsed
			// from the element are appended to it.
			ret.Commands.Deserialize(ret.commandsNode);
			return ret;
		}

		protected CommandsCollection commands = new CommandsCollection();
		
		protected ImporterBase() {}		

		public abstract void Open();
		public abstract void Close();
		/// <summary>
		/// r and m are the content regex and its match, fr and fm the filename regex and its match;
		/// OracleImporter returns the sum of rows affected.
		/// </summary>
		public abstract int Import(RegexExtent r, RegexExtent fr, System.Text.RegularExpressions.Match m, System.Text.RegularExpressions.Match fm);



	}
}
