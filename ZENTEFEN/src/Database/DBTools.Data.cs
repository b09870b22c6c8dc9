/*
 * Loads and stores building-physics database objects and the catalog tree, keeping one deep-copied
 * cache per entity. Reads go from GetEDBObjectFromDB through the cache to ReadEDBObjectFromDB,
 * then to a per-type Read method and the best language row. Writes go through CheckDataId, then
 * WriteMainRow and WriteLangRows (both via UpdateOrInsert), then one delete-then-insert batch for
 * child tables, and end in AfterWrite, which invalidates the cache and calls the external hook.
 * The three static caches share cacheLock, and EmptyCache clears the column and color caches for
 * every entity. Catalog rows become TreeNodes with parents, visibility and language fallback
 * applied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZENTEFEN.Database.Tools;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Datenzugriff des DBModuls: Lesen und Schreiben der Datenbankobjekte (Baustoffe, Konstruktionen, Klimadaten,
    /// Fenster, Energieträger, Anlagenkomponenten, Verglasungen), ihrer Katalogzuordnungen und des Katalogbaums.
    /// Die Anlagenkomponenten liegen in DBSettings.strDatabaseEPass, alles andere in DBSettings.strDatabaseMain.
    /// </summary>
    public static partial class DBTools
    {
        #region Felder

        /// <summary>
        /// Liest Zusatzdaten eines Objekts, die nicht in der Datenbank stehen (z.B. WTA-Angaben einer Konstruktion).
        /// Wird vom Programm gesetzt; GetEDBObjectFromDB ruft es für jedes gelesene Objekt auf.
        /// </summary>
        public static Action<EDBObject> ReadAdditionalInformationFromExternalSources;

        /// <summary>
        /// Schreibt die Zusatzdaten eines Objekts, die nicht in der Datenbank stehen. Wird vom Programm gesetzt;
        /// die Write...ToDB-Methoden rufen es nach dem Schreiben auf.
        /// </summary>
        public static Action<EDBObject> WriteAdditionalInformationToExternalSources;

        /// <summary>Die Kataloge, denen das zuletzt bearbeitete Objekt zugeordnet war (für Rückgängig).</summary>
        public static List<int> oldListCatalogIDs;

        /// <summary>Die Wurzelknoten des Katalogbaums des zuletzt bearbeiteten Objekts.</summary>
        public static List<TreeNode> catalogNodes;

        /// <summary>Der Zustand des zuletzt bearbeiteten Objekts vor der Bearbeitung (für Rückgängig).</summary>
        public static EDBObject eDBObjectClone;

        /// <summary>Länge, auf die Namen gekürzt werden (Textfelder der Access-Datenbank).</summary>
        const int maxNameLength = 255;

        /// <summary>
        /// Guards cache, columnsCache and colorsCache. It is held only around dictionary access,
        /// never during a database query, so two threads can read the same row at once; the later
        /// AddToCache then replaces the earlier entry.
        /// </summary>
        static readonly object cacheLock = new object();

        /// <summary>Gelesene Objekte je Entität; Schlüssel: Datei, Sprache und DataId.</summary>
        static readonly Dictionary<Entities, Dictionary<string, EDBObject>> cache = new Dictionary<Entities, Dictionary<string, EDBObject>>();

        /// <summary>Spaltennamen je Datei und Tabelle (Spalten kommen mit neueren Datenbankversionen hinzu).</summary>
        static readonly Dictionary<string, HashSet<string>> columnsCache = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Color table per main database path, filled by GetAllColors and dropped by EmptyCache, so
        /// switching the main database reads the colors again.
        /// </summary>
        static readonly Dictionary<string, Dictionary<int, Color>> colorsCache = new Dictionary<string, Dictionary<int, Color>>();

        /// <summary>
        /// German fallback texts for GetString, used when ELoc has no translation; a key missing
        /// here uses the key itself as fallback.
        /// </summary>
        static readonly Dictionary<string, string> defaultTexts = new Dictionary<string, string>
        {
            { "entry", "Eintrag" },
        };

        #endregion

        #region Texte und Meldungen

        /// <summary>
        /// Der lokalisierte Text zum Schlüssel (ELoc-Schlüssel "DBTools." + key).
        /// </summary>
        public static string GetString(string key)
        {
            // Picks the fallback text first: GetString("entry") asks ELoc for "DBTools.entry" with
            // fallback "Eintrag", while GetString("Foo") asks for "DBTools.Foo" with fallback
            // "Foo".
            string defaultText;
            if (!defaultTexts.TryGetValue(key, out defaultText))
                defaultText = key;
            return ELoc.Get("DBTools." + key, defaultText);
        }

        /// <summary>
        /// Zeigt eine Fehlermeldung über die Fehlerausgabe des Frameworks (EError) an.
        /// </summary>
        public static void Error(string msg)
        {
            // Every message from this class goes out with SEVERE severity; the caller keeps
            // running after the call.
            EError.Error(Err.SEVERE, msg);
        }

        /// <summary>
        /// Kürzt einen Namen auf die Länge, die die Namensspalte der Tabelle &lt;Entität&gt;_Lang aufnimmt.
        /// </summary>
        public static string ShortenNameString(string name, Entities entity)
        {
            // A null name comes back as null, and a name of up to 255 characters comes back
            // unchanged.
            if (name == null || name.Length <= maxNameLength)
                return name;
            // Keeps 252 characters and appends "...", so the result is exactly maxNameLength long;
            // for example, a 300-character name becomes its first 252 characters plus the three
            // dots, 255 in all. The same limit applies to every entity.
            return name.Substring(0, maxNameLength - 3) + "...";
        }

        #endregion

        #region Lesen

        /// <summary>
        /// Liest ein Objekt aus der Datenbank (über den Zwischenspeicher); ein fehlender Eintrag wird gemeldet.
        /// </summary>
        public static EDBObject GetEDBObjectFromDB(Entities entity, int dataId)
        {
            // Missing entries and database errors are both reported through Error, and the caller
            // gets null.
            return GetEDBObjectFromDB(entity, dataId, true);
        }

        /// <summary>
        /// Liest ein Objekt aus der Datenbank. Gelesene Objekte werden zwischengespeichert; geliefert wird stets
        /// eine Kopie, die der Aufrufer ändern darf.
        /// </summary>
        /// <param name="showErrorMessage">
        /// true: ein fehlender Eintrag oder ein Datenbankfehler wird gemeldet (Error) und null geliefert;
        /// false: ein fehlender Eintrag gibt stillschweigend null, ein Datenbankfehler wird als DatabaseException
        /// weitergegeben.
        /// </param>
        /// <returns>das Objekt oder null, wenn es den Eintrag nicht gibt</returns>
        public static EDBObject GetEDBObjectFromDB(Entities entity, int dataId, bool showErrorMessage)
        {
            // The try covers the cache lookup and the database read alike, so a DatabaseException
            // from ReadEDBObjectFromDB or its helpers lands in the single catch below.
            try
            {
                // The key holds the database file and the current langId, so after a language or
                // database switch the old entries are simply not found, rather than returned in
                // the wrong language.
                string key = GetCacheKey(entity, dataId);
                EDBObject edbObject;
                // Only the lookup runs under the lock; the slow database read below runs outside
                // it.
                lock (cacheLock)
                {
                    Dictionary<string, EDBObject> entityCache;
                    // A missing entity dictionary and a missing key both count as a cache miss.
                    if (!cache.TryGetValue(entity, out entityCache) || !entityCache.TryGetValue(key, out edbObject))
                        edbObject = null;
                }
                if (edbObject == null)
                {
                    // ReadEDBObjectFromDB returns null only when the main table has no row with
                    // this DataId; all other failures come as exceptions.
                    edbObject = ReadEDBObjectFromDB(entity, dataId);
                    if (edbObject == null)
                    {
                        if (showErrorMessage)
                            Error(string.Format(ELoc.Get("DBTools.EntryNotFound", "Der Eintrag {0} wurde in der Datenbank nicht gefunden."), dataId));
                        return null;
                    }
                    // The cache keeps the freshly read instance itself. Every caller, including
                    // this one, receives a DeepCopy, so the cached instance is never handed out.
                    AddToCache(entity, key, edbObject);
                }
                // Each call builds a new copy, so the caller may change it freely, and the cache
                // changes only through AddToCache or the invalidation methods.
                return (EDBObject)edbObject.DeepCopy();
            }
            catch (DatabaseTools.DatabaseException ex)
            {
                // With messages off, the database error reaches the caller unchanged; throw
                // without an argument keeps the stack trace.
                if (!showErrorMessage)
                    throw;
                Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Liest das Objekt mit der externen Id (Import).
        /// </summary>
        /// <returns>das Objekt oder null</returns>
        public static EDBObject GetEDBObjectFromDB(Entities entity, string externalId)
        {
            // FindDataIdByExternalId returns -1 for a null or empty id and for no match. A found
            // id is then read through the overload that reports a missing row with an error
            // message.
            int dataId = FindDataIdByExternalId(entity, externalId);
            return dataId < 0 ? null : GetEDBObjectFromDB(entity, dataId);
        }

        /// <summary>
        /// Liest ein Objekt an dem Zwischenspeicher vorbei neu aus der Datenbank und legt es in den Zwischenspeicher.
        /// </summary>
        /// <returns>das Objekt oder null, wenn es den Eintrag nicht gibt</returns>
        public static EDBObject GetEDBObjectFromDBUncached(Entities entity, int dataId)
        {
            // The old entry is dropped before reading, so a row deleted in the database no longer
            // lingers in the cache. Database errors are not caught here and reach the caller.
            string key = GetCacheKey(entity, dataId);
            RemoveFromCache(entity, key);
            EDBObject edbObject = ReadEDBObjectFromDB(entity, dataId);
            if (edbObject == null)
                return null;
            AddToCache(entity, key, edbObject);
            return (EDBObject)edbObject.DeepCopy();
        }

        public static EMaterial GetMaterialFromDB(int dataId, bool showErrorMessage)
        {
            // The result is null for a missing row, or when showErrorMessage is true and a
            // database error was reported.
            return GetEDBObjectFromDB(Entities.Materials, dataId, showErrorMessage) as EMaterial;
        }

        /// <summary>
        /// Liest eine Konstruktion; ein fehlender Eintrag gibt null ohne Meldung.
        /// </summary>
        public static EConstruction GetConstructionFromDB(int dataId)
        {
            // With showErrorMessage false, a missing row gives null silently, while a database
            // error is thrown to the caller as DatabaseException.
            return GetConstructionFromDB(dataId, false);
        }

        public static EConstruction GetConstructionFromDB(int dataId, bool showErrorMessage)
        {
            return GetEDBObjectFromDB(Entities.Constructions, dataId, showErrorMessage) as EConstruction;
        }

        /// <summary>
        /// Gibt es einen Eintrag mit dieser externen Id?
        /// </summary>
        public static bool HasEDBObjectWithExternalId(Entities entity, string externalId)
        {
            // An empty or null externalId always gives false, because FindDataIdByExternalId
            // returns -1 without a query.
            return FindDataIdByExternalId(entity, externalId) >= 0;
        }

        /// <summary>
        /// Leert den Zwischenspeicher der gelesenen Objekte einer Entität, dazu die gemerkten Spalten und Farben
        /// (die Datenbank kann inzwischen gewechselt oder ersetzt worden sein).
        /// </summary>
        public static void EmptyCache(Entities entity)
        {
            // Only this entity's objects are dropped, but the column and color caches are cleared
            // for all databases, because they are keyed by file and not by entity.
            lock (cacheLock)
            {
                cache.Remove(entity);
                columnsCache.Clear();
                colorsCache.Clear();
            }
        }

        /// <summary>
        /// Example: dataId 42 with langId "de" gives "&lt;database file of the entity&gt;|de|42".
        /// The invariant culture keeps the digits free of group separators.
        /// </summary>
        static string GetCacheKey(Entities entity, int dataId)
        {
            return GetDBFileName(entity) + "|" + DBSettings.langId + "|" + dataId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates the entity's dictionary on first use; an existing key is overwritten.
        /// </summary>
        static void AddToCache(Entities entity, string key, EDBObject edbObject)
        {
            lock (cacheLock)
            {
                Dictionary<string, EDBObject> entityCache;
                if (!cache.TryGetValue(entity, out entityCache))
                    cache[entity] = entityCache = new Dictionary<string, EDBObject>();
                entityCache[key] = edbObject;
            }
        }

        /// <summary>
        /// A missing entity dictionary or key is ignored.
        /// </summary>
        static void RemoveFromCache(Entities entity, string key)
        {
            lock (cacheLock)
            {
                Dictionary<string, EDBObject> entityCache;
                if (cache.TryGetValue(entity, out entityCache))
                    entityCache.Remove(key);
            }
        }

        /// <summary>
        /// Nach einer Änderung: das Objekt aus dem Zwischenspeicher nehmen. Konstruktionen und Verbundbaustoffe
        /// enthalten Baustoffe; nach der Änderung eines Baustoffs werden sie daher neu gelesen.
        /// </summary>
        static void InvalidateCache(Entities entity, int dataId)
        {
            // Constructions and compound materials carry copies of their layer materials taken
            // when they were read, so changing any material clears all materials and all
            // constructions, in every language.
            if (entity == Entities.Materials)
            {
                EmptyCache(Entities.Materials);
                EmptyCache(Entities.Constructions);
            }
            else
            {
                // Other entities drop only the entry for the current language; entries cached
                // under another langId stay until EmptyCache.
                RemoveFromCache(entity, GetCacheKey(entity, dataId));
            }
        }

        /// <summary>
        /// Die Datei der Entität: Anlagenkomponenten in der EPass-Datenbank, alles andere in der Hauptdatenbank
        /// (wie DBModule.GetDBFilename).
        /// </summary>
        internal static string GetDBFileName(Entities entity)
        {
            // Every other entity, including anything added to Entities later, is routed to the
            // main database.
            return entity == Entities.InstallationComponents ? DBSettings.strDatabaseEPass : DBSettings.strDatabaseMain;
        }

        static string GetTableName(Entities entity)
        {
            // DBSettings.GetEntity gives null for an entity it does not know, and that becomes an
            // ArgumentException instead of a NullReferenceException further down.
            Entity e = DBSettings.GetEntity(entity);
            if (e == null)
                throw new ArgumentException("unknown entity: " + entity, "entity");
            return e.TableName;
        }

        static int FindDataIdByExternalId(Entities entity, string externalId)
        {
            // -1 is the "not found" value that both callers test for.
            if (string.IsNullOrEmpty(externalId))
                return -1;
            // If several rows share the external id, ORDER BY DataId and Rows[0] return the
            // smallest DataId.
            DataTable dt = DatabaseTools.GetDataTable(GetDBFileName(entity), "SELECT DataId FROM " + GetTableName(entity)
                + " WHERE ExternalId = " + DatabaseTools.ConvertToDBString(externalId) + " ORDER BY DataId", false);
            return dt.Rows.Count == 0 ? -1 : DatabaseTools.ConvertToInt32(dt.Rows[0]["DataId"]);
        }

        /// <summary>
        /// Liest ein Objekt ohne Zwischenspeicher.
        /// </summary>
        static EDBObject ReadEDBObjectFromDB(Entities entity, int dataId)
        {
            // File and table both follow from the entity, so the child-table queries in the Read
            // methods use the same database as this main row.
            string file = GetDBFileName(entity);
            string table = GetTableName(entity);
            // Only the first row is used; null means the entry does not exist, and the caller
            // treats that as "not found".
            DataRow row = GetSingleRow(file, "SELECT * FROM " + table + " WHERE DataId = " + DatabaseTools.ConvertToDBString(dataId));
            if (row == null)
                return null;

            EDBObject edbObject;
            // Each Read method fills only its type's own columns and child tables; id, language,
            // name and description are filled in below for all types.
            switch (entity)
            {
                case Entities.Materials:
                    edbObject = ReadMaterial(file, row);
                    break;
                case Entities.Constructions:
                    edbObject = ReadConstruction(file, row);
                    break;
                case Entities.Climates:
                    edbObject = ReadClimate(file, row);
                    break;
                case Entities.Windows:
                    edbObject = ReadWindow(row);
                    break;
                case Entities.EnergySources:
                    edbObject = ReadESource(row);
                    break;
                case Entities.InstallationComponents:
                    edbObject = ReadInstComponent(file, row);
                    break;
                case Entities.Glazings:
                    edbObject = ReadGlazing(row);
                    break;
                default:
                    throw new ArgumentException("unknown entity: " + entity, "entity");
            }
            // dbId and LangId come from the request, not from the row, so the object always
            // carries the language it was read for.
            edbObject.dbId = dataId;
            edbObject.LangId = DBSettings.langId;

            // Name und Beschreibung in der aktuellen Sprache (sonst in einer vorhandenen)
            DataRow langRow = GetLangRow(file, table + "_Lang", dataId, DBSettings.langId);
            // A missing language row leaves the name as "" and does not make the read fail.
            edbObject.name = langRow == null ? "" : GetString(langRow, "Name");
            string description = langRow == null ? "" : GetString(langRow, "InfoText");
            // Each subclass has its own description field, so the text is assigned through a type
            // test per class; a type not listed here keeps its default description.
            if (edbObject is EMaterial)
                (edbObject as EMaterial).description = description;
            else if (edbObject is EConstruction)
                (edbObject as EConstruction).description = description;
            else if (edbObject is EClimateData)
                (edbObject as EClimateData).description = description;
            else if (edbObject is EWindow)
                (edbObject as EWindow).description = description;
            else if (edbObject is EEnergySource)
            {
                (edbObject as EEnergySource).description = description;
                (edbObject as EEnergySource).unit = langRow == null ? "" : GetString(langRow, "Unit");
            }
            else if (edbObject is EInstallationComponent)
                (edbObject as EInstallationComponent).description = description;
            else if (edbObject is EGlazing)
                (edbObject as EGlazing).description = description;

            // The hook runs before caching, so whatever it adds becomes part of the cached
            // instance and of every copy handed out later.
            if (ReadAdditionalInformationFromExternalSources != null)
                ReadAdditionalInformationFromExternalSources(edbObject);
            return edbObject;
        }

        static EMaterial ReadMaterial(string file, DataRow row)
        {
            EMaterial m = new EMaterial();
            // The DataId is taken from the row for the thickness, layer and Esther queries below.
            int dataId = DatabaseTools.ConvertToInt32(row["DataId"]);
            // GetDouble returns 0 for a missing column or DBNull, so an older database without,
            // say, Lambda_10 yields 0 instead of an exception.
            m.lambda = GetDouble(row, "HeatConductivity");
            m.rho = GetDouble(row, "RawDensity");
            m.c = GetDouble(row, "SpecificHeatCapacity");
            m.mueMin = GetDouble(row, "MuMin");
            m.mueMax = GetDouble(row, "MuMax");
            m.sd_Wert = GetDouble(row, "Sd_Wert");
            m.sd_gueltig = GetBool(row, "Sd_gueltig");
            m.isAirLayer = GetBool(row, "IsAirLayer");
            // Plain casts: a number with no matching enum member becomes an undefined enum value,
            // and C# raises no error for that.
            m.ventilation = (AirLayerVentilation)GetInt(row, "Ventilation");
            m.colorId = GetInt(row, "ColorId");
            m.hatchId = GetInt(row, "HatchId");
            m.TypeId = GetInt(row, "TypeId");
            m.category = (MaterialCategory)GetInt(row, "CategoryId");
            m.isCompoundMaterial = GetBool(row, "IsCompoundMaterial");
            // GetStringOrNull keeps "no external id" as null instead of "", which is what
            // FindDataIdByExternalId and the writer see.
            m.externalId = GetStringOrNull(row, "ExternalId");
            m.lambda_10 = GetDouble(row, "Lambda_10");

            // Dicken [mm]
            DataTable dt = DatabaseTools.GetDataTable(file, "SELECT Thickness FROM Materials_Thickness WHERE DataId = "
                + DatabaseTools.ConvertToDBString(dataId) + " ORDER BY Thickness", false);
            foreach (DataRow r in dt.Rows)
                m.thicknessList.Add(GetDouble(r, "Thickness"));

            // Layer rows are read only when the flag is set, ordered by LayerId, so a material
            // whose flag is off ignores any layer rows left in the table.
            if (m.isCompoundMaterial)
            {
                m.compoundMaterialData = new ECompoundMaterialData();
                dt = DatabaseTools.GetDataTable(file, "SELECT LayerId, MaterialId, Thickness FROM Compound_Material_Layers WHERE DataId = "
                    + DatabaseTools.ConvertToDBString(dataId) + " ORDER BY LayerId", false);
                // Shared across all layers of this material, so a material used in several layers
                // is fetched only once and the layers share one instance.
                Dictionary<int, EMaterial> materials = new Dictionary<int, EMaterial>();
                foreach (DataRow r in dt.Rows)
                {
                    // GetLayerMaterial reads through the cached GetEDBObjectFromDB, so a layer
                    // material that is itself compound brings its own layers along.
                    EMaterial layerMaterial = GetLayerMaterial(GetInt(r, "MaterialId"), materials);
                    m.compoundMaterialData.AddLayer(new ECompoundMaterialLayer(GetInt(r, "LayerId"), layerMaterial, GetDouble(r, "Thickness")));
                }
            }

            // Esther functions are read only when the setting is on and the table exists; HasTable
            // answers from the column cache after the first call.
            if (DBModuleSettings.WithEstherData && HasTable(file, "Esther_Material_Materialfunction"))
            {
                dt = DatabaseTools.GetDataTable(file, "SELECT FunctionId, XValue, YValue FROM Esther_Material_Materialfunction WHERE MaterialId = "
                    + DatabaseTools.ConvertToDBString(dataId) + " ORDER BY FunctionId, XValue", false);
                foreach (DataRow r in dt.Rows)
                {
                    // GetFunction returns null for a FunctionId the material data does not know,
                    // and such rows are skipped; a repeated XValue overwrites the earlier point.
                    Dictionary<double, double> function = m.EstherMaterialData.GetFunction(GetInt(r, "FunctionId"));
                    if (function != null)
                        function[GetDouble(r, "XValue")] = GetDouble(r, "YValue");
                }
                // The count includes rows whose FunctionId was skipped above, so any function row
                // at all marks the material as WUFI.
                m.isWufi = dt.Rows.Count > 0;   // no column: a material with WUFI functions is a WUFI material
            }
            return m;
        }

        /// <summary>
        /// Der Baustoff einer Schicht; innerhalb eines Objekts wird jeder Baustoff einmal gelesen.
        /// Fehlt der Baustoff, steht ein leerer Baustoff mit seiner DataId in der Schicht.
        /// </summary>
        static EMaterial GetLayerMaterial(int materialId, Dictionary<int, EMaterial> materials)
        {
            // The first request for an id reads the material with messages off: a missing material
            // gives null, and a database error is thrown out of the whole read.
            EMaterial material;
            if (!materials.TryGetValue(materialId, out material))
            {
                material = GetEDBObjectFromDB(Entities.Materials, materialId, false) as EMaterial;
                // A missing material is replaced by an empty EMaterial that keeps only the DataId,
                // so the layer survives and writing it back keeps the same MaterialId.
                if (material == null)
                    material = new EMaterial { dbId = materialId };
                materials[materialId] = material;
            }
            return material;
        }

        static EConstruction ReadConstruction(string file, DataRow row)
        {
            // Columns missing from an older database read as 0, false or null through the Get
            // helpers.
            EConstruction c = new EConstruction();
            int dataId = DatabaseTools.ConvertToInt32(row["DataId"]);
            c.uValue = GetDouble(row, "k_Wert");
            c.rValue = GetDouble(row, "R_Wert");
            c.isPartialConstruction = GetBool(row, "Partial");
            c.uValueAddition = GetDouble(row, "UValueAddition");
            c.externalId = GetStringOrNull(row, "ExternalId");
            c.shortName = GetStringOrNull(row, "ShortName");
            c.Color = GetInt(row, "Color");

            // Schichten: LayerNo 1 = innen; eine Rahmenschicht hat mehrere Zeilen (PosInLayer) mit ihrer Breite [mm]
            DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT * FROM Constructions_Layers WHERE ConstructionId = "
                + DatabaseTools.ConvertToDBString(dataId) + " ORDER BY LayerNo, PosInLayer", false);
            Dictionary<int, EMaterial> materials = new Dictionary<int, EMaterial>();
            foreach (DataRow r in dt.Rows)
            {
                EConstructionLayer layer = new EConstructionLayer();
                layer.layerNo = GetInt(r, "LayerNo");
                // Databases without PosInLayer treat each row as position 1, which matches the
                // minimum the writer stores.
                layer.posInLayer = r.Table.Columns.Contains("PosInLayer") ? GetInt(r, "PosInLayer") : 1;
                layer.thickness = GetDouble(r, "Thickness");
                layer.width = GetDouble(r, "Width");
                layer.isFrameLayer = GetBool(r, "IsFrameLayer");
                layer.isOrthogonal = GetBool(r, "IsOrthogonal");
                // RelevantUValue is true unless the column exists and holds an explicit false; a
                // missing column and DBNull both count as relevant.
                layer.relevantUValue = !r.Table.Columns.Contains("RelevantUValue") || r["RelevantUValue"] is DBNull || GetBool(r, "RelevantUValue");
                // The same per-object material dictionary as for compound materials, so repeated
                // materials are read once.
                layer.material = GetLayerMaterial(GetInt(r, "MaterialId"), materials);
                // The layer name is a snapshot of the material name in the language of this read.
                layer.name = layer.material.name;
                c.layerList.Add(layer);
            }
            // wie EConstruction.FromXml: eine Konstruktion mit Rahmenschicht ist eine Gefachkonstruktion
            c.isBorderConstruction = c.layerList.Any(l => l.isFrameLayer);
            return c;
        }

        static EClimateData ReadClimate(string file, DataRow row)
        {
            EClimateData climate = new EClimateData();
            int dataId = DatabaseTools.ConvertToInt32(row["DataId"]);
            // Scalar climate values, 0 or false when a column is missing.
            climate.NormOutdoorTemp = GetDouble(row, "NormOutdoorTemperature");
            climate.Height = GetDouble(row, "HeightAboveSeaLevel");
            climate.Latitude = GetDouble(row, "Latitude");
            climate.Longitude = GetDouble(row, "Longitude");
            climate.Region = GetInt(row, "Region");
            climate.isReferenceClimate = GetBool(row, "IsReferenceClimate");

            // Monat 1..12 = Index 0..11
            DataTable dt = DatabaseTools.GetDataTable(file, "SELECT Month, Temperature FROM Helena_Climates_Temperatures WHERE DataId = "
                + DatabaseTools.ConvertToDBString(dataId), false);
            foreach (DataRow r in dt.Rows)
            {
                int month = GetInt(r, "Month");
                // Month 1 goes to index 0 and month 12 to index 11; months outside 1 to
                // Temperature.Length are ignored.
                if (month >= 1 && month <= climate.Temperature.Length)
                    climate.Temperature[month - 1] = GetDouble(r, "Temperature");
            }
            dt = DatabaseTools.GetDataTable(file, "SELECT Month, Orientation, Inclination, SolarRadiation FROM Helena_Climates_SolarRadiation WHERE DataId = "
                + DatabaseTools.ConvertToDBString(dataId), false);
            foreach (DataRow r in dt.Rows)
            {
                // Only the month is shifted to 0-based, while orientation and inclination are
                // stored 0-based. Rows with any index outside the array bounds are skipped, and
                // missing combinations keep the value the new EClimateData starts with.
                int month = GetInt(r, "Month") - 1;
                int orientation = GetInt(r, "Orientation");
                int inclination = GetInt(r, "Inclination");
                if (month >= 0 && month < climate.SolarRadiation.GetLength(0) && orientation >= 0 && orientation < climate.SolarRadiation.GetLength(1)
                    && inclination >= 0 && inclination < climate.SolarRadiation.GetLength(2))
                    climate.SolarRadiation[month, orientation, inclination] = GetDouble(r, "SolarRadiation");
            }
            return climate;
        }

        static EWindow ReadWindow(DataRow row)
        {
            EWindow w = new EWindow();
            // Window values are direct column copies with no child tables; each missing column
            // reads as 0 or false.
            w.uValue = GetDouble(row, "U_Wert");
            w.gFactor = GetDouble(row, "gFactor");
            w.rahmenanteil = GetDouble(row, "Rahmenanteil");
            w.gCorrection = GetDouble(row, "gCorrection");
            w.ug = GetDouble(row, "Ug");
            w.Sonderverglasung = GetBool(row, "Sonderverglasung");
            w.tauD65 = GetDouble(row, "TauD65");
            w.ag = GetDouble(row, "Ag");
            w.ap = GetDouble(row, "Ap");
            w.up = GetDouble(row, "Up");
            w.af = GetDouble(row, "Af");
            w.uf = GetDouble(row, "Uf");
            w.lg = GetDouble(row, "Lg");
            w.psig = GetDouble(row, "Psig");
            w.lp = GetDouble(row, "Lp");
            w.psip = GetDouble(row, "Psip");
            return w;
        }

        static EEnergySource ReadESource(DataRow row)
        {
            EEnergySource e = new EEnergySource();
            // Energy-source values are direct column copies; the unit comes from the language row
            // in ReadEDBObjectFromDB.
            e.hu = GetDouble(row, "Hu");
            e.co2 = GetDouble(row, "CO2");
            e.cost = GetDouble(row, "Cost");
            e.baseCost = GetDouble(row, "BaseCost");
            e.annualIncrease = GetDouble(row, "AnnualIncrease");
            e.no2 = GetDouble(row, "NO2");
            e.so2 = GetDouble(row, "SO2");
            e.co = GetDouble(row, "CO");
            e.cxhy = GetDouble(row, "CxHy");
            e.typeEpH = GetInt(row, "TypeEpH");
            return e;
        }

        static EInstallationComponent ReadInstComponent(string file, DataRow row)
        {
            EInstallationComponent ic = new EInstallationComponent();
            int dataId = DatabaseTools.ConvertToInt32(row["DataId"]);
            EInstallationComponentTypes type;
            // TypeId holds the enum member's name. Text that Enum.TryParse cannot parse, including
            // "", gives None; a numeric text is accepted by TryParse as well.
            ic.type = Enum.TryParse(GetString(row, "TypeId"), out type) ? type : EInstallationComponentTypes.None;
            // One row per named value, ordered by Name; a DBNull ValueString is passed on as null.
            DataTable dt = DatabaseTools.GetDataTable(file, "SELECT Name, ValueString, UseDefault FROM Installation_Components_Data WHERE DataId = "
                + DatabaseTools.ConvertToDBString(dataId) + " ORDER BY Name", false);
            foreach (DataRow r in dt.Rows)
                ic.SetValue(GetString(r, "Name"), new DataEntry(GetStringOrNull(r, "ValueString"), GetBool(r, "UseDefault")));
            return ic;
        }

        static EGlazing ReadGlazing(DataRow row)
        {
            EGlazing g = new EGlazing();
            g.gValue = GetDouble(row, "GValue");
            g.uValueGlass = GetDouble(row, "UValueGlass");
            g.NumberOfPanes = GetInt(row, "NumberOfPanes");
            g.thicknessAndHeatConductivityAreKnown = GetBool(row, "ThicknessAndHeatConductivityAreKnown");
            // The fresh object's own field is passed as the default, so a missing column or DBNull
            // keeps EGlazing's initial value instead of turning it into 0.
            g.tau_ges = GetDouble(row, "TauGes", g.tau_ges);
            g.lambda1 = GetDouble(row, "Lambda1", g.lambda1);
            g.lambda2 = GetDouble(row, "Lambda2", g.lambda2);
            g.lambda3 = GetDouble(row, "Lambda3", g.lambda3);
            g.lambda4 = GetDouble(row, "Lambda4", g.lambda4);
            g.lambda5 = GetDouble(row, "Lambda5", g.lambda5);
            g.d1 = GetDouble(row, "D1", g.d1);
            g.d2 = GetDouble(row, "D2", g.d2);
            g.d3 = GetDouble(row, "D3", g.d3);
            g.d4 = GetDouble(row, "D4", g.d4);
            g.d5 = GetDouble(row, "D5", g.d5);
            g.alpha_e1 = GetDouble(row, "AlphaE1", g.alpha_e1);
            g.alpha_e2 = GetDouble(row, "AlphaE2", g.alpha_e2);
            g.alpha_e3 = GetDouble(row, "AlphaE3", g.alpha_e3);
            g.alpha_e4 = GetDouble(row, "AlphaE4", g.alpha_e4);
            g.alpha_e5 = GetDouble(row, "AlphaE5", g.alpha_e5);
            return g;
        }

        /// <summary>
        /// Liest die Energieträgertypen (TypeEpH) je Sprache in DBModule.eSourcesTypesEpHTable
        /// (Spalten TypeEpH, Name); ohne die Tabelle bleibt die Liste leer.
        /// </summary>
        public static void ReadESourcesTypesEpHTable()
        {
            // One DataTable per LangId, each keyed by TypeEpH; a duplicate TypeEpH within one
            // language makes Rows.Add throw a ConstraintException.
            Dictionary<string, DataTable> tables = new Dictionary<string, DataTable>();
            // The result is checked for null below, so a query that fails leaves the dictionary
            // empty.
            DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain,
                "SELECT TypeEpH, LangId, Name FROM Helena_EnergySources_TypesEpH ORDER BY TypeEpH", true);
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    string langId = GetString(row, "LangId");
                    DataTable table;
                    if (!tables.TryGetValue(langId, out table))
                    {
                        table = new DataTable("Helena_EnergySources_TypesEpH");
                        table.Columns.Add("TypeEpH", typeof(int));
                        table.Columns.Add("Name", typeof(string));
                        table.PrimaryKey = new[] { table.Columns["TypeEpH"] };
                        tables[langId] = table;
                    }
                    table.Rows.Add(GetInt(row, "TypeEpH"), GetString(row, "Name"));
                }
            }
            // The module's dictionary is always replaced, with an empty one when nothing was read.
            DBModule.eSourcesTypesEpHTable = tables;
        }

        #endregion

        #region Farben

        /// <summary>
        /// Die Farbe aus der Tabelle Colors; Weiß, wenn es die Farbe nicht gibt.
        /// </summary>
        public static Color GetColorFromId(int colorId)
        {
            Color color;
            // Any colorId not present in the table, including one from a database without a Colors
            // table, is drawn white.
            return GetAllColors().TryGetValue(colorId, out color) ? color : Color.White;
        }

        /// <summary>
        /// Alle Farben der Tabelle Colors (Hauptdatenbank) nach ColorId.
        /// </summary>
        public static Dictionary<int, Color> GetAllColors()
        {
            // A null main database path becomes "", which skips the query and returns an empty
            // dictionary without caching it.
            string file = DBSettings.strDatabaseMain ?? "";
            lock (cacheLock)
            {
                Dictionary<int, Color> colors;
                // A hit returns the cached dictionary instance itself.
                if (colorsCache.TryGetValue(file, out colors))
                    return colors;
            }
            Dictionary<int, Color> result = new Dictionary<int, Color>();
            // No query at all when the path is empty; otherwise a failed query gives null, checked
            // below.
            DataTable dt = file.Length == 0 ? null : DatabaseTools.GetDataTable(file, "SELECT ColorId, Red, Green, Blue FROM Colors", true);
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                    result[GetInt(row, "ColorId")] = Color.FromArgb(ClampColor(GetInt(row, "Red")), ClampColor(GetInt(row, "Green")), ClampColor(GetInt(row, "Blue")));
                // Only a successful read is cached, so after a failure the next call queries
                // again.
                lock (cacheLock)
                    colorsCache[file] = result;
            }
            return result;
        }

        static int ClampColor(int value)
        {
            return Math.Max(0, Math.Min(255, value));
        }

        /// <summary>
        /// Die helle Grauversion einer Farbe (blass gezeichnete Schichten).
        /// </summary>
        public static Color MakeLightGray(Color color)
        {
            // Weighted brightness from 0 to 255 using the common luma weights 0.299, 0.587 and
            // 0.114, truncated to an integer.
            int brightness = (int)(0.299 * color.R + 0.587 * color.G + 0.114 * color.B);
            // Maps brightness 0 to 255 onto gray 160 to 255 with integer division: black gives
            // 160, white gives 160 + 95 = 255, and brightness 128 gives 160 + 12160 / 255 = 160 +
            // 47 = 207.
            int gray = 160 + brightness * 95 / 255;
            // The alpha of the input is kept, so a transparent color stays transparent.
            return Color.FromArgb(color.A, gray, gray, gray);
        }

        #endregion

        #region Schreiben

        /// <summary>
        /// Schreibt ein Objekt in die Datenbank (je nach Typ Write...ToDB).
        /// </summary>
        public static void WriteEDBOjectToDB(EDBObject eDBObject)
        {
            // Dispatch by runtime type; climates always use the default adapter here, and any
            // other type ends in an ArgumentException.
            if (eDBObject is EMaterial)
                WriteMaterialToDB((EMaterial)eDBObject);
            else if (eDBObject is EConstruction)
                WriteConstructionToDB((EConstruction)eDBObject);
            else if (eDBObject is EClimateData)
                WriteClimateToDB((EClimateData)eDBObject, DBAdapter.GetDefaultAdapter());
            else if (eDBObject is EWindow)
                WriteWindowToDB((EWindow)eDBObject);
            else if (eDBObject is EEnergySource)
                WriteESourceToDB((EEnergySource)eDBObject);
            else if (eDBObject is EInstallationComponent)
                WriteInstComponentToDB((EInstallationComponent)eDBObject);
            else if (eDBObject is EGlazing)
                WriteGlazingToDB((EGlazing)eDBObject);
            else
                throw new ArgumentException("unknown EDBObject: " + eDBObject, "eDBObject");
        }

        public static void WriteMaterialToDB(EMaterial m)
        {
            // The adapter decides how booleans are written, through ToDBString and
            // ConvertToDBBool.
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            string file = GetDBFileName(Entities.Materials);
            // CheckDataId throws before anything is written, both for a negative id and for a
            // read-only database.
            int dataId = CheckDataId(m);
            // WriteMainRow skips column names the table lacks, so the same call works against
            // older database versions.
            WriteMainRow(file, "Materials", dataId, adapter,
                "HeatConductivity", m.lambda,
                "RawDensity", m.rho,
                "SpecificHeatCapacity", m.c,
                "MuMin", m.mueMin,
                "MuMax", m.mueMax,
                "Sd_Wert", m.sd_Wert,
                "Sd_gueltig", m.sd_gueltig,
                "IsAirLayer", m.isAirLayer,
                "Ventilation", (int)m.ventilation,
                "ColorId", m.colorId,
                "HatchId", m.hatchId,
                "TypeId", m.TypeId,
                "CategoryId", (int)m.category,
                "IsCompoundMaterial", m.isCompoundMaterial,
                "ExternalId", m.externalId,
                "Lambda_10", m.lambda_10);
            // The main row and the language rows are written in calls of their own, before the
            // child-table batch below.
            WriteLangRows(file, "Materials_Lang", m, m.description, adapter);

            // Child tables are rewritten by deleting all rows of this DataId and inserting the
            // current list, all sent as one statement array.
            List<string> statements = new List<string>();
            string id = DatabaseTools.ConvertToDBString(dataId);
            statements.Add("DELETE FROM Materials_Thickness WHERE DataId = " + id);
            // Distinct stores each thickness once; for example, a list of 20, 20 and 40 gives two
            // rows.
            foreach (double thickness in m.thicknessList.Distinct())
                statements.Add("INSERT INTO Materials_Thickness ( DataId, Thickness ) VALUES ( " + id + ", " + DatabaseTools.ConvertToDBString(thickness) + " )");

            // Old layers are deleted even when the material is no longer compound, so clearing the
            // flag also removes its layer rows.
            if (HasTable(file, "Compound_Material_Layers"))
                statements.Add("DELETE FROM Compound_Material_Layers WHERE DataId = " + id);
            if (m.isCompoundMaterial && m.compoundMaterialData != null)
            {
                foreach (ECompoundMaterialLayer layer in m.compoundMaterialData.layerList)
                    statements.Add("INSERT INTO Compound_Material_Layers ( DataId, LayerId, MaterialId, Thickness ) VALUES ( " + id + ", "
                        + DatabaseTools.ConvertToDBString(layer.layerNo) + ", " + DatabaseTools.ConvertToDBString(layer.material == null ? -1 : layer.material.dbId)
                        + ", " + DatabaseTools.ConvertToDBString(layer.thickness) + " )");
            }

            // The same condition as in ReadMaterial, so Esther rows are neither read nor touched
            // while the setting is off.
            if (DBModuleSettings.WithEstherData && HasTable(file, "Esther_Material_Materialfunction"))
            {
                statements.Add("DELETE FROM Esther_Material_Materialfunction WHERE MaterialId = " + id);
                foreach (EstherMaterialDataValue value in m.EstherMaterialData.GetAllValues())
                    statements.Add("INSERT INTO Esther_Material_Materialfunction ( MaterialId, FunctionId, XValue, YValue ) VALUES ( " + id + ", "
                        + DatabaseTools.ConvertToDBString(value.functionId) + ", " + DatabaseTools.ConvertToDBString(value.xValue) + ", "
                        + DatabaseTools.ConvertToDBString(value.yValue) + " )");
            }
            DatabaseTools.DBExecuteNonQuery(file, statements.ToArray());

            // Runs only after the batch above has returned without an exception.
            AfterWrite(Entities.Materials, m);
        }

        public static void WriteConstructionToDB(EConstruction c)
        {
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            string file = GetDBFileName(Entities.Constructions);
            int dataId = CheckDataId(c);
            WriteMainRow(file, "Constructions", dataId, adapter,
                "k_Wert", c.uValue,
                "R_Wert", c.rValue,
                "Partial", c.isPartialConstruction,
                "UValueAddition", c.uValueAddition,
                "ExternalId", c.externalId,
                "ShortName", c.shortName,
                "Color", c.Color);
            WriteLangRows(file, "Constructions_Lang", c, c.description, adapter);

            // Column set of the layer table, so PosInLayer and RelevantUValue are written only
            // where the database has them.
            HashSet<string> columns = GetColumns(file, "Constructions_Layers");
            List<string> statements = new List<string>();
            string id = DatabaseTools.ConvertToDBString(dataId);
            statements.Add("DELETE FROM Constructions_Layers WHERE ConstructionId = " + id);
            foreach (EConstructionLayer layer in c.layerList)
            {
                List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>
                {
                    new KeyValuePair<string, object>("ConstructionId", dataId),
                    new KeyValuePair<string, object>("LayerNo", layer.layerNo),
                    new KeyValuePair<string, object>("PosInLayer", layer.posInLayer < 1 ? 1 : layer.posInLayer),
                    new KeyValuePair<string, object>("MaterialId", layer.material == null ? -1 : layer.material.dbId),
                    new KeyValuePair<string, object>("Thickness", layer.thickness),
                    new KeyValuePair<string, object>("Width", layer.width),
                    new KeyValuePair<string, object>("IsFrameLayer", layer.isFrameLayer),
                    new KeyValuePair<string, object>("IsOrthogonal", layer.isOrthogonal),
                    new KeyValuePair<string, object>("RelevantUValue", layer.relevantUValue),
                };
                // MakeInsert receives only the pairs whose column exists, matched without regard
                // to case.
                statements.Add(MakeInsert("Constructions_Layers", values.Where(v => columns.Contains(v.Key)), adapter));
            }
            DatabaseTools.DBExecuteNonQuery(file, statements.ToArray());

            AfterWrite(Entities.Constructions, c);
        }

        public static void WriteClimateToDB(EClimateData climate, DBAdapter dbAdapter)
        {
            // A null adapter falls back to the default one.
            DBAdapter adapter = dbAdapter ?? DBAdapter.GetDefaultAdapter();
            string file = GetDBFileName(Entities.Climates);
            int dataId = CheckDataId(climate);
            WriteMainRow(file, "Helena_Climates", dataId, adapter,
                "NormOutdoorTemperature", climate.NormOutdoorTemp,
                "HeightAboveSeaLevel", climate.Height,
                "Latitude", climate.Latitude,
                "Longitude", climate.Longitude,
                "Region", climate.Region,
                "IsReferenceClimate", climate.isReferenceClimate);
            WriteLangRows(file, "Helena_Climates_Lang", climate, climate.description, adapter);

            List<string> statements = new List<string>();
            string id = DatabaseTools.ConvertToDBString(dataId);
            statements.Add("DELETE FROM Helena_Climates_Temperatures WHERE DataId = " + id);
            // Index 0 is stored as Month 1, matching the shift in ReadClimate.
            for (int month = 0; month < climate.Temperature.Length; month++)
                statements.Add("INSERT INTO Helena_Climates_Temperatures ( DataId, Month, Temperature ) VALUES ( " + id + ", "
                    + DatabaseTools.ConvertToDBString(month + 1) + ", " + DatabaseTools.ConvertToDBString(climate.Temperature[month]) + " )");
            // fehlende Zeilen bedeuten 0
            statements.Add("DELETE FROM Helena_Climates_SolarRadiation WHERE DataId = " + id);
            for (int month = 0; month < climate.SolarRadiation.GetLength(0); month++)
                for (int orientation = 0; orientation < climate.SolarRadiation.GetLength(1); orientation++)
                    for (int inclination = 0; inclination < climate.SolarRadiation.GetLength(2); inclination++)
                    {
                        double value = climate.SolarRadiation[month, orientation, inclination];
                        // Orientation and inclination are written 0-based, as ReadClimate expects;
                        // zero cells are left out.
                        if (value != 0)
                            statements.Add("INSERT INTO Helena_Climates_SolarRadiation ( DataId, Month, Orientation, Inclination, SolarRadiation ) VALUES ( "
                                + id + ", " + DatabaseTools.ConvertToDBString(month + 1) + ", " + DatabaseTools.ConvertToDBString(orientation) + ", "
                                + DatabaseTools.ConvertToDBString(inclination) + ", " + DatabaseTools.ConvertToDBString(value) + " )");
                    }
            DatabaseTools.DBExecuteNonQuery(file, statements.ToArray());

            AfterWrite(Entities.Climates, climate);
        }

        public static void WriteWindowToDB(EWindow w)
        {
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            string file = GetDBFileName(Entities.Windows);
            int dataId = CheckDataId(w);
            // Windows have no child tables: only the main row and the language rows are written.
            WriteMainRow(file, "Helena_Windows", dataId, adapter,
                "U_Wert", w.uValue,
                "gFactor", w.gFactor,
                "Rahmenanteil", w.rahmenanteil,
                "gCorrection", w.gCorrection,
                "Ug", w.ug,
                "Sonderverglasung", w.Sonderverglasung,
                "TauD65", w.tauD65,
                "Ag", w.ag,
                "Ap", w.ap,
                "Up", w.up,
                "Af", w.af,
                "Uf", w.uf,
                "Lg", w.lg,
                "Psig", w.psig,
                "Lp", w.lp,
                "Psip", w.psip);
            WriteLangRows(file, "Helena_Windows_Lang", w, w.description, adapter);
            AfterWrite(Entities.Windows, w);
        }

        public static void WriteESourceToDB(EEnergySource e)
        {
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            string file = GetDBFileName(Entities.EnergySources);
            int dataId = CheckDataId(e);
            WriteMainRow(file, "Helena_EnergySources", dataId, adapter,
                "Hu", e.hu,
                "CO2", e.co2,
                "Cost", e.cost,
                "BaseCost", e.baseCost,
                "AnnualIncrease", e.annualIncrease,
                "NO2", e.no2,
                "SO2", e.so2,
                "CO", e.co,
                "CxHy", e.cxhy,
                "TypeEpH", e.typeEpH);
            // The Unit pair is written only into the row for the object's own LangId; see
            // WriteLangRows.
            WriteLangRows(file, "Helena_EnergySources_Lang", e, e.description, adapter, "Unit", e.unit);
            AfterWrite(Entities.EnergySources, e);
        }

        public static void WriteInstComponentToDB(EInstallationComponent ic)
        {
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            string file = GetDBFileName(Entities.InstallationComponents);
            int dataId = CheckDataId(ic);
            WriteMainRow(file, "Installation_Components", dataId, adapter,
                "TypeId", ic.type.ToString());
            WriteLangRows(file, "Installation_Components_Lang", ic, ic.description, adapter);

            List<string> statements = new List<string>();
            string id = DatabaseTools.ConvertToDBString(dataId);
            statements.Add("DELETE FROM Installation_Components_Data WHERE DataId = " + id);
            foreach (string key in ic.GetKeys())
            {
                DataEntry entry = ic.GetValue(key);
                // UseDefault is converted through the adapter's boolean format, while the name and
                // the value text go through ConvertToDBString.
                statements.Add("INSERT INTO Installation_Components_Data ( DataId, Name, ValueString, UseDefault ) VALUES ( " + id + ", "
                    + DatabaseTools.ConvertToDBString(key) + ", " + DatabaseTools.ConvertToDBString(entry.valueString) + ", "
                    + DatabaseTools.ConvertToDBBool(entry.useDefault, adapter) + " )");
            }
            DatabaseTools.DBExecuteNonQuery(file, statements.ToArray());

            AfterWrite(Entities.InstallationComponents, ic);
        }

        public static void WriteGlazingToDB(EGlazing g)
        {
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            string file = GetDBFileName(Entities.Glazings);
            int dataId = CheckDataId(g);
            // One Lambda, D and AlphaE triple per pane, five panes in all; columns the table lacks
            // are skipped.
            WriteMainRow(file, "Helena_Glazings", dataId, adapter,
                "GValue", g.gValue,
                "UValueGlass", g.uValueGlass,
                "NumberOfPanes", g.NumberOfPanes,
                "ThicknessAndHeatConductivityAreKnown", g.thicknessAndHeatConductivityAreKnown,
                "TauGes", g.tau_ges,
                "Lambda1", g.lambda1, "D1", g.d1, "AlphaE1", g.alpha_e1,
                "Lambda2", g.lambda2, "D2", g.d2, "AlphaE2", g.alpha_e2,
                "Lambda3", g.lambda3, "D3", g.d3, "AlphaE3", g.alpha_e3,
                "Lambda4", g.lambda4, "D4", g.d4, "AlphaE4", g.alpha_e4,
                "Lambda5", g.lambda5, "D5", g.d5, "AlphaE5", g.alpha_e5);
            WriteLangRows(file, "Helena_Glazings_Lang", g, g.description, adapter);
            AfterWrite(Entities.Glazings, g);
        }

        static int CheckDataId(EDBObject edbObject)
        {
            // An object must already carry an id, for example one from FindFreeEntriesId; a
            // negative dbId raises ArgumentException and nothing is written.
            if (edbObject.dbId < 0)
                throw new ArgumentException("the object has no DataId (dbId < 0): " + edbObject.name);
            // The database is chosen from the object's own entity, so an installation component is
            // checked against the EPass database.
            CheckWritable(GetDBFileName(edbObject.GetEntity()));
            return edbObject.dbId;
        }

        /// <summary>
        /// Eine schreibgeschützte Datenbank wird nicht geändert (wie beim Start des DBModuls, InitializeData).
        /// </summary>
        static void CheckWritable(string file)
        {
            // An empty path is not checked at all.
            if (string.IsNullOrEmpty(file))
                return;
            // The adapter supplies the real file name; only an existing file with the ReadOnly
            // attribute raises the DatabaseException, while a missing file passes.
            string fileName = DBAdapter.GetDefaultAdapter().ReplaceDBFileExtension(file);
            if (File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                throw new DatabaseTools.DatabaseException(ELoc.Get("DBModule.DatabaseProtected", "Die Datenbank ist schreibgeschützt!") + "\n(" + fileName + ")", null);
        }

        static void AfterWrite(Entities entity, EDBObject edbObject)
        {
            // Cache invalidation comes first; the hook then receives the very object that was
            // written.
            InvalidateCache(entity, edbObject.dbId);
            if (WriteAdditionalInformationToExternalSources != null)
                WriteAdditionalInformationToExternalSources(edbObject);
        }

        /// <summary>
        /// Ändert die Zeile DataId der Haupttabelle, oder legt sie an, wenn es sie nicht gibt. Spalten, die die
        /// Datenbank (noch) nicht hat, werden übergangen.
        /// </summary>
        /// <param name="columnsAndValues">abwechselnd Spaltenname und Wert</param>
        static void WriteMainRow(string file, string table, int dataId, DBAdapter adapter, params object[] columnsAndValues)
        {
            // The column set is cached per file and table. For a missing table it is empty, so no
            // value is kept and UpdateOrInsert only checks for the row and inserts DataId.
            HashSet<string> columns = GetColumns(file, table);
            List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
            // i + 1 < Length drops an unpaired trailing name, so ("A", 1, "B") writes only A.
            // Every even position must hold a string, or the cast throws.
            for (int i = 0; i + 1 < columnsAndValues.Length; i += 2)
            {
                string column = (string)columnsAndValues[i];
                if (columns.Contains(column))
                    values.Add(new KeyValuePair<string, object>(column, columnsAndValues[i + 1]));
            }
            // The main row is identified by DataId alone.
            UpdateOrInsert(file, table, new[] { new KeyValuePair<string, object>("DataId", dataId) }, values, adapter);
        }

        /// <summary>
        /// Schreibt Name und Beschreibung in die Sprachtabelle: für die Sprache des Objekts, bei den
        /// Admin-Objekten (mit den Texten aller Sprachen) für jede Sprache.
        /// </summary>
        /// <param name="extraColumnAndValue">eine weitere Spalte der Sprachtabelle und ihr Wert (Energieträger: Unit)</param>
        static void WriteLangRows(string file, string langTable, EDBObject edbObject, string description, DBAdapter adapter, params object[] extraColumnAndValue)
        {
            // Only the admin types carry texts for all languages; for other objects only the
            // object's own language is written.
            Dictionary<string, string> names = null;
            Dictionary<string, string> infoTexts = null;
            if (edbObject is EMaterialAdmin)
            {
                names = (edbObject as EMaterialAdmin).dctName;
                infoTexts = (edbObject as EMaterialAdmin).dctInfoText;
            }
            else if (edbObject is EConstructionAdmin)
            {
                names = (edbObject as EConstructionAdmin).dctName;
                infoTexts = (edbObject as EConstructionAdmin).dctInfoText;
            }
            else if (edbObject is EClimateDataAdmin)
            {
                names = (edbObject as EClimateDataAdmin).dctName;
                infoTexts = (edbObject as EClimateDataAdmin).dctInfoText;
            }
            else if (edbObject is EWindowAdmin)
            {
                names = (edbObject as EWindowAdmin).dctName;
                infoTexts = (edbObject as EWindowAdmin).dctInfoText;
            }
            else if (edbObject is EGlazingAdmin)
            {
                names = (edbObject as EGlazingAdmin).dctName;
                infoTexts = (edbObject as EGlazingAdmin).dctInfoText;
            }

            // Sprache -> (Name, Beschreibung)
            Dictionary<string, Tuple<string, string>> texts = new Dictionary<string, Tuple<string, string>>();
            if (names != null)
            {
                // All languages from both dictionaries; a language found in only one gets null for
                // the missing text, and that text is then left unchanged in the database.
                foreach (string langId in names.Keys.Union(infoTexts.Keys))
                {
                    string name, infoText;
                    names.TryGetValue(langId, out name);
                    infoTexts.TryGetValue(langId, out infoText);
                    texts[langId] = Tuple.Create(name, infoText);
                }
            }
            // The object's own name and description replace any admin entry for the same language,
            // because they are assigned last.
            texts[edbObject.LangId] = Tuple.Create(edbObject.name, description);

            HashSet<string> columns = GetColumns(file, langTable);
            foreach (KeyValuePair<string, Tuple<string, string>> text in texts)
            {
                // ein Admin-Objekt ohne Text in einer Sprache läßt den vorhandenen Text stehen
                List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
                // A null name is not written, so the existing name stays; any other name is
                // shortened to 255 characters.
                if (text.Value.Item1 != null)
                    values.Add(new KeyValuePair<string, object>("Name", ShortenNameString(text.Value.Item1, edbObject.GetEntity())));
                // The description goes only into tables that have an InfoText column.
                if (text.Value.Item2 != null && columns.Contains("InfoText"))
                    values.Add(new KeyValuePair<string, object>("InfoText", text.Value.Item2));
                // Extra pairs, such as Unit, go only into the row of the object's own language,
                // never into the other languages of an admin object.
                for (int i = 0; i + 1 < extraColumnAndValue.Length; i += 2)
                    if (text.Key == edbObject.LangId && columns.Contains((string)extraColumnAndValue[i]))
                        values.Add(new KeyValuePair<string, object>((string)extraColumnAndValue[i], extraColumnAndValue[i + 1]));
                // The key is DataId plus LangId. When a new row has to be inserted without a name,
                // Name is filled with "".
                UpdateOrInsert(file, langTable, new[]
                {
                    new KeyValuePair<string, object>("DataId", edbObject.dbId),
                    new KeyValuePair<string, object>("LangId", text.Key),
                }, values, adapter, new KeyValuePair<string, object>("Name", ""));
            }
        }

        /// <summary>
        /// UPDATE der Zeile mit den Schlüsselwerten; gibt es sie nicht, INSERT.
        /// </summary>
        /// <param name="insertDefaults">Werte für Spalten, die beim INSERT nicht fehlen dürfen (wenn values sie nicht hat)</param>
        static void UpdateOrInsert(string file, string table, IList<KeyValuePair<string, object>> keys, IList<KeyValuePair<string, object>> values, DBAdapter adapter,
            params KeyValuePair<string, object>[] insertDefaults)
        {
            // The UPDATE runs first, and its affected-row count decides whether an INSERT follows;
            // with nothing to set, a SELECT checks whether the row exists.
            int count = 0;
            // Column names are bracketed, so reserved words can be used as column names; values go
            // through ToDBString.
            string where = string.Join(" AND ", keys.Select(k => "[" + k.Key + "] = " + ToDBString(k.Value, adapter)));
            if (values.Count > 0)
            {
                string set = string.Join(", ", values.Select(v => "[" + v.Key + "] = " + ToDBString(v.Value, adapter)));
                count = DatabaseTools.DBExecuteNonQuery(file, new[] { "UPDATE " + table + " SET " + set + " WHERE " + where });
            }
            else
            {
                // Example: a language row with no text to write but not yet present gives count 0,
                // and the INSERT below creates DataId, LangId and the Name default "".
                count = DatabaseTools.GetDataTable(file, "SELECT * FROM " + table + " WHERE " + where, false).Rows.Count;
            }
            // The INSERT holds the keys, the values and every default whose column values does not
            // already contain; the key comparison is exact and case-sensitive.
            if (count == 0)
                DatabaseTools.DBExecuteNonQuery(file, new[] { MakeInsert(table, keys.Concat(values)
                    .Concat(insertDefaults.Where(d => !values.Any(v => v.Key == d.Key))), adapter) });
        }

        static string MakeInsert(string table, IEnumerable<KeyValuePair<string, object>> values, DBAdapter adapter)
        {
            // The pairs are materialized once because they are enumerated twice, which keeps the
            // column list and the value list in the same order.
            List<KeyValuePair<string, object>> list = values.ToList();
            return "INSERT INTO " + table + " ( " + string.Join(", ", list.Select(v => "[" + v.Key + "]")) + " ) VALUES ( "
                + string.Join(", ", list.Select(v => ToDBString(v.Value, adapter))) + " )";
        }

        static string ToDBString(object value, DBAdapter adapter)
        {
            // Booleans use the adapter's format; all other values, including null, go through
            // ConvertToDBString.
            return value is bool ? DatabaseTools.ConvertToDBBool((bool)value, adapter) : DatabaseTools.ConvertToDBString(value);
        }

        #endregion

        #region Neue Einträge, Löschen

        /// <summary>
        /// Die nächste freie DataId für Benutzerdaten (ab 1 000 000 000, unterhalb der temporären Einträge ab 2 000 000 000).
        /// </summary>
        public static int FindFreeEntriesId(Entities entity)
        {
            // The main table and its _Lang table are both searched, so an id left behind in only
            // one of them still counts as taken.
            string file = GetDBFileName(entity);
            string table = GetTableName(entity);
            // The result is at least minUserDataId, and ids from minUserDataIdForTemporaryEntries
            // up are ignored.
            int freeId = DBSettings.minUserDataId;
            foreach (string t in new[] { table, table + "_Lang" })
            {
                DataTable dt = DatabaseTools.GetDataTable(file, "SELECT MAX(DataId) FROM " + t + " WHERE DataId >= "
                    + DatabaseTools.ConvertToDBString(DBSettings.minUserDataId) + " AND DataId < "
                    + DatabaseTools.ConvertToDBString(DBSettings.minUserDataIdForTemporaryEntries), false);
                // MAX over no rows returns one row holding DBNull, which keeps the current freeId.
                // Example: highest ids minUserDataId + 41 in the main table and + 45 in _Lang give
                // minUserDataId + 46.
                if (dt.Rows.Count > 0 && !(dt.Rows[0][0] is DBNull))
                    freeId = Math.Max(freeId, DatabaseTools.ConvertToInt32(dt.Rows[0][0]) + 1);
            }
            return freeId;
        }

        /// <summary>
        /// Legt einen leeren Eintrag an (Haupttabelle und Name in der aktuellen Sprache) und ordnet ihn dem Katalog zu.
        /// </summary>
        /// <param name="catalogsId">der Katalog, oder -1: keinem Katalog zuordnen</param>
        public static void AddNewEntryToDataBase(int dataId, Entities entity, int catalogsId)
        {
            // No extra column; installation components get TypeId None in AddNewEntry.
            AddNewEntry(dataId, entity, catalogsId, GetNewEntryName(entity), null);
        }

        /// <summary>
        /// Legt einen leeren Verbundbaustoff an.
        /// </summary>
        /// <param name="catalogsId">der Katalog, oder -1: keinem Katalog zuordnen</param>
        public static void AddNewCompoundMaterialToDB(int dataId, int catalogsId)
        {
            // The new material's main row is created with IsCompoundMaterial set to true and no
            // layers.
            AddNewEntry(dataId, Entities.Materials, catalogsId, ELoc.Get("DBTools.NewCompoundMaterial", "Neuer Verbundbaustoff"),
                new KeyValuePair<string, object>("IsCompoundMaterial", true));
        }

        /// <summary>
        /// Legt eine leere Anlagenkomponente des Typs an.
        /// </summary>
        /// <param name="catalogsId">der Katalog, oder -1: keinem Katalog zuordnen</param>
        public static void AddNewInstComponentToDB(int dataId, int catalogsId, EInstallationComponentTypes type)
        {
            // The type name goes straight into the TypeId column of the main row.
            AddNewEntry(dataId, Entities.InstallationComponents, catalogsId, GetNewEntryName(Entities.InstallationComponents),
                new KeyValuePair<string, object>("TypeId", type.ToString()));
        }

        /// <summary>
        /// One ELoc key with a German fallback per entity; an unknown entity throws before anything
        /// is written.
        /// </summary>
        static string GetNewEntryName(Entities entity)
        {
            switch (entity)
            {
                case Entities.Materials:
                    return ELoc.Get("newEntryName.Materials", "Neuer Baustoff");
                case Entities.Constructions:
                    return ELoc.Get("newEntryName.Constructions", "Neue Konstruktion");
                case Entities.Climates:
                    return ELoc.Get("newEntryName.Helena_Climates", "Neues Klima");
                case Entities.Windows:
                    return ELoc.Get("newEntryName.Helena_Windows", "Neues Fenster");
                case Entities.EnergySources:
                    return ELoc.Get("newEntryName.Helena_EnergySources", "Neuer Energieträger");
                case Entities.InstallationComponents:
                    return ELoc.Get("newEntryName.InstallationComponents", "Neue Komponente");
                case Entities.Glazings:
                    return ELoc.Get("newEntryName.Glazings", "Neue Verglasung");
                default:
                    throw new ArgumentException("unknown entity: " + entity, "entity");
            }
        }

        /// <summary>
        /// Checks write access, then sends the main row, the name row in the current language and
        /// the optional catalog assignment in one call.
        /// </summary>
        static void AddNewEntry(int dataId, Entities entity, int catalogsId, string name, KeyValuePair<string, object>? extraValue)
        {
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            string file = GetDBFileName(entity);
            string table = GetTableName(entity);
            CheckWritable(file);
            List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("DataId", dataId) };
            // An installation component created without an explicit type still gets TypeId None,
            // so the column is never left unset by this method.
            if (extraValue.HasValue)
                values.Add(extraValue.Value);
            else if (entity == Entities.InstallationComponents)
                values.Add(new KeyValuePair<string, object>("TypeId", EInstallationComponentTypes.None.ToString()));

            // Only DataId and the extra value go into the main row; all other columns are left to
            // the database.
            List<string> statements = new List<string>
            {
                MakeInsert(table, values, adapter),
                MakeInsert(table + "_Lang", new[]
                {
                    new KeyValuePair<string, object>("DataId", dataId),
                    new KeyValuePair<string, object>("LangId", DBSettings.langId),
                    new KeyValuePair<string, object>("Name", name),
                }, adapter),
            };
            // Any negative catalogsId, not only -1, skips the assignment.
            if (catalogsId >= 0)
                statements.Add(MakeAssignmentInsert(entity, catalogsId, dataId));
            DatabaseTools.DBExecuteNonQuery(file, statements.ToArray());
            // Drops any entry cached under this id, for example one that belonged to a deleted
            // entry with the same id.
            InvalidateCache(entity, dataId);
        }

        static string MakeAssignmentInsert(Entities entity, int catalogsId, int dataId)
        {
            // The entity is stored by its EntitiesId, so one assignment table serves all entities.
            return "INSERT INTO Catalogs_Assignments ( CatalogsId, EntitiesId, DataId ) VALUES ( " + DatabaseTools.ConvertToDBString(catalogsId) + ", "
                + DatabaseTools.ConvertToDBString(DBSettings.GetEntity(entity).EntitiesId) + ", " + DatabaseTools.ConvertToDBString(dataId) + " )";
        }

        /// <summary>
        /// Löscht einen Eintrag mit allen seinen Zeilen (Sprachen, Schichten, Dicken, Klimawerte, Katalogzuordnungen ...).
        /// </summary>
        /// <param name="undoStack">
        /// null, oder ein Stapel, auf den die gelöschten Zeilen je Tabelle gelegt werden (DataTable mit TableName);
        /// DatabaseTools.WriteDataTableToDB stellt sie wieder her (Rückgängig im DBModul).
        /// </param>
        public static void DoDeleteEntryFromDatabase(int dataId, Stack<DataTable> undoStack, Entities entity)
        {
            string file = GetDBFileName(entity);
            string table = GetTableName(entity);
            string id = DatabaseTools.ConvertToDBString(dataId);
            // Checks write access before any row is read or deleted.
            CheckWritable(file);

            // Tabelle -> Bedingung
            List<KeyValuePair<string, string>> tables = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(table, "DataId = " + id),
                new KeyValuePair<string, string>(table + "_Lang", "DataId = " + id),
                new KeyValuePair<string, string>("Catalogs_Assignments", "EntitiesId = " + DatabaseTools.ConvertToDBString(DBSettings.GetEntity(entity).EntitiesId) + " AND DataId = " + id),
            };
            // Child tables per entity; their key column varies: DataId, MaterialId, MaterialsId or
            // ConstructionId.
            switch (entity)
            {
                case Entities.Materials:
                    tables.Add(new KeyValuePair<string, string>("Materials_Thickness", "DataId = " + id));
                    tables.Add(new KeyValuePair<string, string>("Compound_Material_Layers", "DataId = " + id));
                    tables.Add(new KeyValuePair<string, string>("Esther_Material_Materialfunction", "MaterialId = " + id));
                    tables.Add(new KeyValuePair<string, string>("Materials_LcaCategories", "MaterialsId = " + id));
                    tables.Add(new KeyValuePair<string, string>("Materials_LcaParameter", "MaterialsId = " + id));
                    break;
                case Entities.Constructions:
                    tables.Add(new KeyValuePair<string, string>("Constructions_Layers", "ConstructionId = " + id));
                    // Deleting a construction also removes its
                    // Components_Constructions_Assignments rows.
                    tables.Add(new KeyValuePair<string, string>("Components_Constructions_Assignments", "DataId = " + id));
                    break;
                case Entities.Climates:
                    tables.Add(new KeyValuePair<string, string>("Helena_Climates_Temperatures", "DataId = " + id));
                    tables.Add(new KeyValuePair<string, string>("Helena_Climates_SolarRadiation", "DataId = " + id));
                    break;
                case Entities.InstallationComponents:
                    tables.Add(new KeyValuePair<string, string>("Installation_Components_Data", "DataId = " + id));
                    break;
            }

            List<string> statements = new List<string>();
            foreach (KeyValuePair<string, string> t in tables)
            {
                // Tables that the database does not have are skipped, so older databases work too.
                if (!HasTable(file, t.Key))
                    continue;
                // Every snapshot is taken before any delete runs, because all deletes are
                // collected and sent together afterwards.
                if (undoStack != null)
                {
                    DataTable rows = DatabaseTools.GetDataTable(file, "SELECT * FROM " + t.Key + " WHERE " + t.Value, false);
                    rows.TableName = t.Key;
                    // Pushed in list order: the main table first and the child tables last, so
                    // popping returns the child tables first. Empty snapshots are pushed too.
                    undoStack.Push(rows);
                }
                statements.Add("DELETE FROM " + t.Key + " WHERE " + t.Value);
            }
            // All deletes go out in a single call.
            DatabaseTools.DBExecuteNonQuery(file, statements.ToArray());
            // Deleting a material clears the whole material and construction caches, as after a
            // write.
            InvalidateCache(entity, dataId);
        }

        #endregion

        #region Kataloge

        /// <summary>
        /// Ordnet den Eintrag genau den Katalogen der Liste zu (die bisherigen Zuordnungen werden ersetzt).
        /// </summary>
        public static void WriteListCatalogsToDB(Entities entity, List<int> listCatalogs, int dataId)
        {
            // A null list changes nothing, while an empty list removes every assignment of the
            // entry.
            if (listCatalogs == null)
                return;
            CheckWritable(GetDBFileName(entity));
            List<string> statements = new List<string>
            {
                "DELETE FROM Catalogs_Assignments WHERE EntitiesId = " + DatabaseTools.ConvertToDBString(DBSettings.GetEntity(entity).EntitiesId)
                    + " AND DataId = " + DatabaseTools.ConvertToDBString(dataId)
            };
            // Duplicate catalog ids give a single assignment row.
            foreach (int catalogsId in listCatalogs.Distinct())
                statements.Add(MakeAssignmentInsert(entity, catalogsId, dataId));
            DatabaseTools.DBExecuteNonQuery(GetDBFileName(entity), statements.ToArray());
        }

        /// <summary>
        /// Füllt den Katalogbaum (catalogsInfo.treeView) und catalogsInfo mit den Katalogen der Entität in der
        /// aktuellen Sprache. Ist die Datenbank nicht lesbar, bleibt der Baum leer.
        /// </summary>
        public static void FillTreeViewFromDB(CatalogsInfo catalogsInfo, Entities entity)
        {
            Dictionary<int, TreeNode> nodesById = new Dictionary<int, TreeNode>();
            // The tree is built before the view is touched; ReadCatalogTree returns an empty list
            // on a failed query.
            List<TreeNode> rootNodes = ReadCatalogTree(entity, nodesById);

            // catalogsInfo is emptied before filling, so an empty tree also leaves it empty.
            catalogsInfo.Clear();
            TreeView treeView = catalogsInfo.treeView;
            if (treeView != null)
            {
                // BeginUpdate with EndUpdate in finally keeps the view from repainting per node
                // and restores painting even if adding nodes throws.
                treeView.BeginUpdate();
                treeView.Nodes.Clear();
            }
            try
            {
                foreach (TreeNode node in rootNodes)
                {
                    if (treeView != null)
                        treeView.Nodes.Add(node);
                    // Roots are copied to their nodes here; AddChildNodes already did this for the
                    // child nodes.
                    Catalog.CopyCatalogToTreeNode(node);
                }
                // After the pruning in ReadCatalogTree, nodesById holds only nodes reachable from
                // a root, so only those are registered.
                foreach (TreeNode node in nodesById.Values)
                    catalogsInfo.AddCatalog((Catalog)node.Tag, node);
            }
            finally
            {
                if (treeView != null)
                    treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Der Katalogbaum der Entität (Wurzelknoten, Knoten mit Häkchen bei den Katalogen des Eintrags) und die
        /// Kataloge, denen der Eintrag zugeordnet ist.
        /// </summary>
        public static void GetTreeNodesCatalogs(out List<TreeNode> nodes, out List<int> catalogIds, int dataId, Entities entity)
        {
            Dictionary<int, TreeNode> nodesById = new Dictionary<int, TreeNode>();
            nodes = ReadCatalogTree(entity, nodesById);
            catalogIds = new List<int>();
            // Without an entry id the tree comes back unchecked and catalogIds stays empty.
            if (dataId < 0)
                return;
            DataTable dt = DatabaseTools.GetDataTable(GetDBFileName(entity), "SELECT CatalogsId FROM Catalogs_Assignments WHERE EntitiesId = "
                + DatabaseTools.ConvertToDBString(DBSettings.GetEntity(entity).EntitiesId) + " AND DataId = "
                + DatabaseTools.ConvertToDBString(dataId) + " ORDER BY CatalogsId", true);
            // A failed query leaves all nodes unchecked.
            if (dt == null)
                return;
            foreach (DataRow row in dt.Rows)
            {
                int catalogsId = DatabaseTools.ConvertToInt32(row["CatalogsId"]);
                // Duplicate assignment rows are counted once.
                if (catalogIds.Contains(catalogsId))
                    continue;
                catalogIds.Add(catalogsId);
                TreeNode node;
                // A catalog hidden by the visibility filter stays in catalogIds but has no node to
                // check.
                if (nodesById.TryGetValue(catalogsId, out node))
                    node.Checked = true;
            }
        }

        /// <summary>
        /// Liest die Kataloge der Entität: die Wurzeln aus Catalogs_Entities (mitgelieferte zuerst), darunter die
        /// Unterkataloge nach Namen sortiert. Mit DBModule.showAllCatalogs = false nur die für das Programm
        /// sichtbaren (Tabelle Visibility), die Wurzeln und die eigenen (wie DBModuleXmlIO.ReadCatalogs).
        /// </summary>
        /// <param name="nodesById">bekommt alle Knoten nach Katalog-Id</param>
        /// <returns>die Wurzelknoten</returns>
        static List<TreeNode> ReadCatalogTree(Entities entity, Dictionary<int, TreeNode> nodesById)
        {
            List<TreeNode> rootNodes = new List<TreeNode>();
            Entity databaseEntity = DBSettings.GetEntity(entity);
            string file = GetDBFileName(entity);
            // An unknown entity or an empty database path gives an empty tree without a query.
            if (databaseEntity == null || string.IsNullOrEmpty(file))
                return rootNodes;

            // default is bracketed because it is a reserved SQL word. Roots with [default] 0 or
            // RootCatalogsNo are read; when RootCatalogsNo is positive, its roots sort before the
            // 0 roots.
            DataTable rootsTable = DatabaseTools.GetDataTable(file, "SELECT RootId, [default] FROM Catalogs_Entities WHERE EntitiesId = "
                + DatabaseTools.ConvertToDBString(databaseEntity.EntitiesId) + " AND [default] IN ( 0, "
                + DatabaseTools.ConvertToDBString(databaseEntity.RootCatalogsNo) + " ) ORDER BY [default] DESC, RootId", true);
            if (rootsTable == null || rootsTable.Rows.Count == 0)
                return rootNodes;
            List<int> rootIds = new List<int>();
            HashSet<int> deliveredRootIds = new HashSet<int>();
            foreach (DataRow row in rootsTable.Rows)
            {
                int rootId = DatabaseTools.ConvertToInt32(row["RootId"]);
                rootIds.Add(rootId);
                // A root whose [default] is not 0 is a delivered root and becomes write-protected
                // below.
                if (DatabaseTools.ConvertToInt32(row["default"]) != 0)
                    deliveredRootIds.Add(rootId);
            }
            // The root list is used twice: for the RootId filter and to keep roots visible.
            string rootList = string.Join(", ", rootIds.Select(r => DatabaseTools.ConvertToDBString(r)));

            StringBuilder sql = new StringBuilder();
            // The LEFT JOIN keeps catalogs without any language row; their LangId and Name read as
            // "".
            sql.Append("SELECT C.Id, C.ParentId, C.WriteProtected, CL.LangId, CL.Name FROM Catalogs C LEFT JOIN Catalogs_Lang CL ON CL.CatalogsId = C.Id");
            sql.Append(" WHERE C.RootId IN ( ").Append(rootList).Append(" )");
            int programId = GetProgramIdForVisibility();
            // With a program id, a catalog is kept if it is visible for that program, is a root,
            // or is not write-protected; the parentheses keep these three alternatives inside the
            // AND.
            if (programId >= 0)
            {
                sql.Append(" AND ( C.Id IN ( SELECT CatalogsId FROM Visibility WHERE ProgramsId = ").Append(DatabaseTools.ConvertToDBString(programId));
                sql.Append(" AND IsVisible ) OR C.Id IN ( ").Append(rootList).Append(" ) OR NOT C.WriteProtected )");
            }
            // A failed query returns null and gives an empty tree.
            DataTable dt = DatabaseTools.GetDataTable(file, sql.ToString(), true);
            if (dt == null)
                return rootNodes;

            // je Katalog: Eltern-Id, Schreibschutz und der Name in der aktuellen Sprache (sonst Deutsch, sonst ein vorhandener)
            Dictionary<int, int> parentIds = new Dictionary<int, int>();
            Dictionary<int, bool> writeProtected = new Dictionary<int, bool>();
            Dictionary<int, KeyValuePair<string, string>> names = new Dictionary<int, KeyValuePair<string, string>>();
            foreach (DataRow row in dt.Rows)
            {
                int id = DatabaseTools.ConvertToInt32(row["Id"]);
                // There is one row per catalog and language, so the same id is written several
                // times with the same values. A null ParentId stores the catalog as its own
                // parent, which AddChildNodes treats as having no parent.
                parentIds[id] = row["ParentId"] is DBNull ? id : DatabaseTools.ConvertToInt32(row["ParentId"]);
                // Delivered roots are protected whatever their WriteProtected value.
                writeProtected[id] = DatabaseTools.ConvertToBoolean(row["WriteProtected"]) || deliveredRootIds.Contains(id);
                string langId = GetString(row, "LangId");
                KeyValuePair<string, string> known;
                // The lowest LangRank wins: the current language, then "de", then any other, then
                // empty. Example: with current "en" and rows "fr" and "de", "de" is kept until an
                // "en" row replaces it.
                if (!names.TryGetValue(id, out known) || LangRank(langId) < LangRank(known.Key))
                    names[id] = new KeyValuePair<string, string>(langId, GetString(row, "Name"));
            }

            foreach (int id in parentIds.Keys)
            {
                // Each catalog gets a node whose Catalog has no parent yet; AddChildNodes sets the
                // parent while building the tree.
                TreeNode node = new TreeNode();
                node.Tag = new Catalog(id, null, names[id].Value, writeProtected[id]);
                node.Text = node.Name = names[id].Value;
                nodesById[id] = node;
            }
            // Roots keep the order of rootIds; a root id with no Catalogs row is left out.
            foreach (int rootId in rootIds)
            {
                TreeNode rootNode;
                if (nodesById.TryGetValue(rootId, out rootNode))
                {
                    AddChildNodes(rootNode, parentIds, nodesById);
                    rootNodes.Add(rootNode);
                }
            }
            // Kataloge, deren Eltern nicht sichtbar sind, gehören nicht in den Baum
            foreach (int id in nodesById.Keys.ToList())
            {
                // The keys are copied with ToList because removing during enumeration would throw.
                // A node never attached is its own root, so it is removed unless it is itself a
                // root.
                if (!rootNodes.Contains(GetRoot(nodesById[id])))
                    nodesById.Remove(id);
            }
            return rootNodes;
        }

        static void AddChildNodes(TreeNode parentNode, Dictionary<int, int> parentIds, Dictionary<int, TreeNode> nodesById)
        {
            // Children are catalogs whose parent id is this catalog; self-parented entries are
            // excluded, so a catalog without a parent never becomes its own child.
            Catalog parent = (Catalog)parentNode.Tag;
            // Siblings are sorted by name, ignoring case, in the current culture.
            List<TreeNode> children = parentIds.Where(p => p.Value == parent.catalogsId && p.Key != parent.catalogsId)
                .Select(p => nodesById[p.Key]).OrderBy(n => n.Text, StringComparer.CurrentCultureIgnoreCase).ToList();
            foreach (TreeNode child in children)
            {
                ((Catalog)child.Tag).Parent = parent;
                // Depth-first: each child is attached, gets its parent, is copied to its node, and
                // then receives its own children.
                parentNode.Nodes.Add(child);
                Catalog.CopyCatalogToTreeNode(child);
                AddChildNodes(child, parentIds, nodesById);
            }
        }

        static TreeNode GetRoot(TreeNode node)
        {
            // Climbs TreeNode.Parent; a node not in any tree returns itself.
            while (node.Parent != null)
                node = node.Parent;
            return node;
        }

        static int LangRank(string langId)
        {
            // Lower is better: the current language 0, "de" 1, any other language 2, null or empty
            // 3.
            return langId == DBSettings.langId ? 0 : langId == "de" ? 1 : string.IsNullOrEmpty(langId) ? 3 : 2;
        }

        /// <summary>
        /// Das Programm, nach dessen Sichtbarkeit die Kataloge gefiltert werden, oder -1: alle Kataloge zeigen
        /// (DBModule.showAllCatalogs). Ermittelt DBSettings.ProgramId aus DBSettings.ApplicationsName wie DBModuleXmlIO.
        /// </summary>
        static int GetProgramIdForVisibility()
        {
            // showAllCatalogs turns the filter off, and ReadCatalogTree then adds no visibility
            // condition.
            if (DBModule.showAllCatalogs)
                return -1;
            // The program id is looked up once and stored in DBSettings; later calls reuse it.
            if (DBSettings.ProgramId < 0)
            {
                if (!string.IsNullOrEmpty(DBSettings.ApplicationsName))
                {
                    DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT ProgramsId FROM Programs WHERE Name = "
                        + DatabaseTools.ConvertToDBString(DBSettings.ApplicationsName), true);
                    // If no program matches the name, ProgramId stays negative, no filter is
                    // applied, and the next call tries the lookup again.
                    if (dt != null && dt.Rows.Count > 0)
                        DBSettings.ProgramId = DatabaseTools.ConvertToInt32(dt.Rows[0][0]);
                }
                else
                {
                    // Without an application name, the WELSALIN_DB program decides visibility.
                    DBSettings.ProgramId = (int)DBSettings.ProgramIdEnum.WELSALIN_DB;
                }
            }
            return DBSettings.ProgramId;
        }

        /// <summary>
        /// Alle Knoten der Sammlung und ihre Unterknoten (Tiefensuche).
        /// </summary>
        public static List<TreeNode> GetAllTreeNodes(TreeNodeCollection nodes)
        {
            // Pre-order: each node comes before its subtree; a null collection gives an empty
            // list.
            List<TreeNode> result = new List<TreeNode>();
            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    result.Add(node);
                    result.AddRange(GetAllTreeNodes(node.Nodes));
                }
            }
            return result;
        }

        /// <summary>
        /// Liegt containedNode im Teilbaum von node (oder ist es node selbst)?
        /// </summary>
        public static bool ContainsNode(TreeNode node, TreeNode containedNode)
        {
            // Walks up from containedNode, so a node counts as containing itself, and a null
            // containedNode gives false.
            for (TreeNode n = containedNode; n != null; n = n.Parent)
            {
                if (n == node)
                    return true;
            }
            return false;
        }

        #endregion

        #region Hilfsmethoden

        static DataRow GetSingleRow(string file, string sql)
        {
            // The first row of the result, or null when there is none.
            DataTable dt = DatabaseTools.GetDataTable(file, sql, false);
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }

        /// <summary>
        /// Die Zeile der Sprachtabelle in der Sprache (sonst Deutsch, sonst eine vorhandene), oder null.
        /// </summary>
        static DataRow GetLangRow(string file, string langTable, int dataId, string langId)
        {
            // All languages of the entry are fetched, and the loop below keeps the row with the
            // lowest LangRank.
            DataTable dt = DatabaseTools.GetDataTable(file, "SELECT * FROM " + langTable + " WHERE DataId = " + DatabaseTools.ConvertToDBString(dataId), false);
            DataRow best = null;
            foreach (DataRow row in dt.Rows)
            {
                // Only a strictly better rank replaces best, so among equal ranks the first row
                // returned wins; no rows gives null.
                if (best == null || LangRank(GetString(row, "LangId")) < LangRank(GetString(best, "LangId")))
                    best = row;
            }
            return best;
        }

        /// <summary>
        /// Die Spalten der Tabelle (ohne Groß-/Kleinschreibung); leer, wenn es die Tabelle nicht gibt.
        /// </summary>
        static HashSet<string> GetColumns(string file, string table)
        {
            // Cached per file and table, also as an empty set for a missing table, until
            // EmptyCache clears it.
            string key = file + "|" + table;
            lock (cacheLock)
            {
                HashSet<string> known;
                if (columnsCache.TryGetValue(key, out known))
                    return known;
            }
            // WHERE 1 = 0 returns the schema without any rows; the true flag makes an error return
            // null.
            DataTable dt = DatabaseTools.GetDataTable(file, "SELECT * FROM " + table + " WHERE 1 = 0", true);
            // OrdinalIgnoreCase, so "infotext" matches a column named "InfoText".
            HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (dt == null)
            {
                // eine fehlende oder unlesbare Datei als DatabaseException melden; sonst fehlt nur die Tabelle
                DatabaseTools.GetDataTable(file, "SELECT 1", false);
            }
            else
            {
                columns.UnionWith(dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            }
            lock (cacheLock)
                columnsCache[key] = columns;
            return columns;
        }

        static bool HasTable(string file, string table)
        {
            // A missing table has an empty column set, so this test never needs a query of its own
            // after the first.
            return GetColumns(file, table).Count > 0;
        }

        static string GetString(DataRow row, string column)
        {
            // Like GetStringOrNull, but a missing column or DBNull gives "".
            return GetStringOrNull(row, column) ?? "";
        }

        static string GetStringOrNull(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row[column] is DBNull)
                return null;
            // Invariant culture, so numbers and dates read as text do not depend on the user's
            // locale.
            return Convert.ToString(row[column], CultureInfo.InvariantCulture);
        }

        static double GetDouble(DataRow row, string column, double defaultValue = 0)
        {
            if (!row.Table.Columns.Contains(column) || row[column] is DBNull)
                return defaultValue;
            // Invariant culture, so text such as "0.5" parses with a dot on every system.
            return Convert.ToDouble(row[column], CultureInfo.InvariantCulture);
        }

        static int GetInt(DataRow row, string column)
        {
            // A missing column gives 0; how DBNull is handled is left to
            // DatabaseTools.ConvertToInt32.
            return row.Table.Columns.Contains(column) ? DatabaseTools.ConvertToInt32(row[column]) : 0;
        }

        static bool GetBool(DataRow row, string column)
        {
            // A missing column reads as false, and the column value is converted only when the
            // column exists.
            return row.Table.Columns.Contains(column) && DatabaseTools.ConvertToBoolean(row[column]);
        }

        #endregion
    }
}
