/*
 * Declares a delegate type taking a PaintEventArgsF argument.
 */
using System.Windows.Forms;

namespace ZENTEFEN.Reporting
{
  public delegate void dlgPaint(PaintEventArgsF e);
}
