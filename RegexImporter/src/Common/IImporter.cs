using System.Text.RegularExpressions;

namespace RegexImporter.Common
{
	/// <summary>
	/// Writes the matches of a content regex into a database. RegexFetcher opens it, imports every
	/// match and closes it.
	/// </summary>
	public interface IImporter
	{
		void Open();
		void Close();
		int Import(RegexExtent r, RegexExtent fr, Match m, Match fm);
	}
}
