/*
 * Declares a delegate type that receives Windows Forms PaintEventArgs.
 */
using System.Windows.Forms;
using System.Drawing.Printing;

namespace ZENTEFEN.Reporting
{
  public delegate void UserdrawFunction(PaintEventArgs e);
}
