namespace RegexImporter.Common
{
	/// <summary>
	/// One configured statement of an importer. RegMatch is tested against the content regex
	/// name; OnError is Break, Skip or ProceedNext.
	/// </summary>
	public interface IImporterCommand
	{
		string RegMatch { get; }
		string OnError { get; }
		ParamsCollection Parameters { get; set; }
	}
}
