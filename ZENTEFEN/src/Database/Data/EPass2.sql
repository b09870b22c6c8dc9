-- EPass2.sql: schema and delivered data of the installation-components database (EPass2.sqlite) of the
-- ZENTEFEN database module. Rebuild: sqlite3 EPass2.sqlite < EPass2.sql   (or ./make-db.sh)
--
-- DBModule.GetDBFilename: the entity InstallationComponents (EntitiesId 8, table Installation_Components)
-- lives in DBSettings.strDatabaseEPass; its catalogues, visibility and DB version are read from this file.
-- Conventions as in Main.sql: LangId 'de'/'en', booleans 0/1, dates Unix epoch seconds, IDs < 1e9 delivered.

BEGIN TRANSACTION;

-- Version gates are read from the current database (DBSettings.DBVersion of strDatabase), so EPass2 carries
-- the same version as Main.
CREATE TABLE DB_Version (
    ID      INTEGER PRIMARY KEY,
    Version TEXT NOT NULL,
    [Date]  DATETIME,
    Author  TEXT,
    Comment TEXT
);
INSERT INTO DB_Version (ID, Version, [Date], Author, Comment)
VALUES (1, '1.0.0.68', 1796947200, 'dbdata', 'Beispieldatenbank (Schema + Testdaten) aus EPass2.sql');

-- Catalogues: same tables as in Main.sql (Programs itself is read from Main only).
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

INSERT INTO Catalogs (Id, ParentId, RootId, WriteProtected) VALUES
    (80, NULL, 80, 1), (81, NULL, 81, 0);
INSERT INTO Catalogs_Lang (CatalogsId, LangId, Name) VALUES
    (80, 'de', 'Anlagenkomponenten'),         (80, 'en', 'Installation components'),
    (81, 'de', 'Eigene Anlagenkomponenten'),  (81, 'en', 'User installation components');
INSERT INTO Catalogs_Entities (EntitiesId, RootId, [default]) VALUES (8, 80, 1), (8, 81, 0);
-- ProgramsId 1..5 as in Main.Programs
INSERT INTO Visibility (ProgramsId, CatalogsId, IsVisible)
WITH p(ProgramsId) AS (VALUES (1), (2), (3), (4), (5))
SELECT p.ProgramsId, C.Id, 1 FROM p, Catalogs C;

-- ---------------------------------------------------------------------------------------------------------
-- Installation components (EInstallationComponent). TypeId holds the name of EInstallationComponentTypes
-- (DBModule.cs filters E.TypeId = '<name>'). The values are key/value pairs (EInstallationComponent.values,
-- DataEntry name / valueString / useDefault); keys are the dbName of InstallationComponentForm.MakeEntry.
CREATE TABLE Installation_Components (
    DataId INTEGER PRIMARY KEY,
    TypeId TEXT NOT NULL
);
CREATE TABLE Installation_Components_Lang (
    DataId   INTEGER NOT NULL,
    LangId   TEXT NOT NULL,
    Name     TEXT NOT NULL,
    InfoText TEXT,
    PRIMARY KEY (DataId, LangId)
);
CREATE TABLE Installation_Components_Data (
    DataId      INTEGER NOT NULL,
    Name        TEXT NOT NULL,
    ValueString TEXT,
    UseDefault  BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (DataId, Name)
);

INSERT INTO Installation_Components (DataId, TypeId) VALUES (801, 'CondensingBoiler_4701_H_DHW');
INSERT INTO Installation_Components_Lang (DataId, LangId, Name, InfoText) VALUES
    (801, 'de', 'Gas-Brennwertkessel 20 kW (Beispiel)', 'Heizung und Trinkwarmwasser; Kennwerte Beispielwerte'),
    (801, 'en', 'Gas condensing boiler 20 kW (example)', 'Space heating and domestic hot water; example values');
-- values as InstallationComponentForm shows them for this type (units as its labels)
INSERT INTO Installation_Components_Data (DataId, Name, ValueString, UseDefault) VALUES
    (801, 'P_H_n', '20', 0),                  -- Nennwärmeleistung [kW]
    (801, 'Kessel_eta_30', '1.08', 0),        -- Wirkungsgrad bei 30 % Teillast [-]
    (801, 'Kessel_eta_100', '0.98', 0),       -- Wirkungsgrad bei Volllast [-]
    (801, 'Kessel_qB_70', '0.8', 0),          -- Bereitschaftswärmeverlust bei 70 degC [%]
    (801, 'P_HE_H_g', '20', 0),               -- el. Leistungsaufnahme bei 30 % Teillast [W]
    (801, 'Kessel_P_HE_TW_g_100', '60', 0),   -- el. Leistungsaufnahme bei Volllast [W]
    (801, 'Kessel_theta_30', '30', 0);        -- mittlere Rücklauftemperatur bei der 30-%-Messung [degC]
INSERT INTO Catalogs_Assignments (CatalogsId, EntitiesId, DataId) VALUES (80, 8, 801);

COMMIT;
