/*
 * Builds a consulting report as a Word document by copying the body of each module document into
 * one output document and replacing brace-delimited placeholders with generated text or blocks,
 * each wrapped in a content control. The control's tag records prefix, parameters and module
 * index, so a later update can render the same content again in place. Merge runs MergeDoWork on a
 * background worker, which hands MakeContent and ChangeHeaderAndFooter to DocumentCreator.
 * MakeContent feeds each module through ProcessWordModule, then FindTokens, MatchTokenAndReplace,
 * ReplaceToken and finally MakeEpt or MakeEps. Update runs UpdateDoWork, which first checks the
 * tags against the current modules with CheckTokenConsistenyBeforeMerging and then re-renders
 * every tagged control. The static _elementFilter and the conditional string passed by reference
 * carry state across all modules of one merge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocProperties = DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties;

namespace ZENTEFEN
{
  namespace Reporting
  {
    /// <summary>
    /// The type parameters are used only to reach FormConsultingReport2&lt;ReportType,
    /// VariantType&gt;.reportingFunctions for message boxes.
    /// </summary>
    static class ReportMergerDocX<ReportType, VariantType> where ReportType : ReportTypeBase where VariantType : PDM.EObject
    {
      /// <summary>
      /// Classifies one piece of a Text element cut up by ParseText. Nothing is plain text. Begin
      /// runs from a '{' to the end of the element without a closing brace. Complete is a whole
      /// "{...}". End is text ending in a '}' whose opening brace lay in an earlier element.
      /// </summary>
      public enum TextState { Nothing, Begin, Complete, End }

      /// <summary>
      /// One piece produced by ParseText. TextElement is the new Text node that ParseText inserted
      /// for that piece, and it is the node later passes edit or remove.
      /// </summary>
      public sealed class TextInfo
      {
        public string Text;
        public TextState State;
        public Text TextElement;
      }

      /// <summary>
      /// Result of MatchToken. Parameter2 is an empty string, not null, when the token has no
      /// second colon part.
      /// </summary>
      public sealed class TokenInfo
      {
        public string Prefix;
        public string Parameter1;
        public string Parameter2;
      }

      /// <summary>
      /// The signature MatchTokenAndReplace fulfils. The conditional is passed by ref so a command
      /// token can switch conditional text on or off for everything processed after it.
      /// </summary>
      public delegate void TokenFoundDelegate(string token, Text textToChange, TextInfo textInfo, int wordmodulIdx, UintIdSupplier imageIdSupplier, StringIdSupplier partIdSupplier, ref string conditional, IWordReportSupplier wordReportSupplier, bool lockTokensForUpdate, WordprocessingDocument outputDocument, List<WordReportModule> wordReportModules, double printWidth, EBackgroundWorker eBackgroundWorker);


      public sealed class MergeConfig
      {
        public string TemplateFilename;
        public string OutputFilename;
        public IWordReportSupplier WordReportSupplier;
        public List<WordReportModule> WordReportModules;
        public bool UpdateFieldsOnOpen;
        /// <summary>
        /// When true, generated content controls get SdtContentLocked, with the one exception made
        /// in GetLockingValue.
        /// </summary>
        public bool LockTokensForUpdate;
        public bool UseSpecialHeaderAndFooterForFirstPage;
      }

      /// <summary>
      /// OutputFilename is an already merged document that is edited in place. WordReportModules
      /// must be in the same order as at merge time, because each control's tag stores a module
      /// index into this list.
      /// </summary>
      public sealed class UpdateConfig
      {
        public string OutputFilename;
        public IWordReportSupplier WordReportSupplier;
        public List<WordReportModule> WordReportModules;
      }

      public sealed class MergeAndUpdateResult
      {
        /// <summary>
        /// Null when the merge or update succeeded; otherwise the German error text to show the
        /// user.
        /// </summary>
        public string MessageToShow;
        public string Filename { get; set; }
      }

      /// <summary>
      /// Passed through DocumentCreator as an untyped argument to both callbacks. Conditional is a
      /// field rather than a property so it can be passed by ref and keep its value from one module
      /// to the next.
      /// </summary>
      private sealed class DocumentCreatorArgument
      {
        public List<WordReportModule> WordReportModules;
        public EBackgroundWorker EBackgroundWorker;
        public IWordReportSupplier WordReportSupplier;
        public string Conditional;
        public bool LockTokensForUpdate;
      }

      /// <summary>
      /// Replaced by a new instance at the start of every Merge and read after CreateDocument for
      /// its list of unsupported features. Update does not use it.
      /// </summary>
      private static ElementFilter _elementFilter;

      /// <summary>
      /// Starts the merge on a status-window background worker. The handler receives a
      /// MergeAndUpdateResult in e.Result, and filename is passed through to it unchanged.
      /// </summary>
      public static void Merge(MergeConfig config, RunWorkerCompletedEventHandler runWorkerCompletedEventHandler, string filename)
      {
        _elementFilter = new ElementFilter();

        var worker = new EBackgroundWorker
        {
          ShowStatusWindow = true,
          WorkerReportsProgress = true,
          WorkerSupportsCancellation = true,
          Title = "Beratungsbericht erzeugen"
        };
        worker.DoWork += MergeDoWork;
        worker.RunWorkerCompleted += runWorkerCompletedEventHandler;
        // The argument is wrapped in a one-element object array, which is exactly the shape
        // MergeDoWork checks for.
        worker.RunWorkerAsyncAndShowDialog(new object[] { new MergeDoWorkArguments
        {
          Config = config, EBackgroundWorker = worker, Filename = filename
        } });
      }

      private sealed class MergeDoWorkArguments
      {
        public MergeConfig Config;
        public EBackgroundWorker EBackgroundWorker;
        public string Filename { get; set; }
      }

      /// <summary>
      /// Runs on the worker. If the argument has the wrong shape, it returns without setting
      /// Result. Otherwise every exception from document creation becomes MessageToShow instead of
      /// propagating.
      /// </summary>
      private static void MergeDoWork(object sender, DoWorkEventArgs args)
      {
        if (!(args.Argument is object[] array) || array.Length != 1)
          return;

        if (!(array[0] is MergeDoWorkArguments arguments))
          return;

        string errorMessage = null;
        try
        {
          DocumentCreator.Config config = new DocumentCreator.Config
          {
            TemplateFileName = arguments.Config.TemplateFilename,
            OutputFileName = arguments.Config.OutputFilename,
            DocxSectionProperties = new DocxSectionProperties { PrintHeaderAndFooter = true, UseSpecialHeaderAndFooterForFirstPage = arguments.Config.UseSpecialHeaderAndFooterForFirstPage },
            UpdateFieldsOnOpen = arguments.Config.UpdateFieldsOnOpen,
            ChangeHeaderAndFooter = ChangeHeaderAndFooter,
            MakeContent = MakeContent,
            CopyStyleDefinitionPartAndNumberingDefinitionPart = true,
            Argument = new DocumentCreatorArgument
            {
              WordReportModules = arguments.Config.WordReportModules,
              WordReportSupplier = arguments.Config.WordReportSupplier,
              Conditional = null,
              EBackgroundWorker = arguments.EBackgroundWorker,
              LockTokensForUpdate = arguments.Config.LockTokensForUpdate
            },
            InformAboutPageSizeAndMargins = delegate(double width, double height, double left, double right, double top, double bottom)
            {
              // 0.0176388… is 25.4 / 1440, which converts twentieths of a point to millimetres.
              // For example, an A4 width of 11906 with 1417 left and right gives 9072 × 0.017639 ≈
              // 160 mm of printable width.
              Reporting.MaximumWidth = (width - left - right) * 0.017638888888888888;
            },
            IAmInMergingMode = true

          };

          DocumentCreator.CreateDocument(config);

          // Aggregate throws on an empty sequence, so the Count check is also what keeps the join
          // safe. The collected feature errors are shown after the document has been written, and
          // the merge still counts as successful.
          if (_elementFilter.FeaturesAndTextmodulesErrors.Count > 0)
          {
            var text = _elementFilter.FeaturesAndTextmodulesErrors.Aggregate((string workingSentence, string next) => workingSentence + "\n" + next);
            FormConsultingReport2<ReportType, VariantType>.reportingFunctions.ShowMessageBox("Leider werden folgende Feature noch nicht unterstützt:\n" + text + "\nDie entsprechenden Inhalte wurden nicht in das Ausgabedokument übernommen.");
          }
        }
        catch (IOException ex)
        {
          // An IOException most often means the output file is still open in Word, which the
          // message asks the user to close.
          errorMessage = "Ein Ein-/Ausgabefehler ist aufgetreten: \"" + ex.Message + "\"\nWenn Sie die Datei noch in Word geöffnet haben, schließen Sie sie bitte.";
        }
        catch (InvalidReportParameterException exc)
        {
          errorMessage = string.Format("Beim Verarbeiten von Textmodul '{0}' ist ein Fehler aufgetreten:\n{1}", exc.wordReportModule.DocPath, exc.Message);
        }
        catch (Exception ex)
        {
          errorMessage = "Beim Erzeugen des Beratungsberichtes ist ein Fehler aufgetreten: " + ex.Message;
        }

        // Set on every path that got past the argument checks, so the completion handler can rely
        // on Result being a MergeAndUpdateResult.
        args.Result = new MergeAndUpdateResult
        {
          MessageToShow = errorMessage,
          Filename = arguments.Filename
        };
      }

      /// <summary>
      /// DocumentCreator calls this to fill the output body. The modules are processed in list
      /// order, and their index is what ends up in every content-control tag.
      /// </summary>
      private static void MakeContent(WordprocessingDocument outputDocument, PageSize pageSize, PageMargin pageMargin, StringIdSupplier partIdSupplier, UintIdSupplier imageIdSupplier, object argument)
      {
        if (!(argument is DocumentCreatorArgument arg))
          return;

        // One MergeDicts instance is shared by all modules, so bookmark, style and numbering
        // mappings accumulate over the whole report.
        MergeDicts dicts = new MergeDicts(outputDocument);

        // This is the same conversion to millimetres as the InformAboutPageSizeAndMargins
        // delegate, computed here from the section's page size and margins.
        double printWidth = 0.017638888888888888 * ((uint)pageSize.Width - (uint)pageMargin.Left - (uint)pageMargin.Right);

        for (int i = 0; i < arg.WordReportModules.Count; i++)
        {
          WordReportModule wordModule = arg.WordReportModules[i];
          ProcessWordModule(wordModule, i, partIdSupplier, imageIdSupplier, arg.WordReportSupplier, ref arg.Conditional, outputDocument, arg.WordReportModules, arg.EBackgroundWorker, dicts, arg.LockTokensForUpdate, printWidth);
          // On cancellation the loop stops and AdjustRefs is skipped, leaving REF fields pointing
          // at bookmark names as they were before renaming.
          if (arg.EBackgroundWorker.CancellationPending)
            return;
        }

        // This runs only after all modules are appended, so a REF field can be redirected to a
        // bookmark that a later module defined and that was renamed during copying.
        foreach (OpenXmlElement openXmlElement in outputDocument.MainDocumentPart.Document.Body.ChildElements)
          AdjustRefs(openXmlElement, dicts);
      }

      /// <summary>
      /// Opens one module read-only and appends each of its top-level body elements to the output,
      /// then resolves that element's resources and tokens.
      /// </summary>
      private static void ProcessWordModule(WordReportModule wordModule, int index, StringIdSupplier partIdSuppplier, UintIdSupplier imageIdSupplier, IWordReportSupplier wordReportSupplier, ref string conditional, WordprocessingDocument outputDocument, List<WordReportModule> wordReportModules, EBackgroundWorker eBackgroundWorker, MergeDicts dicts, bool lockTokensForUpdate, double printWidth)
      {
        using (WordprocessingDocument wordModuleDocument = WordprocessingDocument.Open(wordModule.DocPath, false))
        {
          // Must come before FindTokens so the supplier resolves this module's parameters when
          // tokens are rendered.
          wordReportSupplier.SetCurrentModule(wordModule);

          int count = wordModuleDocument.MainDocumentPart.Document.Body.ChildElements.Count;

          int counter = 0;
          foreach (OpenXmlElement element in wordModuleDocument.MainDocumentPart.Document.Body.ChildElements)
          {
            string oldConditional = conditional;
            // Deep clone, so the module file is never changed. The filter may strip unsupported
            // content and records what it dropped.
            OpenXmlElement newElement = _elementFilter.FilterElements(wordModule.DocPath, element.CloneNode(true));
            // The element is appended first and then adjusted in place. The following calls
            // receive both the module document and the output document to map ids, styles,
            // numbering, footnotes, links and images.
            outputDocument.MainDocumentPart.Document.Body.Append(newElement);
            MergeTools.AdjustBookmarkIds(newElement, dicts);
            MergeTools.AdjustSectionProperties(newElement);
            MergeTools.CopyLinks(wordModuleDocument, newElement, partIdSuppplier, outputDocument);
            MergeTools.CopyImages(wordModuleDocument, newElement, partIdSuppplier, imageIdSupplier, outputDocument);
            MergeTools.CopyUsedStyles(wordModuleDocument, newElement, dicts, outputDocument);
            MergeTools.CopyNumberingDefinitions(wordModuleDocument, newElement, dicts, outputDocument);
            MergeTools.CopyFootnotes(wordModuleDocument, newElement, dicts, outputDocument);
            // Tokens are replaced after the resources are copied. A command token inside this
            // element may change conditional.
            FindTokens(newElement, MatchTokenAndReplace, index, imageIdSupplier, partIdSuppplier, ref conditional, wordReportSupplier, lockTokensForUpdate, outputDocument, wordReportModules, printWidth, eBackgroundWorker);

            bool conditionalChanged = oldConditional != conditional;

            // The element is dropped when the active condition suppresses text, and also when the
            // element itself changed the condition. That is how a paragraph holding a start or end
            // command disappears. For example, a conditional going from null to some name removes
            // the paragraph with the start token, while the following paragraphs are kept or
            // dropped by CurrentConditionValid.
            if (!CurrentConditionValid(conditional, wordReportSupplier) || conditionalChanged)
              newElement.Remove();

            // Overall percentage: each module owns an equal share, and the elements divide that
            // share. For example, with 4 modules, index 1, counter 5 and count 10, this gives 25 +
            // 100·5/10/4 = 37.5, reported as 37. An empty module never enters the loop, so count
            // is never used as a divisor when it is zero.
            int v = (int)(100.0 / wordReportModules.Count * index + 100.0 * counter++ / count / wordReportModules.Count);
            eBackgroundWorker.ReportProgress(v);
            if (eBackgroundWorker.CancellationPending)
              return;
          }

          // Reports the module's end mark, for example 50 after the second of four modules.
          eBackgroundWorker.ReportProgress((index + 1) * 100 / wordReportModules.Count);
        }
      }

      /// <summary>
      /// Rewrites REF field codes whose bookmark was renamed while copying. Only a FieldCode
      /// element whose own text begins with REF and the name is examined. Replace changes every
      /// occurrence of the old name within that code text, for example " REF old \h " becomes " REF
      /// new \h ".
      /// </summary>
      private static void AdjustRefs(OpenXmlElement element, MergeDicts dicts)
      {
        element.Descendants<FieldCode>().ToList().ForEach((FieldCode code) =>
        {
          string originalText = code.Text ?? "";
          var regex = new System.Text.RegularExpressions.Regex(@"^\s*REF\s+(\w+)");

          var match = regex.Match(originalText);
          if (match.Success)
          {
            string bookmarkName = match.Groups[1].Value;
            if (dicts.BookmarkNameMap.ContainsKey(bookmarkName))
            {
              code.Text = originalText.Replace(bookmarkName, dicts.BookmarkNameMap[bookmarkName]);
            }
          }
        });
      }

      /// <summary>
      /// Works on a snapshot of the paragraphs, because token replacement can remove whole
      /// paragraphs. Each paragraph gets three passes. The first joins a token typed across several
      /// Text elements into the Text where it begins. The second gives every run child its own run.
      /// The third hands each token to the delegate.
      /// </summary>
      public static void FindTokens(OpenXmlElement openXmlElement, TokenFoundDelegate tokenFoundDelegate, int wordmodulIdx, UintIdSupplier imageIdSupplier, StringIdSupplier partIdSupplier, ref string conditional, IWordReportSupplier wordReportSupplier, bool lockTokensForUpdate, WordprocessingDocument outputDocument, List<WordReportModule> wordReportModules, double printWidth, EBackgroundWorker eBackgroundWorker)
      {
        // Bereinige Runs mit gesplitteten Tokens
        foreach (Paragraph paragraph in new List<Paragraph>(MergeTools.FindAllParagraphs(openXmlElement)))
        {
          // Verbinde gesplittete Texte
          string concatenatedText = "";
          // True between a Begin piece and its matching End piece.
          bool textAccumulation = false;
          Text concatenatedTextOpener = null;
          // Middle pieces are removed only when the End piece arrives. If the paragraph never
          // closes the brace, they stay, and the opener keeps only its own text.
          List<Text> textCloserPartsToGetRemoved = new List<Text>();

          // Schreibe den Text um! joine Elemente, die geöffnet und nicht geschlossen sind
          foreach (Run run in new List<Run>(paragraph.Elements<Run>()))
          {
            // Copied to a list because ParseText replaces each Text element with new ones while
            // the loop runs.
            foreach (Text textElement in new List<Text>(run.Elements<Text>()))
            {
              // Finde Textelemente wo ein öffnender Token aber kein schließender Token ist
              foreach (TextInfo textInfo in ParseText(textElement))
              {
                switch (textInfo.State)
                {
                  case TextState.Nothing:
                    if (textAccumulation == false)
                      break;

                    concatenatedText += textInfo.Text;
                    // Any text between the opening and closing parts belongs to the token and is
                    // removed once the token is joined.
                    textCloserPartsToGetRemoved.Add(textInfo.TextElement);
                    break;
                  case TextState.Begin:
                    // A new opening brace restarts the token text from this piece.
                    concatenatedText = textInfo.Text;
                    textAccumulation = true;
                    concatenatedTextOpener = textInfo.TextElement;
                    break;
                  case TextState.Complete:
                    concatenatedText = "";
                    textAccumulation = false;
                    break;
                  case TextState.End:
                    if (textAccumulation == false)
                      break;

                    concatenatedText += textInfo.Text;
                    // The opener's Text now holds the whole token, for example "{" + "abc:x" + "}"
                    // from three runs, so the third pass sees it as Complete.
                    concatenatedTextOpener.Text = concatenatedText;
                    textInfo.TextElement.Remove();
                    foreach (var clp in textCloserPartsToGetRemoved)
                      clp.Remove();
                    textCloserPartsToGetRemoved.Clear();
                    concatenatedText = "";
                    textAccumulation = false;
                    break;
                }
              }
            }
          }

          // Öffne geschlossene Textelementstrukturen 
          foreach (Run run in new List<Run>(paragraph.Elements<Run>()))
          {
            // RunProperties normally comes first, so every later child gets a clone of it, and
            // each new run keeps the original formatting.
            RunProperties runProperties = null;
            List<Run> newRuns = new List<Run>();

            // Versehe jede Elementstruktur mit eigenem run-Element und korrektem Formating
            foreach (OpenXmlElement child in run.ChildElements)
            {
              if (child is RunProperties)
                runProperties = child as RunProperties;
              else
                newRuns.Add(new Run((OpenXmlElement)child.Clone()) { RunProperties = runProperties == null ? null : (RunProperties)runProperties.Clone() });
            }

            if (run.Parent != null)
            {
              foreach (var runToAdd in newRuns)
                run.Parent.InsertBefore(runToAdd, run);
              // Runs without a parent are skipped, and their split copies are never inserted.
              run.Parent.RemoveChild(run);
            }
          }

          { // Ersetze alle Tokens, denen keine Textelemente in die Quere kommen
            // Same accumulation as the first pass, for tokens that the first pass left spread over
            // several pieces.
            string concatenatedToken = "";
            bool accumulatingActive = false;
            Text firstConcatenatedTokenText = null;
            List<Text> claimedTokenPartsToGetRemoved = new List<Text>();

            // Suche alle Tokens und ersetze sie jeweils im Komplex
            foreach (Run run in new List<Run>(paragraph.Elements<Run>()))
            {
              foreach (Text textElement in new List<Text>(run.Elements<Text>()))
              {
                // Abarbeiten aller Platzhalter
                foreach (TextInfo textInfo in ParseText(textElement))
                {
                  switch (textInfo.State)
                  {
                    case TextState.Nothing:
                      if (accumulatingActive == false)
                        break;

                      concatenatedToken += textInfo.Text;
                      claimedTokenPartsToGetRemoved.Add(textInfo.TextElement);
                      break;
                    case TextState.Begin:
                      concatenatedToken = textInfo.Text;
                      accumulatingActive = true;
                      firstConcatenatedTokenText = textInfo.TextElement;
                      break;
                    case TextState.Complete:
                      // The delegate may replace the Text's run or the whole paragraph, and it may
                      // change conditional.
                      tokenFoundDelegate(textInfo.Text, textInfo.TextElement, textInfo, wordmodulIdx, imageIdSupplier, partIdSupplier, ref conditional, wordReportSupplier, lockTokensForUpdate, outputDocument, wordReportModules, printWidth, eBackgroundWorker);
                      concatenatedToken = "";
                      accumulatingActive = false;
                      break;
                    case TextState.End:
                      if (accumulatingActive == false)
                        break;

                      concatenatedToken += textInfo.Text;
                      // The delegate gets the opening piece's Text as the node to replace. The
                      // closing and middle pieces are removed only after it returns.
                      tokenFoundDelegate(concatenatedToken, firstConcatenatedTokenText, textInfo, wordmodulIdx, imageIdSupplier, partIdSupplier, ref conditional, wordReportSupplier, lockTokensForUpdate, outputDocument, wordReportModules, printWidth, eBackgroundWorker);
                      concatenatedToken = "";
                      accumulatingActive = false;

                      textInfo.TextElement.Remove();
                      foreach (var clp in claimedTokenPartsToGetRemoved)
                        clp.Remove();
                      claimedTokenPartsToGetRemoved.Clear();
                      break;
                  }
                }
              }
            }
          }
        }
      }

      /// <summary>
      /// A character state machine that cuts the element into pieces. Every piece, including a
      /// final piece that may be empty, becomes a new Text with preserved spaces inserted before
      /// the original. The original is then removed. For example, "ab{x:y}c{d" yields Nothing "ab",
      /// Complete "{x:y}", Nothing "c" and Begin "{d". A '{' inside an open token is kept as text,
      /// so "{a{b}" is one Complete piece.
      /// </summary>
      private static IEnumerable<TextInfo> ParseText(Text textElement)
      {
        List<TextInfo> textInfos = new List<TextInfo>();
        TextState textState = TextState.Nothing;
        string textString = "";

        foreach (char c in textElement.Text)
        {
          switch (textState)
          {
            case TextState.Nothing:
              if (c == '{')
              {
                // Es wird jeweils ein neues Textelement benutzt, um die Korrespondenzen zwischen Element und Masterelement nicht zu stören
                textInfos.Add(new TextInfo { Text = textString, State = TextState.Nothing, TextElement = textElement.InsertBeforeSelf(new Text(textString) { Space = SpaceProcessingModeValues.Preserve }) });
                textString = "";
                textState = TextState.Begin;
                textString += c.ToString();
              }
              else if (c == '}')
              {
                // A '}' with no open brace in this element closes a token begun in an earlier
                // element. Everything since the last cut goes into the End piece, for example "z}"
                // from "z}w".
                textString += c.ToString();
                textState = TextState.End;
                // Es wird jeweils ein neues Textelement benutzt, um die Korrespondenzen zwischen Element und Masterelement nicht zu stören
                textInfos.Add(new TextInfo { Text = textString, State = textState, TextElement = textElement.InsertBeforeSelf(new Text(textString) { Space = SpaceProcessingModeValues.Preserve }) });
                textString = "";
                textState = TextState.Nothing;
              }
              else
              {
                textString += c.ToString();
              }
              break;
            case TextState.Begin:
              if(c == '}')
              {
                textString += c.ToString();
                // Es wird jeweils ein neues Textelement benutzt, um die Korrespondenzen zwischen Element und Masterelement nicht zu stören
                textInfos.Add(new TextInfo { Text = textString, State = TextState.Complete, TextElement = textElement.InsertBeforeSelf(new Text(textString) { Space = SpaceProcessingModeValues.Preserve }) });
                textString = "";
                textState = TextState.Nothing;
              }
              else
              {
                textString += c.ToString();
              }
              break;
            default:
              // Unreachable in practice, because End is reset to Nothing right after its piece is
              // added.
              throw new ArgumentOutOfRangeException();
          }
        }

        // Es wird jeweils ein neues Textelement benutzt, um die Korrespondenzen zwischen Element und Masterelement nicht zu stören
        Text last = textElement.InsertBeforeSelf(new Text(textString) { Space = SpaceProcessingModeValues.Preserve });
        // The leftover text keeps the state the loop ended in: Begin if a brace is still open,
        // otherwise Nothing.
        textInfos.Add(new TextInfo { Text = textString, State = textState, TextElement = last });

        // Altes Text-Element wird entfernt
        textElement.Remove();

        return textInfos;
      }

      /// <summary>
      /// A string can contain several tokens, and each one found is rendered against the same Text
      /// element.
      /// </summary>
      public static void MatchTokenAndReplace(string token, Text textToChange, TextInfo textInfo, int wordmodulIdx, UintIdSupplier imageIdSupplier, StringIdSupplier partIdSupplier, ref string conditional, IWordReportSupplier wordReportSupplier, bool lockTokensForUpdate, WordprocessingDocument outputDocument, List<WordReportModule> wordReportModules, double printWidth, EBackgroundWorker eBackgroundWorker)
      {
        var tokenInfos = MatchToken(token);
        foreach (var tokenInfo in tokenInfos)
        {
          ReplaceToken(textToChange, tokenInfo.Prefix, tokenInfo.Parameter1, tokenInfo.Parameter2, wordmodulIdx, imageIdSupplier, partIdSupplier, ref conditional, wordReportSupplier, lockTokensForUpdate, outputDocument, wordReportModules, printWidth, eBackgroundWorker);
        }
      }

      // GROUP 1: Prefix-String - *muss* 3 Zeichen lang sein
      // GROUP 2: Parameter 1 - *kann* beliebig lang sein, allerdings kein Doppelpunkt innerhalb
      // DANN: KOLON
      // GROUP 4: Parameter 2 - *kann* beliebig lang sein, allerdings kein Doppelpunkt innerhalb
      public static IEnumerable<TokenInfo> MatchToken(string token)
      {
        List<TokenInfo> tokenInfos = new List<TokenInfo>();
        // Group 3 wraps the optional colon part, which is why Parameter2 is read from group 4. For
        // example, "{abc:name:p}" gives "abc", "name", "p", and "{abc:name}" gives "abc", "name",
        // "". A token whose prefix is not exactly three characters does not match, and its text
        // stays in the document unchanged.
        var regex = new System.Text.RegularExpressions.Regex("\\{([^:}]{3}):([^:}]+?)(:([^:}]*?))?\\}");

        var matches = regex.Matches(token);
        for (int i = 0; i < matches.Count; i++)
        {
          var match = matches[i];
          tokenInfos.Add(new TokenInfo() { Prefix = match.Groups[1].Value, Parameter1 = match.Groups[2].Value, Parameter2 = match.Groups[4].Value });
        }
        return tokenInfos;
      }

      private static void ReplaceToken(Text textElement, string prefix, string parameter1, string parameter2, int wordmoduleIndex, UintIdSupplier imageIdSupplier, StringIdSupplier partIdSuppplier, ref string conditional, IWordReportSupplier wordReportSupplier, bool lockTokensForUpdate, WordprocessingDocument outputDocument, List<WordReportModule> wordReportModules, double printWidth, EBackgroundWorker eBackgroundWorker)
      {
        // Replaces the token's whole paragraph with a complex field whose code is parameter1, plus
        // a placeholder result text. This happens only when the Text's run sits directly in a
        // paragraph, and it is not subject to the conditional check.
        if (prefix.Equals("fld"))
        {
          if (textElement.Parent != null && textElement.Parent.Parent is Paragraph)
          {
            Paragraph p = textElement.Parent.Parent as Paragraph;
            p.RemoveAllChildren();
            p.Append(new Run(new FieldChar() { FieldCharType = FieldCharValues.Begin }));
            p.Append(new Run(new FieldCode() { Space = SpaceProcessingModeValues.Preserve, Text = parameter1 }));
            p.Append(new Run(new FieldChar() { FieldCharType = FieldCharValues.Separate }));
            p.Append(new Run(new Text("Zur Erstellung des Inhaltsverzeichnisses bitte hier F9 drücken.")));
            p.Append(new Run(new FieldChar() { FieldCharType = FieldCharValues.End }));
          }
        }
        else if (prefix.Equals(RenderEngineWord.tokenText))
        {
          // Text and section tokens inside suppressed conditional text are left as they are; the
          // surrounding element is removed by ProcessWordModule anyway.
          if (!CurrentConditionValid(conditional, wordReportSupplier))
            return;

          MakeEpt(textElement, prefix, parameter1, parameter2, wordmoduleIndex, wordReportSupplier, lockTokensForUpdate, wordReportModules, eBackgroundWorker);
        }
        else if (prefix.Equals(RenderEngineWord.tokenSection))
        {
          if (!CurrentConditionValid(conditional, wordReportSupplier))
            return;
          MakeEps(textElement, prefix, parameter1, parameter2, wordmoduleIndex, imageIdSupplier, partIdSuppplier, wordReportSupplier, outputDocument, wordReportModules, lockTokensForUpdate, printWidth, eBackgroundWorker);
        }
        else if (prefix.Equals(RenderEngineWord.tokenCommand))
        {
          // Command tokens only change the condition state: "start" sets it to parameter2, "end"
          // clears it, and any other parameter1 is ignored. A prefix matching none of these
          // branches leaves the token text unchanged.
          if (parameter1.Equals("start"))
          {
            conditional = parameter2;
          }
          else
          {
            if (parameter1.Equals("end"))
            {
              conditional = null;
            }
          }
        }
      }

      /// <summary>
      /// Turns supplier text into a single run, with a Break before every line after the first. For
      /// example, "a\nb" becomes Text "a", Break, Text "b". Null text becomes one empty Text, and
      /// null runProperties leaves the run unformatted.
      /// </summary>
      private static Run RenderRun(string parameter1, string parameter2, IWordReportSupplier wordReportSupplier, RunProperties runProperties)
      {
        Run newRun = new Run() { RunProperties = runProperties };
        
        string[] lines = (wordReportSupplier.GetText(parameter1, parameter2) ?? "").Split(new string[] { "\n", "\r\n" }, StringSplitOptions.None);
        for(int i = 0; i < lines.Length; ++i)
        {
          if(i == 0)
            newRun.Append(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
          else
          {
            newRun.Append(new Break());
            newRun.Append(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
          }
        }

        return newRun;
      }

      private sealed class UpdateDoWorkArguments
      {
        public UpdateConfig Config;
        public EBackgroundWorker EBackgroundWorker;
        public string Filename;
      }

      /// <summary>
      /// With locking on, every control is content-locked except the bauteilListeKurz_U_EnEV_KfW
      /// section; with locking off, no control is locked.
      /// </summary>
      private static LockingValues GetLockingValue(bool lockTokensForUpdate, string prefix, string parameter1)
      {
        if(lockTokensForUpdate)
        {
          // Sonderfall U_EnEv_KfW : Dieser kann jederzeit erneuert werden, weil sich hohe Chance ergibt, dass sich Daten innerhalb des Berichtes erneuern.
          if (prefix == RenderEngineWord.tokenSection && parameter1 == "bauteilListeKurz_U_EnEV_KfW")
            return LockingValues.Unlocked;

          return LockingValues.SdtContentLocked;
        }

        return LockingValues.Unlocked;
      }

      /// <summary>
      /// Returns the first mismatch message found, checking block controls before run controls. An
      /// InvalidTokenException or any other exception ends the check with null, so the update then
      /// proceeds.
      /// </summary>
      private static string CheckTokenConsistenyBeforeMerging(UpdateDoWorkArguments arguments)
      {
        try
        {
          using (WordprocessingDocument doc = WordprocessingDocument.Open(arguments.Config.OutputFilename, true))
          {
            List<SdtBlock> sdtBlocks = new List<SdtBlock>(doc.MainDocumentPart.Document.Descendants<SdtBlock>());
            List<SdtRun> sdtRuns = new List<SdtRun>(doc.MainDocumentPart.Document.Descendants<SdtRun>());

            foreach (var sdtBlock in sdtBlocks)
            {
              Tag tag = GetMergerTag(sdtBlock.SdtProperties);
              if (tag == null)
                continue;

              string errorMsg = CheckOneTokenForMergerConsistency(arguments, tag, false);
              if (errorMsg != null) return errorMsg;
            }

            foreach (var sdtRun in sdtRuns)
            {
              Tag tag = GetMergerTag(sdtRun.SdtProperties);
              if (tag == null)
                continue;

              string errorMsg = CheckOneTokenForMergerConsistency(arguments, tag, true);
              if (errorMsg != null) return errorMsg;
            }
          }
        }
        catch (InvalidTokenException)
        {
        }
        catch(Exception)
        {
          return null;
        }

        return null;
      }

      private static string CheckOneTokenForMergerConsistency(UpdateDoWorkArguments arguments, Tag tag, bool isTextToken)
      {
        // The tag was written by the four-argument TokenToString. An index beyond the current
        // module list throws, and the caller turns that into null.
        StringToToken(tag.Val.Value, out string prefix, out string parameter1, out string tokenParameter, out int wordModuleIndex);

        WordReportModule wordReportModule = arguments.Config.WordReportModules[wordModuleIndex];
        arguments.Config.WordReportSupplier.SetCurrentModule(wordReportModule);
        // The module's Tag is cast to EpassConsultingReport.Module, whose parameter list is
        // compared against the token.
        EpassConsultingReport.Module consModule = (EpassConsultingReport.Module)wordReportModule.Tag;

        ReportGeneratorToken token = arguments.Config.WordReportSupplier.GetReportGeneratorToken(isTextToken, parameter1);
        int type = token.ParameterType;
        
        // A ParameterType of 0 means no parameter is required. Otherwise the module must still
        // have a parameter of the same type with the same name, with null and empty names counting
        // as equal.
        if (type != 0 && consModule.parameters.FirstOrDefault(ecrp => ecrp.type == type && (ecrp.name == tokenParameter || (String.IsNullOrEmpty(ecrp.name) && String.IsNullOrEmpty(tokenParameter)))) == null)
        {
          return "Die Aktualisierung des Berichts kann nicht durchgeführt werden, da die Reihenfolge der jetzt angegebenen Textmodule oder die in den Modulen verwendeten Parameter geändert wurde.\n\n"
              + "Beim " + (wordModuleIndex + 1) + ". Textmodul (jetzt: '" + consModule.Name + "') wurde ursprünglich ein Parameter vom Typ '" + arguments.Config.WordReportSupplier.GetParameterTypeString(token) + "' verwendet.";
        }

        return null;
      }

      /// <summary>
      /// Same worker setup as Merge, but runs UpdateDoWork, which re-renders the tagged content
      /// controls of an existing output document.
      /// </summary>
      public static void Update(UpdateConfig config, RunWorkerCompletedEventHandler runWorkerCompletedEventHandler, string filename)
      {
        var worker = new EBackgroundWorker
        {
          ShowStatusWindow = true,
          WorkerReportsProgress = true,
          WorkerSupportsCancellation = true,
          Title = "Beratungsbericht aktualisieren"
        };
        worker.DoWork += UpdateDoWork;
        worker.RunWorkerCompleted += runWorkerCompletedEventHandler;
        worker.RunWorkerAsyncAndShowDialog(new object[] { new UpdateDoWorkArguments
        {
          Config = config, EBackgroundWorker = worker, Filename = filename
        } });
      }

      private static void UpdateDoWork(object sender, DoWorkEventArgs args)
      {
        if (!(args.Argument is object[] array) || array.Length != 1)
          return;

        if (!(array[0] is UpdateDoWorkArguments arguments))
          return;

        // The consistency check runs first and opens the file itself. Only when it finds no
        // mismatch is the document opened again for rendering.
        string errorMessage = CheckTokenConsistenyBeforeMerging(arguments);
        if(errorMessage != null)
        {
          args.Result = new MergeAndUpdateResult
          {
            MessageToShow = errorMessage,
            Filename = arguments.Filename
          };

          return;
        }

        try
        {
          // The printable width in millimetres is read from the saved document, because no
          // DocumentCreator callback supplies it here.
          double printWidth = DocumentCreator.GetPrintWidthInMmFromWordDocument(arguments.Config.OutputFilename);

          using (WordprocessingDocument doc = WordprocessingDocument.Open(arguments.Config.OutputFilename, true))
          {
            StringIdSupplier partIdSupplier = new StringIdSupplier();
            uint lastPartNumber = 0;
            if (doc.MainDocumentPart.Parts.Any())
              lastPartNumber = doc.MainDocumentPart.Parts.Max((pair => uint.Parse(pair.RelationshipId.Substring(3))));
            uint lastHyperlinkNumber = 0;
            if (doc.MainDocumentPart.HyperlinkRelationships.Any())
              lastHyperlinkNumber = doc.MainDocumentPart.HyperlinkRelationships.Max((relationship => uint.Parse(relationship.Id.Substring(3))));
            uint counter = Math.Max(lastPartNumber, lastHyperlinkNumber) + 1U;
            partIdSupplier.SetCounter(doc.MainDocumentPart, counter);
            UintIdSupplier uintIdSupplier = new UintIdSupplier();
            uint lastDrawingId = 0;
            if (doc.MainDocumentPart.Document.Body.Descendants<DocProperties>().Any())
              lastDrawingId = doc.MainDocumentPart.Document.Body.Descendants<DocProperties>().Max((properties => properties.Id.Value));
            uintIdSupplier.SetCounter(lastDrawingId + 1U);

            // Snapshots are taken before any rendering, so controls created inside new content are
            // not visited. Blocks are rendered first, then runs.
            List<SdtBlock> sdtBlocks = new List<SdtBlock>(doc.MainDocumentPart.Document.Descendants<SdtBlock>());
            int blocksRendered = 0;
            List<SdtRun> sdtRuns = new List<SdtRun>(doc.MainDocumentPart.Document.Descendants<SdtRun>());
            int runsRendered = 0;

            foreach (SdtBlock sdtBlock in sdtBlocks)
            {
              Tag tag = GetMergerTag(sdtBlock.SdtProperties);
              if (tag == null)
                continue;
              StringToToken(tag.Val.Value, out string prefix, out string parameter1, out string parameter2, out int index);
              arguments.Config.WordReportSupplier.SetCurrentModule(arguments.Config.WordReportModules[index]);
              // The block's content is replaced as a whole; its properties, including lock and
              // tag, stay as they were.
              sdtBlock.SdtContentBlock = new SdtContentBlock(RenderBlock(parameter1, parameter2, index, arguments.Config.WordReportSupplier, doc, arguments.Config.WordReportModules, uintIdSupplier, partIdSupplier, printWidth));

              ++blocksRendered;
              // Controls skipped for lacking a merger tag still count in the divisor, so progress
              // may finish below 100. For example, 3 blocks and 5 runs give 37 after all blocks.
              arguments.EBackgroundWorker.ReportProgress((int)(100.0 * (blocksRendered) / (sdtBlocks.Count + sdtRuns.Count)));
            }

            foreach (SdtRun sdtRun in sdtRuns)
            {
              Tag tag = GetMergerTag(sdtRun.SdtProperties);
              if (tag == null)
                continue;
              StringToToken(tag.Val.Value, out string prefix, out string parameter1, out string parameter2, out int index);
              arguments.Config.WordReportSupplier.SetCurrentModule(arguments.Config.WordReportModules[index]);
              // The rendered run gets no RunProperties, so re-rendered text does not carry the
              // formatting the run had at merge time.
              sdtRun.SdtContentRun = new SdtContentRun(new OpenXmlElement[] { RenderRun(parameter1, parameter2, arguments.Config.WordReportSupplier, null) });

              ++runsRendered;
              arguments.EBackgroundWorker.ReportProgress((int)(100.0 * (blocksRendered + runsRendered) / (sdtBlocks.Count + sdtRuns.Count)));
            }
          }
        }
        catch (IOException ex)
        {
          errorMessage = "Ein Ein-/Ausgabefehler ist aufgetreten: \"" + ex.Message + "\"\nWenn Sie die Datei noch in Word geöffnet haben, schließen Sie sie bitte.";
        }
        catch (InvalidReportParameterException exc)
        {
          errorMessage = string.Format("Beim Verarbeiten von Textmodul '{0}' ist ein Fehler aufgetreten:\n{1}", exc.wordReportModule.DocPath, exc.Message);
        }
        catch (InvalidTokenException ex)
        {
          errorMessage = "Beim Aktualisieren des Beratungsberichtes ist ein ungültiger Platzhalter aufgetreten: " + ex.Message;
        }
        catch (Exception ex)
        {
          errorMessage = "Beim Aktualisieren des Beratungsberichtes ist ein Fehler aufgetreten: " + ex.Message + "|" + ex.GetType().Name;
        }

        // The document is saved when the using block disposes it. If an exception interrupts
        // rendering, only the error message is reported.
        args.Result = new MergeAndUpdateResult
        {
          MessageToShow = errorMessage,
          Filename = arguments.Filename
        };
      }

      /// <summary>
      /// the tag prefix|parameter1|parameter2|module of a content control made by the merger; null for other controls (as Word's table of contents)
      /// </summary>
      private static Tag GetMergerTag(SdtProperties sdtProperties)
      {
        Tag tag = sdtProperties?.Elements<Tag>().FirstOrDefault();
        if (tag == null || tag.Val == null || tag.Val.Value == null)
          return null;
        string[] parts = tag.Val.Value.Split(new string[] { "|" }, StringSplitOptions.None);
        // A header or footer tag with index -1 also passes, because only the count of parts and a
        // numeric last part are checked.
        return parts.Length == 4 && int.TryParse(parts[3], out _) ? tag : null;
      }

      private static void ChangeHeaderAndFooter(WordprocessingDocument outputDocument, PageSize pageSize, PageMargin pageMargin, OpenXmlPart openXmlPart, object argument)
      {
        if (!(argument is DocumentCreatorArgument arg))
          return;

        // Header and footer tokens use module index -1, no id suppliers and no worker. The
        // conditional is shared with the body through arg.Conditional.
        FindTokens(openXmlPart.RootElement, MatchTokenAndReplace, -1, null, null, ref arg.Conditional, arg.WordReportSupplier, arg.LockTokensForUpdate, outputDocument, arg.WordReportModules, 0.017638888888888888 * ((uint)pageSize.Width - (uint)pageMargin.Left - (uint)pageMargin.Right), null);
      }

      private static bool CurrentConditionValid(string _conditional, IWordReportSupplier WordReportSupplier)
      {
        // No condition means the text is shown; otherwise the supplier decides whether the named
        // condition suppresses it.
        return String.IsNullOrEmpty(_conditional) || !WordReportSupplier.SuppressConditionalText("", _conditional);
      }

      private static string TokenToString(string prefix, string parameter1, string parameter2)
      {
        // Readable token form used only in error messages, for example "abc:name:p", or "abc:name"
        // when parameter2 is empty.
        return prefix + ":" + parameter1 + (String.IsNullOrEmpty(parameter2) ? "" : ":") + parameter2;
      }

      private static IEnumerable<OpenXmlElement> RenderBlock(string parameter1, string parameter2, int wordmoduleIndex, IWordReportSupplier wordReportSupplier, WordprocessingDocument wordprocessingDocument, List<WordReportModule> wordReportModules, UintIdSupplier imageIdSupplier, StringIdSupplier partIdSupplier, double printWidth)
      {
        // Fixed render settings shared by merge and update, so a block renders the same way in
        // both.
        var settings = new RenderEngineDocX.Settings
        {
          Config = new RenderEngineDocX.Config
          {
            DefaultFontSize = 11.0, RandomColoredTables = false, TableOfContentDepth = 2
          },
          WordprocessingDocument = wordprocessingDocument,
          PartIdSupplier = partIdSupplier,
          ImageIdSupplier = imageIdSupplier,
          PrintWidth = printWidth
        };

        bool stop = false;
        // a token of the header or footer (module index -1) belongs to no module
        wordReportSupplier.SetCurrentModule(wordmoduleIndex < 0 ? null : wordReportModules[wordmoduleIndex]);
        // The stop flag is filled by the supplier but not read afterwards. Each item may expand
        // into several elements.
        List<RpItemBase> items = wordReportSupplier.GetItems(parameter1, parameter2, ref stop);
        List<OpenXmlElement> result = new List<OpenXmlElement>();
        foreach (RpItemBase item in items)
          foreach (OpenXmlElement toAdd in RenderEngineDocX.TransformItem(settings, item, false))
            result.Add(toAdd);
        return result;
      }

      /// <summary>
      /// Replaces the token's run with a run-level content control holding the rendered text. This
      /// relies on FindTokens having left the token Text alone in its run.
      /// </summary>
      private static void MakeEpt(Text textElement, string prefix, string parameter1, string parameter2, int wordmoduleIndex, IWordReportSupplier wordReportSupplier, bool lockTokensForUpdate, List<WordReportModule> wordReportModules, EBackgroundWorker eBackgroundWorker)
      {
        try
        {
          if (!(textElement.Parent is Run run))
            return;

          RunProperties properties = null;
          if (run.RunProperties != null)
            properties = (RunProperties)run.RunProperties.Clone();

          SdtRun sdtRun = new SdtRun();
          // The tag stores prefix, parameters and module index so Update can re-render this
          // control.
          sdtRun.SdtProperties = new SdtProperties(new Lock { Val = GetLockingValue(lockTokensForUpdate, prefix, parameter1) }, new Tag { Val = TokenToString(prefix, parameter1, parameter2, wordmoduleIndex) });
          sdtRun.SdtContentRun = new SdtContentRun(RenderRun(parameter1, parameter2, wordReportSupplier, properties));

          if (textElement.Parent != null && textElement.Parent.Parent != null)
            textElement.Parent.Parent.ReplaceChild(sdtRun, run);
        }
        catch (InvalidTokenException ex)
        {
          FormConsultingReport2<ReportType, VariantType>.reportingFunctions.ShowMessageBox("Der Platzhalter '" + ex.Message + "' ist zwar bekannt, aber für das aktuelle Berechnungsverfahren nicht zulässig und wird daher ignoriert.");
        }
        catch (Exception ex)
        {
          bool saveDocFile = false;
          bool terminateLoop = false;
          // Index -1 marks a header or footer token.
          string moduleName = wordmoduleIndex < 0 ? "Kopfzeile" : wordReportModules[wordmoduleIndex].DocPath;
          string pattern = TokenToString(prefix, parameter1, parameter2);
          HandleExceptionInProcessNextToken(ex, ref saveDocFile, ref terminateLoop, moduleName, pattern);
          if (terminateLoop && eBackgroundWorker != null)
            eBackgroundWorker.CancelAsync();
        }
      }

      /// <summary>
      /// Renders block content and replaces the token's whole paragraph with a block-level content
      /// control, so any other text in that paragraph is dropped.
      /// </summary>
      private static void MakeEps(Text textElement, string prefix, string parameter1, string parameter2, int wordmoduleIndex, UintIdSupplier imageIdSupplier, StringIdSupplier partIdSupplier, IWordReportSupplier wordReportSupplier, WordprocessingDocument outputDocument, List<WordReportModule> wordReportModules, bool lockTokensForUpdate, double printWidth, EBackgroundWorker eBackgroundWorker)
      {
        try
        {
          // Rendered before the paragraph is located, so a supplier error is raised even when the
          // token has no paragraph parent.
          List<OpenXmlElement> content = new List<OpenXmlElement>(RenderBlock(parameter1, parameter2, wordmoduleIndex, wordReportSupplier, outputDocument, wordReportModules, imageIdSupplier, partIdSupplier, printWidth));

          OpenXmlElement paragraph = FindParagraphParent(textElement);
          if (paragraph == null)
            return;

          OpenXmlElement parent = paragraph.Parent;
          if (parent == null)
            return;

          SdtBlock sdtBlock = new SdtBlock(new SdtContentBlock(content)) { SdtProperties = new SdtProperties(new Lock { Val = GetLockingValue(lockTokensForUpdate, prefix, parameter1) }, new Tag { Val = TokenToString(prefix, parameter1, parameter2, wordmoduleIndex) }) };

          parent.InsertBefore(sdtBlock, paragraph);
          paragraph.Remove();
        }
        catch (Exception ex)
        {
          bool saveDocFile = false;
          bool terminateLoop = false;
          string moduleName = wordmoduleIndex < 0 ? "Kopfzeile" : wordReportModules[wordmoduleIndex].DocPath;
          string pattern = TokenToString(prefix, parameter1, parameter2);
          HandleExceptionInProcessNextToken(ex, ref saveDocFile, ref terminateLoop, moduleName, pattern);
          if (terminateLoop && eBackgroundWorker != null)
            eBackgroundWorker.CancelAsync();
        }
      }

      /// <summary>
      /// Walks up from the element, including the element itself, and returns null if no Paragraph
      /// is found.
      /// </summary>
      private static OpenXmlElement FindParagraphParent(OpenXmlElement openXmlElement)
      {
        OpenXmlElement parent = openXmlElement;

        while (parent!= null && !(parent is Paragraph))
        {
          parent = parent.Parent;
        }

        return parent;
      }

      private static string TokenToString(string prefix, string parameter1, string parameter2, int wordmodulIndex)
      {
        // The tag format read back by StringToToken and GetMergerTag, for example "abc|name||3"
        // when parameter2 is empty.
        return prefix + "|" + parameter1 + "|" + parameter2 + "|" + wordmodulIndex;
      }

      /// <summary>
      /// Expects exactly the layout from the four-argument TokenToString. Fewer than four parts, or
      /// a non-numeric index, throws.
      /// </summary>
      private static void StringToToken(string input, out string prefix, out string parameter1, out string parameter2, out int wordmoduleIndex)
      {
        string[] strArray = input.Split(new string[] { "|" }, StringSplitOptions.None);

        prefix = strArray[0];
        parameter1 = strArray[1];
        parameter2 = strArray[2];
        wordmoduleIndex = int.Parse(strArray[3]);
      }

      /*
       * Forwards exceptions in case of unexpected errors. Displays a message box in case of <see cref="InvalidTokenException">InvalidTokenExceptionType</see>
       * 
       * Parameter Descriptions:
       * <param name="exception">exception to handle</param>
       * <param name="saveDocFile">(passed by reference) true if the error should terminate merging and abort saving</param>
       * <param name="terminateLoop">(passed by reference) true if the error should terminate merging (but output file will be saved)</param>
       * <param name="moduleName">name of module where the error occured</param>
       * <param name="pattern">pattern name where the error occured</param>
       */
      private static void HandleExceptionInProcessNextToken(Exception exception, ref bool saveDocFile, ref bool terminateLoop, string moduleName, string pattern)
      {
        // With suppressDialog the user is not asked, and the choice counts as 1, meaning continue.
        if (exception is InvalidTokenException)
        {
          InvalidTokenException ite = exception as InvalidTokenException;

          // Generate text for dialog
          string text = string.Format("Fehler im Textmodul '{0}': \n\n{1}: {2}", moduleName, ite.msg, pattern);
          int userChoice = (ite.suppressDialog ? 1 : (int)ZENTEFEN.Update.DlgQuestion.ShowWindow(text + "\n\n",
            ELoc.Get("RenderEngineWord.error_title_consulting_report", "Fehler beim Beratungsbericht"),
            new ZENTEFEN.UI.ESelectChoice(1, ELoc.Get("RenderEngineWord.choice_continue", "      Fortfahren       ")),
            new ZENTEFEN.UI.ESelectChoice(2, ELoc.Get("RenderEngineWord.choice_cancel", "      Abbrechen        "))));

          if (userChoice == 1)
            return;
          // Cancelling sets terminateLoop, which the callers here act on by cancelling the worker.
          // Any other return value leaves both flags unchanged.
          if (userChoice == 2)
          {
            saveDocFile = false;
            terminateLoop = true;
          }
        }
        else if (exception is InvalidReportParameterException)
        {
          InvalidReportParameterException irpe = exception as InvalidReportParameterException;
          string caption = irpe.wordReportModule == null ? ELoc.Get("RenderEngineWord.error", "Fehler:") : ELoc.Get("RenderEngineWord.error_in_module", "Fehler in Textmodul:") + " " + Path.GetFileName(irpe.wordReportModule.DocPath);
          System.Windows.Forms.MessageBox.Show(caption + "\n\n" + irpe.Message + "\n\n" + ELoc.Get("RenderEngineWord.please_correct_module_parameter", "Bitte korrigieren Sie die Parameter für dieses Textmodul"));

          // Display error message....
          saveDocFile = false;
          // A parameter error always ends the merge after the message box.
          terminateLoop = true;
        }
        else
        {
          // Unexpected errors
          throw exception;
        }
      }
    }
  }
}
