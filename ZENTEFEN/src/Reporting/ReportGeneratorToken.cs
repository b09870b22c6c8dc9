/*
 * Plain data holder for one report-generator token, with public fields only and no behaviour.
 */
namespace ZENTEFEN.Reporting;

public class ReportGeneratorToken
{
	public string Description;

	public int ParameterType;

	public GetWordReportTextValue TextValue;

	public GetWordReportSectionValue SectionValue;

	public bool SuppressInsertParagraphAfter;

	public string Name;

	public string CompleteToken;
}
