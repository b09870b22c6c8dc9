using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ZENTEFEN.Tools
{
    /// <summary>
    /// Small helpers of the framework.
    /// </summary>
    public static class Helpers
    {
        const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Operating system, bitness and the version of the running application, for error reports.
        /// </summary>
        public static string GetBetriebssystemAndApplicationVersionString()
        {
            return string.Format("Betriebssystem: {0} ({1} bit){2}Anwendung: {3} {4}{2}",
                Environment.OSVersion.VersionString, GetAddressWidth(), Environment.NewLine,
                Application.ProductName, Application.ProductVersion);
        }

        /// <summary>
        /// 32 or 64 bit process.
        /// </summary>
        public static int GetAddressWidth()
        {
            return IntPtr.Size * 8;
        }

        public static bool EqualsWithTolerance(double a, double b)
        {
            return EqualsWithTolerance(a, b, 1e-9);
        }

        public static bool EqualsWithTolerance(double a, double b, double tolerance)
        {
            // The tolerance is relative to the larger magnitude, but never scaled below 1, so near
            // zero it acts as an absolute bound. For example, 1000 and 1000.0000005 differ by
            // 5e-7, which is within 1e-6, so they are equal; 0 and 2e-9 are not.
            return Math.Abs(a - b) <= tolerance * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        public static IEnumerable<TreeNode> GetAllTreeNodes(TreeView treeView)
        {
            Stack<TreeNode> stack = new Stack<TreeNode>();
            // Children are pushed in reverse so they pop in display order. The walk is depth-first
            // pre-order and iterative, so deep trees cannot overflow the call stack. It is lazy,
            // so the tree is read only as the caller enumerates.
            for (int i = treeView.Nodes.Count - 1; i >= 0; i--)
                stack.Push(treeView.Nodes[i]);
            while (stack.Count > 0)
            {
                TreeNode node = stack.Pop();
                yield return node;
                for (int i = node.Nodes.Count - 1; i >= 0; i--)
                    stack.Push(node.Nodes[i]);
            }
        }

        /// <summary>
        /// Black or white, whichever is readable on the given background (no background, Color.Empty or transparent: the white page).
        /// </summary>
        public static Color GetContrastColor(Color background)
        {
            if (background.A == 0)
                return Color.Black;
            // Weighted luma: pure red (255,0,0) gives 0.299, so white; yellow (255,255,0) gives
            // 0.886, so black.
            double luminance = (0.299 * background.R + 0.587 * background.G + 0.114 * background.B) / 255.0;
            return luminance > 0.5 ? Color.Black : Color.White;
        }

        /// <summary>
        /// The value of a field or property given by its name.
        /// </summary>
        public static object GetValue(object obj, string name)
        {
            // Instance members only, public or not; a field wins over a property of the same name.
            FieldInfo fi = obj.GetType().GetField(name, MemberFlags);
            if (fi != null)
                return fi.GetValue(obj);
            PropertyInfo pi = obj.GetType().GetProperty(name, MemberFlags);
            if (pi == null)
                throw new EBaseException("Helpers.GetValue: no member <" + name + "> in " + obj.GetType().Name);
            return pi.GetValue(obj, null);
        }

        /// <summary>
        /// Sets a field or property given by its name.
        /// </summary>
        public static void SetValue(object obj, string name, object value)
        {
            FieldInfo fi = obj.GetType().GetField(name, MemberFlags);
            if (fi != null)
            {
                fi.SetValue(obj, value);
                return;
            }
            PropertyInfo pi = obj.GetType().GetProperty(name, MemberFlags);
            if (pi == null)
                throw new EBaseException("Helpers.SetValue: no member <" + name + "> in " + obj.GetType().Name);
            pi.SetValue(obj, value, null);
        }

        /// <summary>
        /// The text as a file name: characters not allowed in file names (and blanks) become '_'.
        /// </summary>
        public static string MakeCleanFileName(this string name)
        {
            return ZENTEFEN.Persistency.Persistency.MakeCleanName(name);
        }
    }
}
