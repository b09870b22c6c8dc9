/*
 * Keeps registries of Word report tokens and serves them to the rendering side through
 * IWordReportSupplier. Subclasses set a heading with AddHeaderToken and then register text and
 * section tokens under it. Each token carries a delegate that GetText or GetItems invokes by token
 * name. The virtual members give defaults for naming, variants and parameters.
 * MergeModuleParameterList rebuilds a module's parameter list from token name triples.
 */
using System;
using System.Collections.Generic;
using static ZENTEFEN.Reporting.EpassConsultingReport;
using ZENTEFEN.Reporting;
using System.Windows.Forms;
using ZENTEFEN.UI;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Reporting
{
  /// <summary>
  /// WordReporting-Funktionen
  /// Dies ist die Schnittstelle für das CDB-Reporting 
  /// Die Programmteile zum Management des Reports (Reporting-Manager, 
  /// Report-Generator und der eigentliche Report-Generator) werden von diesem Api-Type gesteuert.
  /// 
  /// Die Word-Tokens und Klassenfunktionen für die verschiedenen Typen von CDB-Reports werden mit Hilfe dieses API-Typs 
  /// in die verschiedenen CDB-Reports-Programme eingebunden werden
  /// </summary>
  public class ReportingApiType : ReportTypeBase, IWordReportSupplier
  {
    public ReportingApiType()
      : base(null)
    {
      Init();
    }

    private WordReportModule wordReportModule;
    public bool SuppressInvalidTokenErrors;

    // Xml-Elemente für Rendern nach Word
    public readonly Dictionary<string, ReportGeneratorToken> WordTokensText = new Dictionary<string, ReportGeneratorToken>();
    /// <summary>
    /// Section tokens keyed by primary name and by each legacy name, with all keys pointing to the
    /// same token object.
    /// </summary>
    public readonly Dictionary<string, ReportGeneratorToken> WordTokensSection = new Dictionary<string, ReportGeneratorToken>();
    /// <summary>
    /// Groups primary section-token names by heading; legacy names never appear here.
    /// </summary>
    public readonly Dictionary<string, List<string>> WordTokensByHeader = new Dictionary<string, List<string>>();
    public readonly Dictionary<string, List<string>> WordTokensByHeaderText = new Dictionary<string, List<string>>();
    /// <summary>
    /// Starts empty, so tokens registered before any heading are grouped under the empty key.
    /// </summary>
    private string _currentHeader = "";

    #region Überschreibbare Methoden

    /// <summary>
    /// Items einer Gruppe bzw. der Gruppe nach gewissen Kriterien anpassen.
    /// Z.B. für Iterations- und Variantenfähigkeit.
    /// </summary>
    /// <param name="group">Die aktuelle Gruppe</param>
    public virtual void ParameterizeGroup<ReportType, VariantType>(RGroup2015<ReportType, VariantType> group, String id, PrintParameters printParameters)
      where ReportType : ReportingApiType
      where VariantType : ZENTEFEN.PDM.EObject
    { }

    /// <summary>
    /// Abstrakter Bericht bekommt Gelegenheit, Report-Item zu verändern.
    /// Z.B. für Iterations- und Variantenfähigkeit.
    /// </summary>
    public virtual void ParameterizeItem<ReportType, VariantType>(RItem2015<ReportType, VariantType> item, String id, PrintParameters printParameters)
      where ReportType : ReportingApiType
      where VariantType : ZENTEFEN.PDM.EObject
    { }

    /// <summary>
    /// Name des Report-Dokuments, z.B. "Excel-Report", Wird im OutputDlg als Default verwendet, kann vom Benutzer aber angepasst werden.
    /// </summary>
    public virtual String GetDocumentName()
    {
      return "DefaultOutput";
    }

    /// <summary>
    /// Fußzeilentext des Report-Dokuments.
    /// </summary>
    public virtual String GetFooterText()
    {
      return "";
    }

    public virtual string GetProjectName()
    {
      return "DefaultProject";
    }
    /// <summary>
    /// Zusatzstrings für die Parameterverwaltung im ConsultingReport (z.B. Dropdown-Auswahl für Section-Nummer)
    /// </summary>
    public virtual List<ESelectChoice> GetParameterColumn2(Parameter para)
    { return null; }

    /// <summary>
    /// The default returns a plain new base instance, so MergeModuleParameterList sees only tokens
    /// that a subclass override registers.
    /// </summary>
    public virtual IWordReportSupplier MakeWordReportSupplier(bool suppress, bool adhocMode)
    {
      return new ReportingApiType();
    }

    public virtual List<ESelectChoice> GetVariantList()
    {
      return new List<ESelectChoice>();
    }

    public virtual void MergeModuleParameterList(Module module, List<String[]> strList, bool mergeWithOld)
    {
      // An override must return a ReportingApiType, or this cast throws InvalidCastException.
      var repType = (ReportingApiType) MakeWordReportSupplier(true, false);
      // Parameterliste des Moduls versteckt temporär speichern
      var oldParams = ((ZENTEFEN.PDM.EObject) module.parameters).ShallowClone() as EList<Parameter>;

      // Parameterliste löschen 
      module.parameters.Clear();

      // Each entry holds the token type at index 0, the token name at 1 and the parameter name at
      // 2; entries with an unknown type or token add nothing.
      foreach (var p in strList)
      {
        string tokenType = p[0];
        string tokenName = p[1];
        string name = p[2];

        ReportGeneratorToken token = null;
        if (tokenType == RenderEngineWord.tokenText)
        {
          if (!(repType.WordTokensText.TryGetValue(tokenName, out token)))
            token = null;
        }
        else if (tokenType == RenderEngineWord.tokenSection)
        {
          if (!(repType.WordTokensSection.TryGetValue(tokenName, out token)))
            token = null;
        }

        // Only tokens that take a parameter qualify, and a type-plus-name pair already added is
        // skipped, so duplicate entries yield one parameter.
        if (token != null && token.ParameterType != (int)Parameter.ParameterType.None && GetModuleParameter(module.parameters, token.ParameterType, name) == null)
        {
          // kein Undo hier
          Parameter params2 = null;
          // With merging on, the earlier parameter object with the same type and name is reused
          // with its current values instead of creating a new one.
          if (mergeWithOld)
          {
            params2 = GetModuleParameter(oldParams, token.ParameterType, name);
            if (params2 != null)
            {
              module.parameters.Add(params2);
              continue;
            }
          }

          Parameter neu = new Parameter();
          neu.name = name;
          neu.type = token.ParameterType;
          neu.typeName = GetParameterTypeName(token.ParameterType);
          module.parameters.Add(neu);
        }

      }
    }

    /// <summary>
    /// The base maps None to an empty string and every other type to a generic text, so subclasses
    /// override this to name their types.
    /// </summary>
    public virtual string GetParameterTypeName(int parameterType)
    {
      if (parameterType == (int) Parameter.ParameterType.None)
        return "";
      return "unknown parametertype";
    }

    /// <summary>
    /// Returns the first parameter of the given type whose name equals p; a null and an empty name
    /// count as equal.
    /// </summary>
    public virtual Parameter GetModuleParameter(IEnumerable<Parameter> parameters, int type, String p)
    {
      foreach (var para in parameters)
      {
        if (para.type == type)
        {
          if (para.name == p || string.IsNullOrEmpty(para.name) && String.IsNullOrEmpty(p))
            return para;
        }
      }
      return null;
    }
    #endregion Überschreibbare Methoden
    #region Xml-Generator
    /// <summary>
    /// Only the text is kept as the current heading; the headline type is ignored.
    /// </summary>
    protected void AddHeaderToken(string text, RpHeadlineType rpHeadlineType)
    {
      _currentHeader = text;
    }

    /// <summary>
    /// For the name Date the complete token reads "{", tokenText, ":Date}". Dictionary.Add throws
    /// ArgumentException if the name or any legacy name is already registered as a text token.
    /// </summary>
    protected void AddTextToken(string name, string description, int parameterType, GetWordReportTextValue textValue, params string[] legacyNames)
    {
      var rgToken = new ReportGeneratorToken()
      {
        Name = name,
        CompleteToken = "{" + RenderEngineWord.tokenText + ":" + name + "}",
        Description = description,
        ParameterType = parameterType,
        TextValue = textValue,
        SectionValue = null
      };
      WordTokensText.Add(name, rgToken);
      foreach (var lname in legacyNames)
        WordTokensText.Add(lname, rgToken);

      if (!WordTokensByHeaderText.ContainsKey(_currentHeader))
        WordTokensByHeaderText[_currentHeader] = new List<string>();
      WordTokensByHeaderText[_currentHeader].Add(name);
    }

    /// <summary>
    /// Works like AddTextToken but fills the section tables and also stores whether a paragraph
    /// should be inserted after the section.
    /// </summary>
    protected void AddSectionToken(string name, string description, bool suppressInsertParagraphAfter, int parameterType, GetWordReportSectionValue sectionValue, Func<bool> IsValidFunc = null, params string[] legacyNames)
    {
      var rgToken = new ReportGeneratorToken()
      {
        Name = name,
        CompleteToken = "{" + RenderEngineWord.tokenSection + ":" + name + "}",
        Description = description,
        ParameterType = parameterType,
        TextValue = null,
        SectionValue = sectionValue,
        SuppressInsertParagraphAfter = suppressInsertParagraphAfter
      };
      WordTokensSection.Add(name, rgToken);
      foreach (var lname in legacyNames)
        WordTokensSection.Add(lname, rgToken);

      if (!WordTokensByHeader.ContainsKey(_currentHeader))
        WordTokensByHeader[_currentHeader] = new List<string>();
      WordTokensByHeader[_currentHeader].Add(name);
    }
    #endregion Xml-Generator 
    #region IWordReportSupplier
    /// <summary>
    /// Unknown names throw InvalidTokenException. The shared item list is cleared before the
    /// section delegate runs, so the returned list holds only what that delegate adds.
    /// </summary>
    public List<RpItemBase> GetItems(string token, string parameter, ref bool suppressInsertParagraphAfter)
    {
      if (!WordTokensSection.TryGetValue(token, out var reportGeneratorToken))
        throw new InvalidTokenException(token, "Der Abschnitts-Platzhalter ist unbekannt", false);
      suppressInsertParagraphAfter = reportGeneratorToken.SuppressInsertParagraphAfter;

      this.Reporting.Items.Clear();
      reportGeneratorToken.SectionValue(parameter);
      return this.Reporting.Items;
    }

    /// <summary>
    /// Only the None case yields the German notice; other types return the result of
    /// GetParameterTypeName.
    /// </summary>
    public virtual string GetParameterTypeString(ReportGeneratorToken reportGeneratorToken)
    {
      string parameterTyp = "";
      var pType = reportGeneratorToken.ParameterType;
      if (pType == (int) Parameter.ParameterType.None)
        parameterTyp = "Dieser Platzhalter hat keinen Parameter.";
      else
        return GetParameterTypeName(reportGeneratorToken.ParameterType);

      return parameterTyp;
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for unknown names, unlike the TryGetValue lookups in
    /// GetText and GetItems.
    /// </summary>
    public virtual ReportGeneratorToken GetReportGeneratorToken(bool isTextToken, string item)
    {
      if (!isTextToken)
        return WordTokensSection[item];
      else
        return WordTokensText[item];

    }

    /// <summary>
    /// Returns the live dictionaries themselves, so changes made by a caller alter the registry.
    /// </summary>
    public IEnumerable<KeyValuePair<string, List<string>>> GetReportGeneratorTokensByHeader(bool getTextTokens)
    {
      if (!getTextTokens)
        return WordTokensByHeader;
      else
        return WordTokensByHeaderText;
    }

    public virtual uint GetSectionValueParameter(ReportGeneratorToken reportGeneratorToken)
    {
      uint sectionValueParameter = 0;
      try
      {
        var pType = reportGeneratorToken.ParameterType;
      }
      catch (System.Exception)
      {
      }
      return sectionValueParameter;
    }

    /// <summary>
    /// Unknown names throw InvalidTokenException; otherwise the token's text delegate produces the
    /// value from the parameter.
    /// </summary>
    public virtual string GetText(string token, string parameter)
    {
      if (!WordTokensText.TryGetValue(token, out var rgToken))
        throw new InvalidTokenException(token, "Der Text-Platzhalter ist unbekannt", false);
      return rgToken.TextValue(parameter);
    }

    public String GetTokenUseString(ReportGeneratorToken reportGeneratorToken)
    {
      return "";
    }

    public void SetCurrentModule(WordReportModule module)
    {
      wordReportModule = module;
    }

    /// <summary>
    /// The base never suppresses conditional text.
    /// </summary>
    public bool SuppressConditionalText(string token, string parameter)
    {
      return false;
    }
    #endregion IWordReportSupplier 
  }
}
