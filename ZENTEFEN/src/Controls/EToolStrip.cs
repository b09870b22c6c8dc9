/*
 * Lets the strip act on a left-button-up that came with no button-down before it: when
 * EnableClickWhenInactive is set, that message is first passed on once as a button-down, then as
 * the button-up. The seen-down flag is static and shared by every instance.
 */
using System.Windows.Forms;

namespace ZENTEFEN.Controls
{
    public class EToolStrip : ToolStrip
    {
        private const uint WM_LBUTTONDOWN = 0x0201;
        private const uint WM_LBUTTONUP = 0x0202;
        private static bool down;
        public bool EnableClickWhenInactive { get; set; }= true;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONUP && !down && EnableClickWhenInactive)
            { 
                m.Msg = (int)WM_LBUTTONDOWN;
                base.WndProc(ref m);
                m.Msg = (int)WM_LBUTTONUP;
            }
            if (m.Msg == WM_LBUTTONDOWN) down = true;
            if (m.Msg == WM_LBUTTONUP) down = false;
            base.WndProc(ref m);
        }
    }
}
