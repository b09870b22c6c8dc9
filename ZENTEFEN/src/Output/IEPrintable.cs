using System.Drawing;

namespace ZENTEFEN.Output
{
    /// <summary>
    /// An object that draws itself into a report (user drawing), in millimetres.
    /// </summary>
    public interface IEPrintable
    {
        /// <summary>
        /// Only the area given by clipRectangleMM, in millimetres, is to be drawn.
        /// </summary>
        void Print(Graphics graphics, RectangleF clipRectangleMM);
    }
}
