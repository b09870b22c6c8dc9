namespace ZENTEFEN.Database
{
    /// <summary>
    /// The entities (tables) of the database; the values are the EntitiesId of the database.
    /// </summary>
    public enum Entities
    {
        /// <summary>
        /// The values are EntitiesId values stored in the database, so members must never be
        /// renumbered.
        /// </summary>
        None = 0,
        Materials = 1,
        Constructions = 2,
        Climates = 3,
        Windows = 4,
        EnergySources = 7,
        InstallationComponents = 8,
        Glazings = 9,
        /// <summary>
        /// Gets the value 10, one above Glazings. Adding a member before it would change its value.
        /// </summary>
        Component,
        /// <summary>the constructions, opened as the program's main view with the moisture protection (Feuchteschutz)</summary>
        FeuchteschutzTwo = Constructions
    }

    public enum DBAdapterType
    {
        MDB,
        SQLITE
    }

    public enum DBAdapterColumnType
    {
        Boolean,
        Integer,
        Single,
        VarChar
    }

    /// <summary>
    /// Direction of the heat flux through a construction (DIN EN ISO 6946: Rsi and air layers).
    /// </summary>
    public enum HeatFluxDirection
    {
        Horizontal,
        Up,
        Down
    }

    public enum AirLayerVentilation
    {
        None,
        Weak,
        Strong
    }

    /// <summary>
    /// The standard of the Glaser moisture check. The two names with ISO 13788 (used by DBApp) are the
    /// calculation of DIN 4108-3:2001.
    /// </summary>
    public enum GlaserNorm
    {
        DIN_4108_3_2001,
        DIN_4108_3_2014,
        DIN_4108_3_2018,
        /// <summary>
        /// Both aliases equal DIN_4108_3_2001. Comparisons cannot tell them apart, a switch cannot
        /// have cases for more than one of them, and ToString of that value may return any of the
        /// three names.
        /// </summary>
        DIN_4108_3_2001_08_with_ISO13788_2000_05 = DIN_4108_3_2001,
        DIN_4108_3_2001_08_with_ISO13788_2001_07_A1 = DIN_4108_3_2001
    }

    public enum GlaserResultTypes
    {
        keinTauwasserausfall,
        TauwasserausfallAnOberflaeche,
        TauwasserausfallInEinerSchicht,
        TauwasserausfallInZweiSchichten,
        TauwasserausfallZwischenZweiSchichten,
        TauwasserausfallInEinemBereich,
        FehlerBaustoff,
        FehlerGefachkonstruktion,
        FehlerTemperaturIntervall,
        unbekannt,
        unbekannterFehler
    }

    /// <summary>
    /// Drying reserve per DIN 4108-3:2018 [g/(m²a)].
    /// </summary>
    public enum DryingReserveType
    {
        /// <summary>
        /// The numbers in the names are the reserves. The enum values themselves are 0 and 1.
        /// </summary>
        Walls_100,
        Roofs_250
    }

    /// <summary>
    /// How EPanel draws a construction. Rectangular and Standard are the 2D construction drawing,
    /// ConstructionEvaluation is the drawing of the layers.
    /// </summary>
    public enum DrawingStyle
    {
        None,
        Draw2DConstruction,
        Draw2DLayer,
        Draw3D,
        /// <summary>
        /// Rectangular and Standard equal Draw2DConstruction, and ConstructionEvaluation equals
        /// Draw2DLayer. Code testing one name also matches its aliases.
        /// </summary>
        Rectangular = Draw2DConstruction,
        Standard = Draw2DConstruction,
        ConstructionEvaluation = Draw2DLayer
    }

    public enum ConstructionMode
    {
        FullConstructions,
        PartialConstructions
    }

    public enum DetailsPageShowMode
    {
        ShowInDBModule,
        EditInPanel,
        AdminEditInPanel,
        ShowFirstPageInPanel,
        Print
    }

    public enum EditPageButtons
    {
        OkCancel,
        SaveOkCancel
    }

    public enum ConstructionsPageTabPages
    {
        GeneralData,
        Catalogs,
        AdditionalData,
        CraftComponent,
        Feuchteschutz,
        FeuchteschutzChecks,
        WTA64,
        Lca,
        Admin,
        Ecad,
        RATionalization
    }

    /// <summary>
    /// Category of a material (Materials.CategoryId).
    /// </summary>
    public enum MaterialCategory
    {
        None
    }

    public enum EInstallationComponentTypes
    {
        None,
        ThermostaticValve,
        Boiler_4701_H,
        Boiler_4701_DHW,
        Boiler_4701_H_DHW,
        CondensingBoiler_4701_H,
        CondensingBoiler_4701_DHW,
        CondensingBoiler_4701_H_DHW,
        Heatpump_4701_AirWater,
        Heatpump_4701_WaterWater,
        Heatpump_4701_SoilWater,
        Heatpump_4701_ExhaustAirWater,
        Biomass_4701,
        Solar_4701_DHW,
        Storage_4701,
        Storage_4701_Indirect,
        Storage_4701_Heating,
        Storage_4701_Bivalent,
        Airing_4701_AbluftZuluftMitWRG,
        Airing_4701_AbluftZuluftOhneWRG,
        Airing_4701_AbluftZuluftWPmitWUT,
        Airing_4701_AbluftZuluftWPohneWUT,
        Airing_4701_Heizregister
    }
}
namespace ZENTEFEN.Tools
{
    public enum LengthUnits
    {
        Metres,
        Centimeters,
        Millimeters,
        /// <summary>
        /// m is an alias of Metres, so both parse to and compare as the same value.
        /// </summary>
        m = Metres
    }
}
