/*
 * Serializable bundle of print flags, a consulting report, reporting settings, a header font style
 * and two directory paths, converted to and from an XML string through XMLSerializer. The
 * constructor fills every nested object with defaults, so a new instance can be serialized right
 * away. FromXml and ToXml are the only members that touch XML.
 */
using System;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Reporting;

[Serializable]
public class ReportingApiProjectData
{
	public ReportingPrintFlags printFlags;

	public EpassConsultingReport consultingReport;

	public ReportingSettings<DummyVariantType> reportingSettings;

	public int wordHeaderFontStyle;

	public string wordvorlagenDir;

	public string reportGeneratorDir;

	/// <summary>
	/// Defaults: DOCX and Excel output on, PDF, debug and detailed output off, no preview printer,
	/// and a header height of 20.
	/// </summary>
	public ReportingApiProjectData()
	{
		printFlags = new ReportingPrintFlags();
		consultingReport = new EpassConsultingReport();
		reportingSettings = new ReportingSettings<DummyVariantType>();
		reportingSettings.name = "";
		reportingSettings.CurrentVariant = new DummyVariantType();
		reportingSettings.isDebug = false;
		reportingSettings.canPdf = false;
		reportingSettings.canDocx = true;
		reportingSettings.canExcel = true;
		reportingSettings.canDetailedOutput = false;
		reportingSettings.showOptionsInPrintDialog = false;
		reportingSettings.dontCloseAfterPreview = true;
		reportingSettings.previewPrinter = "";
		reportingSettings.docxNameWithVariant = false;
		reportingSettings.docxNameWithTime = false;
		reportingSettings.headerHeight = 20.0;
		// The chained assignment gives 20.0 to all four Word page margins and to the left, right
		// and top print margins.
		reportingSettings.printPageMarginLeft = (reportingSettings.printPageMarginRight = (reportingSettings.printPageMarginTop = (reportingSettings.printPageMarginTop = (reportingSettings.wordPageMarginLeft = (reportingSettings.wordPageMarginRight = (reportingSettings.wordPageMarginTop = (reportingSettings.wordPageMarginBottom = 20.0)))))));
	}

	internal static ReportingApiProjectData FromXml(string xml)
	{
		// The deserialized object is cast to this type, so XML describing another type makes the
		// cast throw InvalidCastException.
		return (ReportingApiProjectData)(object)XMLSerializer.DeserializeFromString(xml);
	}

	internal static string ToXml(ReportingApiProjectData rapiPersistentData)
	{
		return XMLSerializer.SerializeToString(rapiPersistentData);
	}
}
