/*
 * Keeps a help file and topic per control and opens the right one with the WinForms Help class.
 * ShowContextHelp starts from the single help file and the default topic, then walks from the
 * given control up its Parent chain to the first control that has an entry. That entry's topic is
 * used, and its file too unless the file is empty. F1MessageFilter, once added as an application
 * message filter, passes each F1 key-down to ShowContextHelp for the active control of the active
 * form. Entries are dropped when their control is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ZENTEFEN.EHelp
{
    /// <summary>
    /// context help: help file and topic per control, shown with F1
    /// </summary>
    public static class EHelp
    {
        /// <summary>
        /// When true, a missing or unset help file gives a message box; when false, the request is
        /// dropped silently.
        /// </summary>
        public static bool showHelpFileNotFoundError = true;
        public static string defaultHelpTopic;
        private static string singleHelpFile;
        /// <summary>
        /// Maps a control to (help file, topic); the help file may be empty, in which case the
        /// single help file stays in use.
        /// </summary>
        private static readonly Dictionary<Control, KeyValuePair<string, string>> topics = new Dictionary<Control, KeyValuePair<string, string>>();

        /// <summary>
        /// help file used for all controls without their own
        /// </summary>
        public static void SetSingleHelpfile(string helpFile)
        {
            singleHelpFile = helpFile;
        }

        /// <summary>
        /// Checks only the single help file; help files set per control are not considered.
        /// </summary>
        public static bool HelpAvailable
        {
            get { return !string.IsNullOrEmpty(singleHelpFile) && File.Exists(singleHelpFile); }
        }

        public static void SetHelpTopic(Control control, string helpFile, string topic)
        {
            if (control == null)
                return;
            // The Disposed handler is hooked only on the first registration, so repeated calls do
            // not stack handlers, and disposed controls leave the map.
            if (!topics.ContainsKey(control))
                control.Disposed += (s, e) => topics.Remove(control);
            topics[control] = new KeyValuePair<string, string>(helpFile, topic);
        }

        /// <summary>
        /// shows the topic of the control or of its nearest parent that has one
        /// </summary>
        public static void ShowContextHelp(Control control)
        {
            string helpFile = singleHelpFile;
            string topic = defaultHelpTopic;

            // The nearest registered control wins: the break stops the walk, so entries further up
            // are ignored even if this topic is empty.
            for (Control c = control; c != null; c = c.Parent)
            {
                KeyValuePair<string, string> entry;
                if (topics.TryGetValue(c, out entry))
                {
                    if (!string.IsNullOrEmpty(entry.Key))
                        helpFile = entry.Key;
                    topic = entry.Value;
                    break;
                }
            }

            // With no help file set, the message ends in an empty name.
            if (string.IsNullOrEmpty(helpFile) || !File.Exists(helpFile))
            {
                if (showHelpFileNotFoundError)
                    MessageBox.Show(ELoc.Get("EHelp.HelpFileNotFound", "Die Hilfedatei wurde nicht gefunden: ") + helpFile);
                return;
            }

            // An empty topic opens the help file at its start page.
            if (string.IsNullOrEmpty(topic))
                Help.ShowHelp(control, helpFile);
            else
                Help.ShowHelp(control, helpFile, HelpNavigator.Topic, topic);
        }
    }

    /// <summary>
    /// shows the context help of the active form when F1 is pressed
    /// </summary>
    public class F1MessageFilter : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int VK_F1 = 0x70;

        public bool PreFilterMessage(ref Message m)
        {
            // For WM_KEYDOWN, WParam holds the virtual key code.
            if (m.Msg == WM_KEYDOWN && (int)m.WParam == VK_F1)
            {
                Form form = Form.ActiveForm;
                if (form != null)
                {
                    EHelp.ShowContextHelp(form.ActiveControl ?? form);
                    // Returning true consumes the key, so the focused control never sees F1.
                    return true;
                }
            }
            return false;
        }
    }
}
