/*
 * Declares shared types across three namespaces: entity kinds, hatch patterns, panel print modes,
 * and a property-change delegate whose handlers can veto the change.
 */
namespace DbModule 
{
    public enum Entities
    {
        Materials,
        Constructions,
        Windows
    }
}

namespace EDBObjectEsther 
{
    /// <summary>
    /// Cancel is an out parameter, so every handler must assign it before returning.
    /// </summary>
    public delegate void PropertyChangingEventHandler(object NewValue, out bool Cancel);
}

namespace ZENTEFEN.Database 
{
    public enum Hatches
    {
        Plain,
        Crosses,
        Insulation,
        Sealant,
        Wood,
        WoodTransverse,
        WoodLongitudinal,
        Metal,
        ConcreteArmoured,
        ConcreteUnarmoured,
        Brick,
        Plaster,
        /// <summary>
        /// None is -1, outside the range 0 to 11 that the other members take by default numbering.
        /// </summary>
        None = -1
    }

    public enum EPanelPrintMode
    {
        DISPLAY,
        PRINT,
        WORD
    }
}
