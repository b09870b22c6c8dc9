using System.Collections.Generic;

namespace ZENTEFEN.Reporting
{
  public delegate string GetWordReportTextValue(string parameter);
  public delegate void GetWordReportSectionValue(string parameter);

  public interface IWordReportSupplier
  {
    void SetCurrentModule(WordReportModule module);

    string GetText(string token, string parameter);

    /// <summary>
    /// The flag is passed by ref so the supplier can set it for the caller alongside the returned
    /// items.
    /// </summary>
    List<RpItemBase> GetItems(string token, string parameter, ref bool suppressInsertParagraphAfter);

    // Gibt für einen bedingten Token editReportTextCondN den Wert des N-ten Programmparameters zurück
    bool SuppressConditionalText(string token, string parameter);

    /// <summary>
    /// Extrahiert den Parameter-Wert (z.B. aus "@inpChartBmi" extrahiert er "10" für den Eingabe-Chart-ID-Zugriff.
    /// </summary>
    uint GetSectionValueParameter(ReportGeneratorToken reportGeneratorToken);
    /// <summary>
    /// Gibt einen Kurztext für den Variablen-Typ des Tokens zurück, z.B. \"Ausgabetabelle\". Wird in der
    /// Tabellenliste eingetragen.
    /// </summary>
    string GetParameterTypeString(ReportGeneratorToken reportGeneratorToken);
    /// <summary>
    /// Gibt einen Langtext für die Verwendung des Tokens zurück, z.B.
    /// "ersetzt den Parameter-Wert \u00ab#outTableBmi#\u00bb im Berichtsvorlagen-Dokument, um ...".
    /// </summary>
    string GetTokenUseString(ReportGeneratorToken reportGeneratorToken);

    IEnumerable<KeyValuePair<string, List<string>>> GetReportGeneratorTokensByHeader(bool v);

    ReportGeneratorToken GetReportGeneratorToken(bool v, string item);
  }

  /// <summary>
  /// These are public fields without initialisers. DocPath and Tag start as null, and NumTokens
  /// starts at 0.
  /// </summary>
  public class WordReportModule
  {
    public string DocPath;
    public object Tag;
    public int NumTokens;
  }
}
