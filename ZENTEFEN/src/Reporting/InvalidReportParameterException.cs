/*
 * Exception for a report parameter problem; passes the name to the base and keeps the given
 * WordReportModule.
 */
namespace ZENTEFEN.Reporting;

public class InvalidReportParameterException : EBaseException
{
	public WordReportModule wordReportModule;

	public InvalidReportParameterException(string name, WordReportModule w)
		: base(name)
	{
		wordReportModule = w;
	}
}
