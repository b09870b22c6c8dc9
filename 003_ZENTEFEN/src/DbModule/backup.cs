namespace DbModule 
{
    public enum Entities
    {
        Materials,
        Constructions,
        Windows
    }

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
        None = -1
    }
}

namespace EDBObjectEsther 
{
    public delegate void PropertyChangingEventHandler(object NewValue, out bool Cancel);
}

namespace ZENTEFEN.Database 
{
    public enum EstherGenerModeType
    {
        DETAILED,
        GENERATED,
        FALLBACK
    }

    public enum EPanelPrintMode
    {
        DISPLAY,
        PRINT,
        WORD
    }
}
