using System.Text.RegularExpressions;

namespace RegexImporter.Common
{
	/// <summary>
	/// Gives the parameters of a command their values from a content match m and a file-name
	/// match fm.
	/// </summary>
	public interface IParamBuilder
	{
		RowsCollection CreateParams(ParamsCollection buildParameters, Match m, Match fm);
	}
}
