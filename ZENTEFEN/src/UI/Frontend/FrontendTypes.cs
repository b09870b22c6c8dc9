using System.Collections.Generic;
using ZENTEFEN.PDM;

namespace ZENTEFEN.UI.Frontend
{
    /// <summary>
    /// gives the text shown for the node of eobj in the navigation tree
    /// </summary>
    public delegate string NodeTextHandler(EObject eobj);

    /// <summary>
    /// gives the actions (menu items) of the node of eobj in the navigation tree
    /// </summary>
    public delegate IEnumerable<NaviTreeAction> CreateNaviTreeActionHandler(EObject eobj);

    /// <summary>
    /// Declared from CriticalError to Hint, so the underlying values run from 0 to 3.
    /// </summary>
    public enum DataCheckErrorType
    {
        CriticalError,
        Error,
        Warning,
        Hint
    }

    /// <summary>
    /// Main has the value 0, so it is the default.
    /// </summary>
    public enum DataCheckCategory
    {
        Main,
        Additional
    }
}
