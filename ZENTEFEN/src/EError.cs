using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using ZENTEFEN.Tools;

namespace ZENTEFEN
{
    /// <summary>
    /// Severity of an error reported by <see cref="EError"/>.
    /// </summary>
    public enum Err
    {
        SEVERE,
        BUG,
        Exception
    }

    /// <summary>
    /// Error output of the framework. Errors are shown at once, or collected and shown together by
    /// <see cref="ShowSavedErrors"/> (ErrorOutputType.ShowAfterProgramEnd).
    /// </summary>
    public static class EError
    {
        public enum ErrorOutputType
        {
            ShowImmediately,
            ShowAfterProgramEnd
        }

        /// <summary>
        /// Global for all callers; switching to ShowAfterProgramEnd keeps later errors until
        /// ShowSavedErrors runs.
        /// </summary>
        static ErrorOutputType outputType = ErrorOutputType.ShowImmediately;
        static readonly List<string> savedErrors = new List<string>();

        public static void SetOutputType(ErrorOutputType type)
        {
            outputType = type;
        }

        /// <summary>
        /// The errors collected so far and not shown yet.
        /// </summary>
        public static IList<string> SavedErrors
        {
            // A read-only view of the live list that reflects later additions and the clearing in
            // ShowSavedErrors.
            get { return savedErrors.AsReadOnly(); }
        }

        public static void Error(Err err, string msg)
        {
            Output(err, msg);
        }

        public static void Exception(Err err, Exception ex, string msg)
        {
            // ex must not be null; its type, message and stack trace go into the text.
            Output(err, msg + "\n" + ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
        }

        /// <summary>
        /// An exception which is expected and handled: only traced.
        /// </summary>
        public static void SuppressException(Exception ex, object sender, string msg)
        {
            // Only traced, never shown or collected, whatever the output type.
            ETraceDaily.Trace("error", "suppressed: " + (msg ?? "") + " " + ex.Message, ETraceType.Nothing);
        }

        /// <summary>
        /// Shows the collected errors.
        /// </summary>
        /// <returns>true if there were errors</returns>
        public static bool ShowSavedErrors()
        {
            if (savedErrors.Count == 0)
                return false;
            StringBuilder sb = new StringBuilder();
            foreach (string error in savedErrors)
                sb.AppendLine(error);
            // Cleared before showing, so a second call returns false until new errors arrive.
            savedErrors.Clear();
            Show(sb.ToString());
            return true;
        }

        static void Output(Err err, string msg)
        {
            string text = err.ToString() + ": " + msg;
            // Every error is traced first, in both output modes.
            ETraceDaily.Trace("error", text, ETraceType.FLOW_INFO);
            if (outputType == ErrorOutputType.ShowAfterProgramEnd)
                savedErrors.Add(text);
            else
                Show(text);
        }

        static void Show(string text)
        {
            MessageBox.Show(text, ELoc.Get("EError.Title", "Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
