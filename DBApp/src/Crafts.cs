namespace DBApp
{
    /// <summary>
    /// The crafts (Gewerke) of the energy-saving project: the parts of the building envelope whose old construction
    /// is replaced by a new one. Each craft has one tab page (TabPagePanel) in EEM; the texts are EEM.craftsName.
    /// The values are stored in the .eedb files (TabPagePanelData.Craft): append new crafts at the end.
    /// </summary>
    public enum Crafts
    {
        /// <summary>Außenwand (outside air)</summary>
        ExternalWall,
        /// <summary>Dach (outside air, heat flow upwards)</summary>
        Roof,
        /// <summary>Oberste Geschossdecke (to an unheated attic)</summary>
        TopFloorCeiling,
        /// <summary>Kellerdecke (to an unheated cellar, heat flow downwards)</summary>
        CellarCeiling
    }
}
