using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// Filtert Elemente eines eingefügten Word-Dokuments (Textbaustein), bevor sie in das Ausgabedokument kommen:
	/// Rechtschreibmarken, gerenderte Seitenumbrüche und Bearbeitungsrechte werden entfernt.
	/// Nicht übernehmbare Inhalte werden in FeaturesAndTextmodulesErrors gemeldet.
	/// </summary>
	public class ElementFilter
	{
		public readonly List<string> FeaturesAndTextmodulesErrors = new List<string>();

		public OpenXmlElement FilterElements(string fileName, OpenXmlElement element)
		{
			// Collected into a list first, since removing elements while enumerating Descendants
			// would disturb the enumeration. Subdocument references below follow the same pattern,
			// with one message per reference.
			var toRemove = element.Descendants().Where(e =>
				e is ProofError || e is LastRenderedPageBreak || e is PermStart || e is PermEnd).ToList();
			foreach (OpenXmlElement e in toRemove)
				e.Remove();

			foreach (SubDocumentReference subDocument in element.Descendants<SubDocumentReference>().ToList())
			{
				FeaturesAndTextmodulesErrors.Add(string.Format(
					ELoc.Get("ElementFilter.SubDocument", "{0}: Filialdokumente werden nicht übernommen."), fileName));
				subDocument.Remove();
			}
			return element;
		}
	}
}
