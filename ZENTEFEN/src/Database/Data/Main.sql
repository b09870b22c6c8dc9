-- Main.sql: schema and delivered data of the main database (Main.sqlite) of the ZENTEFEN database module.
-- Rebuild: sqlite3 Main.sqlite < Main.sql   (or ./make-db.sh)
--
-- Holds materials, constructions, climates, windows, energy sources and glazings with their catalogues,
-- crafts/components, colours and the (empty) LCA tables. Installation components live in EPass2.sqlite.
-- Only tables and columns that the code in ../*.cs reads or writes, or that map a field of an entity class
-- (EMaterial, EConstruction, EConstructionLayer, EClimateData, EWindow, EEnergySource, EGlazing).
--
-- Conventions:
--   LangId    'de' / 'en' (DBSettings.langId = first two letters of the locale, lower case).
--   Booleans  0 / 1 (DBAdapter.GetDefaulteBooleanValue for SQLite).
--   Dates     Unix epoch seconds (connection string DateTimeFormat=UnixEpoch).
--   IDs       below 1 000 000 000 = delivered data (write-protected); user data from 1e9, temporary from 2e9.
--   Units     lambda W/(mK), rho kg/m3, c kJ/(kgK) (grid header "c [kJ/(kgK)]"), layer/material thickness mm,
--             sd m, window areas m2, lengths m, glass pane thickness m, temperatures degC, radiation W/m2.
-- Material values: DIN 4108-4 / DIN EN ISO 10456 design values. Climate, price and product values are
-- examples for tests, not checked against a standard.

BEGIN TRANSACTION;

-- ---------------------------------------------------------------------------------------------------------
-- Database version (FormDBVersion, DatabaseTools.GetDBVersion). 1.0.0.68 switches on every gate in the
-- code: [Partial] (.14), compound materials (.27), Esther data (.44), material category (.47), glazings (.52),
-- U-value addition (.55), ExternalId (.56), lambda10 (.60), LCA (.65), colour/short name/E-CAD (.68).
CREATE TABLE DB_Version (
    ID      INTEGER PRIMARY KEY,
    Version TEXT NOT NULL,
    [Date]  DATETIME,
    Author  TEXT,
    Comment TEXT
);
INSERT INTO DB_Version (ID, Version, [Date], Author, Comment)
VALUES (1, '1.0.0.68', 1796947200, 'dbdata', 'Beispieldatenbank (Schema + Testdaten) aus Main.sql');

-- Programs and catalogue visibility (DBModule.CatalogsInDatabase, DBModuleXmlIO.ReadCatalogs; names as DBModule.Initialization uses them).
CREATE TABLE Programs (
    ProgramsId INTEGER PRIMARY KEY,
    Name       TEXT NOT NULL
);
INSERT INTO Programs (ProgramsId, Name) VALUES
    (1, 'RALLETEC-DB'), (2, 'Obvivel'), (3, 'WELSALIN-DB'), (4, 'QUATEREX-DB'), (5, 'Cyvovio');

-- ---------------------------------------------------------------------------------------------------------
-- Catalogues. A root catalogue has ParentId NULL and RootId = Id; Catalogs_Entities names the roots of an
-- entity; [default] = 1: delivered root (write-protected), 0: root for the user's own catalogues.
CREATE TABLE Catalogs (
    Id             INTEGER PRIMARY KEY,
    ParentId       INTEGER,
    RootId         INTEGER NOT NULL,
    WriteProtected BOOLEAN NOT NULL DEFAULT 0
);
CREATE TABLE Catalogs_Lang (
    CatalogsId INTEGER NOT NULL,
    LangId     TEXT NOT NULL,
    Name       TEXT NOT NULL,
    PRIMARY KEY (CatalogsId, LangId)
);
CREATE TABLE Catalogs_Entities (
    EntitiesId INTEGER NOT NULL,
    RootId     INTEGER NOT NULL,
    [default]  INTEGER NOT NULL,
    PRIMARY KEY (EntitiesId, RootId)
);
CREATE TABLE Catalogs_Assignments (
    Id         INTEGER PRIMARY KEY,
    CatalogsId INTEGER NOT NULL,
    EntitiesId INTEGER NOT NULL,
    DataId     INTEGER NOT NULL
);
CREATE TABLE Visibility (
    ProgramsId INTEGER NOT NULL,
    CatalogsId INTEGER NOT NULL,
    IsVisible  BOOLEAN NOT NULL,
    PRIMARY KEY (ProgramsId, CatalogsId)
);

-- EntitiesId (DBSettings.GetEntity): Materials 1, Constructions 2, Climates 3, Windows 4, EnergySources 7,
-- (InstallationComponents 8: EPass2.sqlite), Glazings 9.
INSERT INTO Catalogs (Id, ParentId, RootId, WriteProtected) VALUES
    (10, NULL, 10, 1), (11, NULL, 11, 0),
    (12, 10, 10, 1), (13, 10, 10, 1), (14, 10, 10, 1), (15, 10, 10, 1), (16, 10, 10, 1),
    (20, NULL, 20, 1), (21, NULL, 21, 0),
    (22, 20, 20, 1), (23, 20, 20, 1),
    (30, NULL, 30, 1), (31, NULL, 31, 0),
    (40, NULL, 40, 1), (41, NULL, 41, 0),
    (70, NULL, 70, 1), (71, NULL, 71, 0),
    (90, NULL, 90, 1), (91, NULL, 91, 0);

INSERT INTO Catalogs_Lang (CatalogsId, LangId, Name) VALUES
    (10, 'de', 'Baustoffe'),                         (10, 'en', 'Materials'),
    (11, 'de', 'Eigene Baustoffe'),                  (11, 'en', 'User materials'),
    (12, 'de', 'Mauerwerk und Beton'),               (12, 'en', 'Masonry and concrete'),
    (13, 'de', 'Dämmstoffe'),                        (13, 'en', 'Insulation'),
    (14, 'de', 'Putze'),                             (14, 'en', 'Plasters and renders'),
    (15, 'de', 'Holz und Holzwerkstoffe'),           (15, 'en', 'Timber and wood-based panels'),
    (16, 'de', 'Bahnen, Folien und Luftschichten'),  (16, 'en', 'Membranes, foils and air layers'),
    (20, 'de', 'Konstruktionen'),                    (20, 'en', 'Constructions'),
    (21, 'de', 'Eigene Konstruktionen'),             (21, 'en', 'User constructions'),
    (22, 'de', 'Außenwände'),                        (22, 'en', 'External walls'),
    (23, 'de', 'Dächer'),                            (23, 'en', 'Roofs'),
    (30, 'de', 'Klima'),                             (30, 'en', 'Climate'),
    (31, 'de', 'Eigene Klimadaten'),                 (31, 'en', 'User climates'),
    (40, 'de', 'Fenster'),                           (40, 'en', 'Windows'),
    (41, 'de', 'Eigene Fenster'),                    (41, 'en', 'User windows'),
    (70, 'de', 'Energieträger'),                     (70, 'en', 'Energy sources'),
    (71, 'de', 'Eigene Energieträger'),              (71, 'en', 'User energy sources'),
    (90, 'de', 'Verglasungen'),                      (90, 'en', 'Glazings'),
    (91, 'de', 'Eigene Verglasungen'),               (91, 'en', 'User glazings');

INSERT INTO Catalogs_Entities (EntitiesId, RootId, [default]) VALUES
    (1, 10, 1), (1, 11, 0),
    (2, 20, 1), (2, 21, 0),
    (3, 30, 1), (3, 31, 0),
    (4, 40, 1), (4, 41, 0),
    (7, 70, 1), (7, 71, 0),
    (9, 90, 1), (9, 91, 0);

-- every catalogue visible for every program
INSERT INTO Visibility (ProgramsId, CatalogsId, IsVisible)
SELECT P.ProgramsId, C.Id, 1 FROM Programs P, Catalogs C;

-- ---------------------------------------------------------------------------------------------------------
-- Colours (DBModule.colorTable, DBTools.GetColorFromId); Materials.ColorId refers to ColorId.
CREATE TABLE Colors (
    ColorId INTEGER PRIMARY KEY,
    Red     INTEGER NOT NULL,
    Green   INTEGER NOT NULL,
    Blue    INTEGER NOT NULL
);
INSERT INTO Colors (ColorId, Red, Green, Blue) VALUES
    (1, 160, 160, 160),   -- Beton grau
    (2, 190,  90,  60),   -- Ziegel rot
    (3, 235, 230, 215),   -- Kalksandstein
    (4, 250, 225, 100),   -- Mineralwolle gelb
    (5, 240, 240, 245),   -- EPS weiß
    (6, 225, 215, 195),   -- Putz
    (7, 205, 160, 100),   -- Holz
    (8, 215, 185, 125),   -- OSB
    (9,  80, 120, 200),   -- Folie
    (10, 210, 235, 255),  -- Luft
    (11,  45,  45,  45);  -- Bitumen

-- ---------------------------------------------------------------------------------------------------------
-- Materials (EMaterial). Grid columns HeatConductivity, SpecificHeatCapacity, RawDensity, TypeId (DBModule.DatabaseAndColumns);
-- CategoryId (DBModule.CatalogTree), IsCompoundMaterial (DBModule.cs/.CatalogsInDatabase); the rest named after EMaterial fields.
-- HatchId: Hatches enum (0 Plain, 2 Insulation, 3 Sealant, 4 Wood, 8 ConcreteArmoured, 10 Brick, 11 Plaster,
-- -1 None). Ventilation: AirLayerVentilation (0 None, 1 Weak, 2 Strong). Sd_gueltig = 1: Sd_Wert is used
-- instead of MuMin/MuMax.
CREATE TABLE Materials (
    DataId               INTEGER PRIMARY KEY,
    HeatConductivity     REAL NOT NULL DEFAULT 0,  -- lambda
    RawDensity           REAL NOT NULL DEFAULT 0,  -- rho
    SpecificHeatCapacity REAL NOT NULL DEFAULT 0,  -- c
    MuMin                REAL NOT NULL DEFAULT 0,  -- mueMin
    MuMax                REAL NOT NULL DEFAULT 0,  -- mueMax
    Sd_Wert              REAL NOT NULL DEFAULT 0,  -- sd_Wert [m]
    Sd_gueltig           BOOLEAN NOT NULL DEFAULT 0,
    IsAirLayer           BOOLEAN NOT NULL DEFAULT 0,
    Ventilation          INTEGER NOT NULL DEFAULT 0,
    ColorId              INTEGER NOT NULL DEFAULT 0,
    HatchId              INTEGER NOT NULL DEFAULT 0,
    TypeId               INTEGER NOT NULL DEFAULT 0,
    CategoryId           INTEGER NOT NULL DEFAULT 0,  -- MaterialCategory
    IsCompoundMaterial   BOOLEAN NOT NULL DEFAULT 0,
    ExternalId           TEXT,
    Lambda_10            REAL NOT NULL DEFAULT 0      -- lambda_10
);
CREATE TABLE Materials_Lang (
    DataId   INTEGER NOT NULL,
    LangId   TEXT NOT NULL,
    Name     TEXT NOT NULL,
    InfoText TEXT,                                    -- description
    PRIMARY KEY (DataId, LangId)
);
-- thickness choices of a material (EMaterial.thicknessList), mm
CREATE TABLE Materials_Thickness (
    DataId    INTEGER NOT NULL,
    Thickness REAL NOT NULL,
    PRIMARY KEY (DataId, Thickness)
);
-- layers of a compound material (DBModule.EntryButtons), empty
CREATE TABLE Compound_Material_Layers (
    DataId     INTEGER NOT NULL,
    LayerId    INTEGER NOT NULL,
    MaterialId INTEGER NOT NULL,
    Thickness  REAL NOT NULL,
    PRIMARY KEY (DataId, LayerId)
);
-- Esther (WUFI) material functions (DBModule.EntryButtons, read only with DBModuleSettings.WithEstherData): a material
-- with functions is a WUFI material (EMaterial.isWufi; the Esther API reads only those)
CREATE TABLE Esther_Material_Materialfunction (
    MaterialId INTEGER NOT NULL,
    FunctionId INTEGER NOT NULL,
    XValue     REAL NOT NULL,
    YValue     REAL NOT NULL
);

INSERT INTO Materials (DataId, HeatConductivity, RawDensity, SpecificHeatCapacity, MuMin, MuMax,
                       Sd_Wert, Sd_gueltig, IsAirLayer, Ventilation, ColorId, HatchId, Lambda_10) VALUES
    (101, 2.5,   2400, 1.0,  80,     130,    0, 0, 0, 0,  1,  8, 0),  -- Stahlbeton
    (102, 0.58,  1400, 1.0,  5,      10,     0, 0, 0, 0,  2, 10, 0),  -- Hochlochziegel
    (103, 0.99,  1800, 1.0,  15,     25,     0, 0, 0, 0,  3, 10, 0),  -- Kalksandstein
    (104, 0.035, 30,   1.03, 1,      1,      0, 0, 0, 0,  4,  2, 0),  -- Mineralwolle
    (105, 0.035, 20,   1.5,  20,     100,    0, 0, 0, 0,  5,  2, 0),  -- EPS
    (106, 0.51,  1200, 1.0,  10,     10,     0, 0, 0, 0,  6, 11, 0),  -- Gipsputz
    (107, 1.0,   1800, 1.0,  15,     35,     0, 0, 0, 0,  6, 11, 0),  -- Kalkzementputz
    (108, 0.13,  500,  1.6,  20,     50,     0, 0, 0, 0,  7,  4, 0),  -- Nadelholz
    (109, 0.13,  650,  1.7,  30,     50,     0, 0, 0, 0,  8,  4, 0),  -- OSB
    (110, 0.33,  920,  2.2,  100000, 100000, 0, 0, 0, 0,  9,  3, 0),  -- PE-Folie: sd = mu * d
    (111, 0,     1.23, 1.008, 1,     1,      0, 0, 1, 0, 10, -1, 0),  -- ruhende Luftschicht
    (112, 0.23,  1100, 1.0,  50000,  50000,  0, 0, 0, 0, 11,  3, 0);  -- Bitumenbahn

INSERT INTO Materials_Lang (DataId, LangId, Name, InfoText) VALUES
    (101, 'de', 'Stahlbeton (2 % Bewehrung)', 'Bemessungswerte nach DIN EN ISO 10456'),
    (101, 'en', 'Reinforced concrete (2 % steel)', 'Design values per EN ISO 10456'),
    (102, 'de', 'Hochlochziegel 1400 kg/m³, Normalmörtel', 'Mauerwerk nach DIN 4108-4'),
    (102, 'en', 'Vertically perforated brick 1400 kg/m³, normal mortar', 'Masonry per DIN 4108-4'),
    (103, 'de', 'Kalksandstein 1800 kg/m³', 'Mauerwerk nach DIN 4108-4'),
    (103, 'en', 'Calcium silicate brick 1800 kg/m³', 'Masonry per DIN 4108-4'),
    (104, 'de', 'Mineralwolle WLS 035', 'Wärmedämmung, Bemessungswert 0,035 W/(mK)'),
    (104, 'en', 'Mineral wool 035', 'Thermal insulation, design value 0.035 W/(mK)'),
    (105, 'de', 'EPS-Hartschaum WLS 035', 'Wärmedämmung, Bemessungswert 0,035 W/(mK)'),
    (105, 'en', 'Expanded polystyrene (EPS) 035', 'Thermal insulation, design value 0.035 W/(mK)'),
    (106, 'de', 'Gipsputz ohne Zuschlag', 'Innenputz nach DIN 4108-4'),
    (106, 'en', 'Gypsum plaster without aggregate', 'Interior plaster per DIN 4108-4'),
    (107, 'de', 'Kalkzementputz', 'Außenputz nach DIN 4108-4'),
    (107, 'en', 'Lime-cement render', 'External render per DIN 4108-4'),
    (108, 'de', 'Nadelholz (Konstruktionsvollholz)', 'Bemessungswerte nach DIN EN ISO 10456'),
    (108, 'en', 'Softwood (structural timber)', 'Design values per EN ISO 10456'),
    (109, 'de', 'OSB-Platte', 'Bemessungswerte nach DIN EN ISO 10456'),
    (109, 'en', 'Oriented strand board (OSB)', 'Design values per EN ISO 10456'),
    (110, 'de', 'PE-Folie (Dampfsperre)', 'Polyethylen; sd = µ · d, bei 0,2 mm sd = 20 m'),
    (110, 'en', 'PE foil (vapour barrier)', 'Polyethylene; sd = µ · d, 20 m at 0.2 mm'),
    (111, 'de', 'Ruhende Luftschicht', 'Wärmedurchlasswiderstand nach DIN EN ISO 6946 aus der Dicke'),
    (111, 'en', 'Unventilated air layer', 'Thermal resistance per EN ISO 6946 from its thickness'),
    (112, 'de', 'Bitumenbahn', 'Bemessungswerte nach DIN EN ISO 10456'),
    (112, 'en', 'Bitumen membrane', 'Design values per EN ISO 10456');

INSERT INTO Materials_Thickness (DataId, Thickness) VALUES
    (101, 160), (101, 180), (101, 200), (101, 250),
    (102, 175), (102, 240), (102, 300), (102, 365),
    (103, 115), (103, 175), (103, 240),
    (104, 60), (104, 100), (104, 140), (104, 160), (104, 200),
    (105, 60), (105, 100), (105, 140), (105, 160), (105, 200),
    (106, 10), (106, 15),
    (107, 10), (107, 15), (107, 20),
    (108, 24), (108, 60), (108, 160),
    (109, 12), (109, 15), (109, 18), (109, 22),
    (110, 0.2),
    (111, 10), (111, 20), (111, 40),
    (112, 4), (112, 8);

INSERT INTO Catalogs_Assignments (CatalogsId, EntitiesId, DataId) VALUES
    (12, 1, 101), (12, 1, 102), (12, 1, 103),
    (13, 1, 104), (13, 1, 105),
    (14, 1, 106), (14, 1, 107),
    (15, 1, 108), (15, 1, 109),
    (16, 1, 110), (16, 1, 111), (16, 1, 112);

-- Kalkzementputz as WUFI material, example values: 1 moisture storage (RH [-] -> w [kg/m3]),
-- 2 liquid transport, suction (w -> Dws [m2/s]), 4 thermal conductivity (w -> lambda [W/(mK)])
INSERT INTO Esther_Material_Materialfunction (MaterialId, FunctionId, XValue, YValue) VALUES
    (107, 1, 0, 0), (107, 1, 0.8, 45), (107, 1, 0.95, 80), (107, 1, 1.0, 210),
    (107, 2, 0, 0), (107, 2, 45, 1.0E-10), (107, 2, 210, 1.7E-8),
    (107, 4, 0, 1.0), (107, 4, 210, 1.6);

-- ---------------------------------------------------------------------------------------------------------
-- Constructions (EConstruction). Grid columns k_Wert (U [W/(m2K)]) and R_Wert (R_T [m2K/W]) (DBModule.DatabaseAndColumns),
-- [Partial] (DBModule.cs); UValueAddition (.55), ExternalId (.56), ShortName and Color (ARGB, .68) from the
-- fields uValueAddition, externalId, shortName, Color.
CREATE TABLE Constructions (
    DataId         INTEGER PRIMARY KEY,
    k_Wert         REAL NOT NULL DEFAULT 0,
    R_Wert         REAL NOT NULL DEFAULT 0,
    [Partial]      BOOLEAN NOT NULL DEFAULT 0,
    UValueAddition REAL NOT NULL DEFAULT 0,
    ExternalId     TEXT,
    ShortName      TEXT,
    Color          INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE Constructions_Lang (
    DataId   INTEGER NOT NULL,
    LangId   TEXT NOT NULL,
    Name     TEXT NOT NULL,
    InfoText TEXT,
    PRIMARY KEY (DataId, LangId)
);
-- Layers (EConstructionLayer), LayerNo 1 = inside (room side). A frame (inhomogeneous) layer is several rows
-- with the same LayerNo, PosInLayer 1, 2, ..., IsFrameLayer = 1 and the Width of each stripe in mm
-- (DBModuleXmlIO: FrameLayer/Width). Thickness and Width in mm. RelevantUValue = 0: ignored for U.
CREATE TABLE Constructions_Layers (
    ConstructionId INTEGER NOT NULL,
    LayerNo        INTEGER NOT NULL,
    PosInLayer     INTEGER NOT NULL DEFAULT 1,
    MaterialId     INTEGER NOT NULL,
    Thickness      REAL NOT NULL,
    Width          REAL NOT NULL DEFAULT 0,
    IsFrameLayer   BOOLEAN NOT NULL DEFAULT 0,
    IsOrthogonal   BOOLEAN NOT NULL DEFAULT 0,
    RelevantUValue BOOLEAN NOT NULL DEFAULT 1,
    PRIMARY KEY (ConstructionId, LayerNo, PosInLayer)
);

-- U per DIN EN ISO 6946 (walls Rsi 0.13 / Rse 0.04, roof upwards Rsi 0.10 / Rse 0.04; frame wall: mean of the
-- upper and lower limit).
INSERT INTO Constructions (DataId, k_Wert, R_Wert, [Partial], UValueAddition, ShortName, Color) VALUES
    (201, 0.216, 4.623, 0, 0, 'AW1', -1657716),
    (202, 0.169, 5.933, 0, 0, 'AW2', -3298706),
    (203, 0.167, 6.006, 0, 0, 'DA1', -6908256);

INSERT INTO Constructions_Lang (DataId, LangId, Name, InfoText) VALUES
    (201, 'de', 'Außenwand Hochlochziegel 240 mm mit WDVS EPS 140 mm',
                'Gipsputz 15 / Hochlochziegel 240 / EPS 035 140 / Kalkzementputz 10 mm'),
    (201, 'en', 'External wall, perforated brick 240 mm with ETICS EPS 140 mm',
                'Gypsum plaster 15 / brick 240 / EPS 035 140 / lime-cement render 10 mm'),
    (202, 'de', 'Außenwand Holzrahmenbau 160 mm mit WDVS',
                'OSB 15 / PE-Folie / Holzständer 60 mm, e = 625 mm, Gefach Mineralwolle 160 / OSB 15 / EPS 60 / Kalkzementputz 10 mm'),
    (202, 'en', 'External wall, timber frame 160 mm with ETICS',
                'OSB 15 / PE foil / studs 60 mm at 625 mm, mineral wool 160 / OSB 15 / EPS 60 / lime-cement render 10 mm'),
    (203, 'de', 'Flachdach Stahlbeton 200 mm, Warmdach EPS 200 mm',
                'Gipsputz 10 / Stahlbeton 200 / Bitumen-Dampfsperre 4 / EPS 035 200 / Bitumenabdichtung 8 mm'),
    (203, 'en', 'Flat roof, reinforced concrete 200 mm, warm roof EPS 200 mm',
                'Gypsum plaster 10 / concrete 200 / bitumen vapour barrier 4 / EPS 035 200 / bitumen waterproofing 8 mm');

INSERT INTO Constructions_Layers (ConstructionId, LayerNo, PosInLayer, MaterialId, Thickness, Width, IsFrameLayer) VALUES
    (201, 1, 1, 106, 15,  0, 0),
    (201, 2, 1, 102, 240, 0, 0),
    (201, 3, 1, 105, 140, 0, 0),
    (201, 4, 1, 107, 10,  0, 0),
    (202, 1, 1, 109, 15,  0, 0),
    (202, 2, 1, 110, 0.2, 0, 0),
    (202, 3, 1, 104, 160, 565, 1),   -- Gefach: Mineralwolle, 565 mm breit
    (202, 3, 2, 108, 160, 60,  1),   -- Ständer: Nadelholz 60 mm (Anteil 60/625 = 9.6 %)
    (202, 4, 1, 109, 15,  0, 0),
    (202, 5, 1, 105, 60,  0, 0),
    (202, 6, 1, 107, 10,  0, 0),
    (203, 1, 1, 106, 10,  0, 0),
    (203, 2, 1, 101, 200, 0, 0),
    (203, 3, 1, 112, 4,   0, 0),
    (203, 4, 1, 105, 200, 0, 0),
    (203, 5, 1, 112, 8,   0, 0);

INSERT INTO Catalogs_Assignments (CatalogsId, EntitiesId, DataId) VALUES
    (22, 2, 201), (22, 2, 202), (23, 2, 203);

-- ---------------------------------------------------------------------------------------------------------
-- Crafts and components (FormEditComponents, DBModuleChangeCurrentEntity.ReadCrafts, DBModule.Initialization/.cs).
-- Crafts: one flag per program (Helena = shown in this program's craft filter); BuildingType 1 Hochbau,
-- 2 Industriehalle.
CREATE TABLE Crafts (
    CraftsId          INTEGER PRIMARY KEY,
    BuildingType      INTEGER NOT NULL DEFAULT 1,
    AmpersandPosition INTEGER NOT NULL DEFAULT 0,
    Sophia            BOOLEAN NOT NULL DEFAULT 0,
    Helena            BOOLEAN NOT NULL DEFAULT 0,
    Argos             BOOLEAN NOT NULL DEFAULT 0,
    Bastian           BOOLEAN NOT NULL DEFAULT 0,
    Esther            BOOLEAN NOT NULL DEFAULT 0,
    Baucis            BOOLEAN NOT NULL DEFAULT 0,
    Gabi              BOOLEAN NOT NULL DEFAULT 0,
    Robert_Wanda      BOOLEAN NOT NULL DEFAULT 0,
    AVA_Diskette      BOOLEAN NOT NULL DEFAULT 0
);
CREATE TABLE Crafts_Lang (
    CraftsId      INTEGER NOT NULL,
    LangId        TEXT NOT NULL,
    Name          TEXT NOT NULL,
    InDevelopment BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (CraftsId, LangId)
);
CREATE TABLE Components (
    CraftsId                INTEGER NOT NULL,
    ComponentsId            INTEGER NOT NULL,
    AmpersandPosition       INTEGER NOT NULL DEFAULT 0,
    HeatProtection          BOOLEAN NOT NULL DEFAULT 0,
    NoiseProtection         BOOLEAN NOT NULL DEFAULT 0,
    SubsonicNoiseProtection BOOLEAN NOT NULL DEFAULT 0,
    FireProtection          BOOLEAN NOT NULL DEFAULT 0,
    ClimateConstraint       INTEGER NOT NULL DEFAULT 0,
    isVertical              BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (CraftsId, ComponentsId)
);
CREATE TABLE Components_Lang (
    CraftsId     INTEGER NOT NULL,
    ComponentsId INTEGER NOT NULL,
    LangId       TEXT NOT NULL,
    Name         TEXT NOT NULL,
    PRIMARY KEY (CraftsId, ComponentsId, LangId)
);
CREATE TABLE Components_Constructions_Assignments (
    DataId       INTEGER NOT NULL,   -- Constructions.DataId
    CraftsId     INTEGER NOT NULL,
    ComponentsId INTEGER NOT NULL,
    PRIMARY KEY (DataId, CraftsId, ComponentsId)
);

INSERT INTO Crafts (CraftsId, BuildingType, AmpersandPosition, Helena) VALUES
    (1, 1, 0, 1), (2, 1, 0, 1), (3, 1, 0, 1);
INSERT INTO Crafts_Lang (CraftsId, LangId, Name) VALUES
    (1, 'de', 'Mauer- und WDVS-Arbeiten'),        (1, 'en', 'Masonry and ETICS work'),
    (2, 'de', 'Zimmer- und Holzbauarbeiten'),     (2, 'en', 'Carpentry and timber construction'),
    (3, 'de', 'Dachabdichtungsarbeiten'),         (3, 'en', 'Roof waterproofing');
INSERT INTO Components (CraftsId, ComponentsId, HeatProtection, NoiseProtection, FireProtection, isVertical) VALUES
    (1, 1, 1, 1, 1, 1),
    (2, 1, 1, 1, 1, 1),
    (3, 1, 1, 0, 1, 0);
INSERT INTO Components_Lang (CraftsId, ComponentsId, LangId, Name) VALUES
    (1, 1, 'de', 'Außenwand'), (1, 1, 'en', 'External wall'),
    (2, 1, 'de', 'Außenwand'), (2, 1, 'en', 'External wall'),
    (3, 1, 'de', 'Flachdach'), (3, 1, 'en', 'Flat roof');
INSERT INTO Components_Constructions_Assignments (DataId, CraftsId, ComponentsId) VALUES
    (201, 1, 1), (202, 2, 1), (203, 3, 1);

-- ---------------------------------------------------------------------------------------------------------
-- Climates (EClimateData). Grid columns NormOutdoorTemperature, HeightAboveSeaLevel, Latitude, Longitude
-- (DBModule.DatabaseAndColumns); Region and IsReferenceClimate from the fields.
CREATE TABLE Helena_Climates (
    DataId                 INTEGER PRIMARY KEY,
    NormOutdoorTemperature REAL NOT NULL DEFAULT 0,
    HeightAboveSeaLevel    REAL NOT NULL DEFAULT 0,
    Latitude               REAL NOT NULL DEFAULT 0,
    Longitude              REAL NOT NULL DEFAULT 0,
    Region                 INTEGER NOT NULL DEFAULT 0,
    IsReferenceClimate     BOOLEAN NOT NULL DEFAULT 0
);
CREATE TABLE Helena_Climates_Lang (
    DataId   INTEGER NOT NULL,
    LangId   TEXT NOT NULL,
    Name     TEXT NOT NULL,
    InfoText TEXT,
    PRIMARY KEY (DataId, LangId)
);
-- EClimateData.Temperature[12]: Month 1..12 = index 0..11, monthly mean [degC]
CREATE TABLE Helena_Climates_Temperatures (
    DataId      INTEGER NOT NULL,
    Month       INTEGER NOT NULL,
    Temperature REAL NOT NULL,
    PRIMARY KEY (DataId, Month)
);
-- EClimateData.SolarRadiation[12, 8, 5]: Month 1..12, Orientation 0..7 = N, NE, E, SE, S, SW, W, NW,
-- Inclination 0..4 = 0, 30, 45, 60, 90 degrees; monthly mean irradiance [W/m2]. Missing rows mean 0.
CREATE TABLE Helena_Climates_SolarRadiation (
    DataId         INTEGER NOT NULL,
    Month          INTEGER NOT NULL,
    Orientation    INTEGER NOT NULL,
    Inclination    INTEGER NOT NULL,
    SolarRadiation REAL NOT NULL,
    PRIMARY KEY (DataId, Month, Orientation, Inclination)
);

INSERT INTO Helena_Climates (DataId, NormOutdoorTemperature, HeightAboveSeaLevel, Latitude, Longitude, Region, IsReferenceClimate)
VALUES (301, -14, 81, 52.38, 13.06, 4, 0);
INSERT INTO Helena_Climates_Lang (DataId, LangId, Name, InfoText) VALUES
    (301, 'de', 'Potsdam (Beispiel)', 'Beispielklima: Monatsmittel gerundet, nur für Tests'),
    (301, 'en', 'Potsdam (example)', 'Example climate: rounded monthly means, for tests only');
INSERT INTO Helena_Climates_Temperatures (DataId, Month, Temperature) VALUES
    (301, 1, 0.9), (301, 2, 1.8), (301, 3, 4.8), (301, 4, 9.6), (301, 5, 14.0), (301, 6, 17.4),
    (301, 7, 19.4), (301, 8, 19.0), (301, 9, 14.9), (301, 10, 10.0), (301, 11, 5.2), (301, 12, 2.0);
-- horizontal (Inclination 0, all orientations) and vertical (Inclination 4) values; 30/45/60 degrees left out
INSERT INTO Helena_Climates_SolarRadiation (DataId, Month, Orientation, Inclination, SolarRadiation)
WITH r(Month, Hor, S, SEW, EW, NEW, N) AS (VALUES
        (1,  25,  50,  37,  20, 13, 13), (2,  47,  70,  55,  33, 22, 21), (3,  90,  90,  75,  55, 35, 30),
        (4, 145, 105,  95,  80, 55, 42), (5, 190, 110, 110, 100, 75, 55), (6, 205, 105, 110, 105, 80, 62),
        (7, 200, 110, 112, 105, 78, 60), (8, 170, 110, 105,  90, 62, 48), (9, 115, 100,  85,  65, 42, 35),
        (10, 65,  80,  62,  40, 25, 23), (11, 30,  50,  38,  22, 15, 14), (12, 18,  38,  28,  14, 10, 10)),
     o(Orientation) AS (VALUES (0), (1), (2), (3), (4), (5), (6), (7))
SELECT 301, Month, Orientation, 0, Hor FROM r, o
UNION ALL
SELECT 301, Month, Orientation, 4,
       CASE Orientation WHEN 0 THEN N WHEN 1 THEN NEW WHEN 2 THEN EW WHEN 3 THEN SEW
                        WHEN 4 THEN S WHEN 5 THEN SEW WHEN 6 THEN EW ELSE NEW END
FROM r, o;

INSERT INTO Catalogs_Assignments (CatalogsId, EntitiesId, DataId) VALUES (30, 3, 301);

-- ---------------------------------------------------------------------------------------------------------
-- Windows (EWindow). Grid columns U_Wert (Uw), gFactor, Rahmenanteil [%] (DBModule.DatabaseAndColumns); the rest named after
-- the fields: areas Ag (glass), Af (frame), Ap (panel) [m2], Ug, Uf, Up [W/(m2K)], lengths Lg, Lp [m],
-- Psig, Psip [W/(mK)], TauD65 (light transmittance, 0..1), gCorrection.
CREATE TABLE Helena_Windows (
    DataId           INTEGER PRIMARY KEY,
    U_Wert           REAL NOT NULL DEFAULT 0,
    gFactor          REAL NOT NULL DEFAULT 0,
    Rahmenanteil     REAL NOT NULL DEFAULT 0,
    gCorrection      REAL NOT NULL DEFAULT 0,
    Ug               REAL NOT NULL DEFAULT 0,
    Sonderverglasung BOOLEAN NOT NULL DEFAULT 0,
    TauD65           REAL NOT NULL DEFAULT 0,
    Ag               REAL NOT NULL DEFAULT 0,
    Ap               REAL NOT NULL DEFAULT 0,
    Up               REAL NOT NULL DEFAULT 0,
    Af               REAL NOT NULL DEFAULT 0,
    Uf               REAL NOT NULL DEFAULT 0,
    Lg               REAL NOT NULL DEFAULT 0,
    Psig             REAL NOT NULL DEFAULT 0,
    Lp               REAL NOT NULL DEFAULT 0,
    Psip             REAL NOT NULL DEFAULT 0
);
CREATE TABLE Helena_Windows_Lang (
    DataId   INTEGER NOT NULL,
    LangId   TEXT NOT NULL,
    Name     TEXT NOT NULL,
    InfoText TEXT,
    PRIMARY KEY (DataId, LangId)
);
-- reference size 1.23 m x 1.48 m: Uw = (Ag Ug + Af Uf + Lg Psig) / A = (1.274*0.6 + 0.546*1.1 + 4.54*0.04) / 1.82
INSERT INTO Helena_Windows (DataId, U_Wert, gFactor, Rahmenanteil, gCorrection, Ug, TauD65, Ag, Af, Uf, Lg, Psig)
VALUES (401, 0.85, 0.5, 30, 0.9, 0.6, 0.7, 1.274, 0.546, 1.1, 4.54, 0.04);
INSERT INTO Helena_Windows_Lang (DataId, LangId, Name, InfoText) VALUES
    (401, 'de', 'Holzfenster, Dreifach-Wärmeschutzverglasung', 'Uw 0,85 W/(m²K), Ug 0,6, Uf 1,1, warme Kante'),
    (401, 'en', 'Timber window, triple low-e glazing', 'Uw 0.85 W/(m²K), Ug 0.6, Uf 1.1, warm edge');
INSERT INTO Catalogs_Assignments (CatalogsId, EntitiesId, DataId) VALUES (40, 4, 401);

-- ---------------------------------------------------------------------------------------------------------
-- Energy sources (EEnergySource). Grid columns Hu [kWh/unit], CO2 [g/kWh], Cost [EUR/unit] from the main table
-- and Unit from the _Lang table (DBModule.DatabaseAndColumns marks Unit as a language column); TypeEpH (DBModule.cs filter);
-- the rest named after the fields.
CREATE TABLE Helena_EnergySources (
    DataId         INTEGER PRIMARY KEY,
    Hu             REAL NOT NULL DEFAULT 0,
    CO2            REAL NOT NULL DEFAULT 0,
    Cost           REAL NOT NULL DEFAULT 0,
    BaseCost       REAL NOT NULL DEFAULT 0,
    AnnualIncrease REAL NOT NULL DEFAULT 0,
    NO2            REAL NOT NULL DEFAULT 0,
    SO2            REAL NOT NULL DEFAULT 0,
    CO             REAL NOT NULL DEFAULT 0,
    CxHy           REAL NOT NULL DEFAULT 0,
    TypeEpH        INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE Helena_EnergySources_Lang (
    DataId   INTEGER NOT NULL,
    LangId   TEXT NOT NULL,
    Name     TEXT NOT NULL,
    Unit     TEXT,
    InfoText TEXT,
    PRIMARY KEY (DataId, LangId)
);
INSERT INTO Helena_EnergySources (DataId, Hu, CO2, Cost, TypeEpH) VALUES (701, 10.0, 240, 1.10, 1);
INSERT INTO Helena_EnergySources_Lang (DataId, LangId, Name, Unit, InfoText) VALUES
    (701, 'de', 'Erdgas H', 'm³', 'Heizwert 10 kWh/m³, CO2 240 g/kWh (GEG Anlage 9); Preis Beispielwert'),
    (701, 'en', 'Natural gas H', 'm³', 'Net calorific value 10 kWh/m³, CO2 240 g/kWh; price is an example');
INSERT INTO Catalogs_Assignments (CatalogsId, EntitiesId, DataId) VALUES (70, 7, 701);
-- Energy-source types (Helena_EnergySources.TypeEpH): names per language for the type filter of the DBModule
-- (DBTools.ReadESourcesTypesEpHTable -> DBModule.eSourcesTypesEpHTable). The type list is an example; the code
-- names no types.
CREATE TABLE Helena_EnergySources_TypesEpH (
    TypeEpH INTEGER NOT NULL,
    LangId  TEXT NOT NULL,
    Name    TEXT NOT NULL,
    PRIMARY KEY (TypeEpH, LangId)
);
INSERT INTO Helena_EnergySources_TypesEpH (TypeEpH, LangId, Name) VALUES
    (1, 'de', 'Gas'),                  (1, 'en', 'Gas'),
    (2, 'de', 'Heizöl'),               (2, 'en', 'Heating oil'),
    (3, 'de', 'Strom'),                (3, 'en', 'Electricity'),
    (4, 'de', 'Holz und Biomasse'),    (4, 'en', 'Wood and biomass'),
    (5, 'de', 'Fern- und Nahwärme'),   (5, 'en', 'District heating');

-- ---------------------------------------------------------------------------------------------------------
-- Glazings (EGlazing). Grid columns GValue, UValueGlass (DBModule.DatabaseAndColumns); the rest named after the fields:
-- pane i (1..5) with Lambda_i [W/(mK)], D_i [m], AlphaE_i (solar absorptance); TauGes (solar transmittance).
CREATE TABLE Helena_Glazings (
    DataId        INTEGER PRIMARY KEY,
    GValue        REAL NOT NULL DEFAULT 0,
    UValueGlass   REAL NOT NULL DEFAULT 0,
    NumberOfPanes INTEGER NOT NULL DEFAULT 3,
    ThicknessAndHeatConductivityAreKnown BOOLEAN NOT NULL DEFAULT 0,
    TauGes        REAL NOT NULL DEFAULT 0.4,
    Lambda1 REAL NOT NULL DEFAULT 0.8, D1 REAL NOT NULL DEFAULT 0.004, AlphaE1 REAL NOT NULL DEFAULT 0.1,
    Lambda2 REAL NOT NULL DEFAULT 0.8, D2 REAL NOT NULL DEFAULT 0.004, AlphaE2 REAL NOT NULL DEFAULT 0.1,
    Lambda3 REAL NOT NULL DEFAULT 0.8, D3 REAL NOT NULL DEFAULT 0.004, AlphaE3 REAL NOT NULL DEFAULT 0.1,
    Lambda4 REAL NOT NULL DEFAULT 0.8, D4 REAL NOT NULL DEFAULT 0.004, AlphaE4 REAL NOT NULL DEFAULT 0.1,
    Lambda5 REAL NOT NULL DEFAULT 0.8, D5 REAL NOT NULL DEFAULT 0.004, AlphaE5 REAL NOT NULL DEFAULT 0.1
);
CREATE TABLE Helena_Glazings_Lang (
    DataId   INTEGER NOT NULL,
    LangId   TEXT NOT NULL,
    Name     TEXT NOT NULL,
    InfoText TEXT,
    PRIMARY KEY (DataId, LangId)
);
INSERT INTO Helena_Glazings (DataId, GValue, UValueGlass, NumberOfPanes, ThicknessAndHeatConductivityAreKnown, TauGes,
                             Lambda1, D1, AlphaE1, Lambda2, D2, AlphaE2, Lambda3, D3, AlphaE3)
VALUES (901, 0.5, 0.6, 3, 1, 0.45, 1.0, 0.004, 0.12, 1.0, 0.004, 0.05, 1.0, 0.004, 0.06);
INSERT INTO Helena_Glazings_Lang (DataId, LangId, Name, InfoText) VALUES
    (901, 'de', 'Dreifach-Wärmeschutzglas 4/12/4/12/4, Argon', 'Ug 0,6 W/(m²K), g 0,50'),
    (901, 'en', 'Triple low-e glazing 4/12/4/12/4, argon', 'Ug 0.6 W/(m²K), g 0.50');
INSERT INTO Catalogs_Assignments (CatalogsId, EntitiesId, DataId) VALUES (90, 9, 901);

-- ---------------------------------------------------------------------------------------------------------
-- LCA (DB version >= 1.0.0.65): FormLcaImport, LcaDbHelper, FormMat. Filled by the LCA import; empty here.
CREATE TABLE LcaCategories (
    CategoryId TEXT NOT NULL,   -- e.g. '1.2.03'
    Name       TEXT,
    Level      INTEGER
);
CREATE TABLE Materials_LcaCategories (
    MaterialsId INTEGER NOT NULL,
    CategoryId  TEXT NOT NULL
);
CREATE TABLE LcaParameter (
    UUID TEXT NOT NULL, DataSource TEXT NOT NULL, Name TEXT, CategoryId TEXT, TypeId TEXT, DeclarationOwner TEXT,
    Referenzjahr INTEGER, Gueltig_bis INTEGER, Bezugsgroesse REAL, Bezugseinheit TEXT, Schuettdichte REAL,
    Flaechengewicht REAL, Rohdichte REAL, Schichtdicke REAL, Ergiebigkeit REAL, Laengengewicht REAL,
    Umrechungsfaktor REAL,
    GWP_A1_3 REAL, PENRT_A1_3 REAL, GWP_B4 REAL, PENRT_B4 REAL, GWP_B6 REAL, PENRT_B6 REAL,
    GWP_C3 REAL, PENRT_C3 REAL, GWP_C4 REAL, PENRT_C4 REAL, GWP_D REAL, PENRT_D REAL,
    Suchwort1 TEXT, Suchwort2 TEXT, Suchwort3 TEXT, Hauptkategorie TEXT
);
CREATE TABLE Materials_LcaParameter (
    MaterialsId   INTEGER NOT NULL,
    LcaUUID       TEXT NOT NULL,
    LcaDataSource TEXT NOT NULL,
    Fraction      REAL NOT NULL
);
CREATE TABLE LcaParameter_UsagePeriods (
    UUID        TEXT NOT NULL,
    DataSource  TEXT NOT NULL,
    UsagePeriod REAL,
    Comment     TEXT
);

COMMIT;
