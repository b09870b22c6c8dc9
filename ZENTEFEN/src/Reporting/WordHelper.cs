/*
 * Opens a .docx file with its shell-registered program and checks whether a path names an openable
 * .docx package. OpenWordDocument first reads WordVersion, which starts Word over COM once and
 * caches the major version, or 0 on failure. Depending on that version and the .docx registry
 * association, it shows a hint dialog that Cancel can abort. Launch errors end in a message box
 * rather than an exception.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using Word = Microsoft.Office.Interop.Word;

namespace ZENTEFEN.Reporting
{
  public static class WordHelper
  {
    /// <summary>
    /// Null until WordVersion first runs; afterwards it holds the major version, or 0, for the rest
    /// of the process.
    /// </summary>
    private static int? _cachedWordVersion = null;

    public static void OpenWordDocument(string messageBoxTitle, string fileName)
    {

      if (WordVersion > 0)
      {
        // A major version below 12 whose .docx association does not start with "Word" shows the
        // hint; only a Cancel result aborts.
        if ((WordVersion < 12) && (!DocXExtensionVerweistAufWord()))
        {
          if (DlgHint.ShowHintOKCancel("openworddocument.oldversion",
            "Sie haben Micosoft Word in einer älteren Version installiert. "
            + "Docx-Dateien können Sie auch damit anzeigen und bearbeiten, "
            + "wenn Sie das Compatibility Pack installieren, das Sie kostenlos bei Microsoft herunterladen können unter "
            + "http://www.microsoft.com/downloads/de-de/details.aspx?displaylang=de&FamilyID=941b3470-3ae9-4aee-8f43-c6bb74cd1466",
            "Docx-Datei öffnen", "Abbrechen", false) == System.Windows.Forms.DialogResult.Cancel
          )
          {
            return;
          }
        }
      }
      else
      {
        if (DlgHint.ShowHintOKCancel("openworddocument.noword",
          "Für die Anzeige der docx-Dateien sollten Sie Microsoft Word benutzen, "
          + "am besten ab Version 2007. Bei Verwendung anderer Textverarbeitungsprogramme (etwa OpenOffice oder LibreOffice)  "
          + "kann es zu Fehldarstellungen des Layouts kommen.",
          "Docx-Datei öffnen", "Abbrechen", false) == System.Windows.Forms.DialogResult.Cancel
        )
        {
          return;
        }
      }
      string errmsg = "";
      try
      {
        // UseShellExecute lets Windows pick the program registered for the extension.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
          {
            FileName = fileName,
            UseShellExecute = true
          }
        );
      }
      catch (IOException ex)
      {
        errmsg = @"Ein Ein-/Ausgabefehler ist aufgetreten: """ + ex.Message + @"""" +
          "\nWenn Sie die Datei noch in Word geöffnet haben, schließen Sie sie bitte und wiederholen Sie den Vorgang.";
      }
      catch (Exception ex)
      {
        errmsg = "Beim Öffnen der Worddatei ist ein Fehler aufgetreten: " + ex.Message;
      }
      if (errmsg != "")
      {
        MessageBox.Show(errmsg, messageBoxTitle);
      }
    }

    private static bool DocXExtensionVerweistAufWord()
    {
      var key = Microsoft.Win32.Registry.GetValue(
        @"HKEY_CLASSES_ROOT\.docx", //Schlüssel
        "", //weglassen
        ""  //voreingestellter Wert
        ) as string;
      // A missing key gives null, and a missing default value gives the "" fallback, which fails
      // the prefix test below.
      if (key == null)
      {
        return false;
      }
      // The prefix test ignores case, so a value such as "Word.Document" counts as associated.
      if (key.StartsWith("Word", true, System.Globalization.CultureInfo.CurrentCulture))
      {
        return true;
      }
      return false;
    }
    private static int WordVersion
    {
      get
      {
        if (!_cachedWordVersion.HasValue)
        {
          try
          {
            var wordapp = new Word.ApplicationClass();
            // Takes the text before the first dot, so "16.0" gives 16; Word is then closed with
            // all Quit options left missing.
            _cachedWordVersion = int.Parse(wordapp.Version.Split(new char[] { '.' })[0]);
            object saveChanges = Type.Missing;
            object originalFormat = Type.Missing;
            object routeDocument = Type.Missing;
            wordapp.Quit(ref saveChanges, ref originalFormat, ref routeDocument);
          }
          catch (Exception) //Word COM hat Probleme, identifiziert Word nicht als COM Server ==> nicht installiert
          {
            // Any failure, including a non-numeric version, caches 0, so Word is not probed again
            // and callers treat it as absent.
            _cachedWordVersion = 0;
          }
        }
        return _cachedWordVersion.Value;
      }
    }



    public enum ErrorCode
    {
      Ok,
      FilenameIsEmpty,
      DoesNotExist,
      IsNotDocx,
      NoAccess,
      WrongFormat,
      UnknownError
    }
    public sealed class Result
    {
      public ErrorCode ErrorCode;
      public Exception Exception;
    }

    /// <summary>
    /// The checks run in order and the first one that fails decides the code; Exception is set only
    /// for failures thrown while opening.
    /// </summary>
    public static Result FileDoesExistAndIsValidDocxFileAndCanBeOpened(string filename)
    {
      if (String.IsNullOrWhiteSpace(filename))
      {
        return new Result { ErrorCode = ErrorCode.FilenameIsEmpty };
      }
      if (!File.Exists(filename))
      {
        return new Result { ErrorCode = ErrorCode.DoesNotExist };
      }
      // Compares the lowercased extension, so "A.DOCX" passes and "a.docm" gives IsNotDocx.
      if ((Path.GetExtension(filename) ?? "").ToLower() != ".docx")
      {
        return new Result { ErrorCode = ErrorCode.IsNotDocx };
      }
      try
      {
        // Opens read-only and disposes at once; only whether opening throws matters.
        using (var document = WordprocessingDocument.Open(filename, false))
        {
          //Open kann auch Exceptions schmeißen, zum Beispiel, wenn der Dateiname falsch ist.
        }
      }
      catch (IOException ex)
      {
        return new Result { ErrorCode = ErrorCode.NoAccess, Exception = ex };
      }
      catch (FileFormatException ex)
      {
        return new Result { ErrorCode = ErrorCode.WrongFormat, Exception = ex };
      }
      catch (Exception ex)
      {
        return new Result { ErrorCode = ErrorCode.UnknownError, Exception = ex };
      }

      return new Result { ErrorCode = ErrorCode.Ok };
    }
  }
}
