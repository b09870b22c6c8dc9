/*
 * Moves materials and constructions between an XML document and the catalog database, and lets a
 * user edit one construction to get its U-value. ParseXml first reads every Material and
 * Construction element into MaterialInfo and ConstructionInfo records. It then turns them into
 * admin objects and links each layer to its material by external id through a lookup delegate.
 * RunImportMaterialsConstructions reads the catalog tree for each entity, makes sure every target
 * catalog exists, and creates or updates each object by its external id. GetXml serializes an
 * XmlData back into a DBModuleImport document and assigns external ids to objects that lack one.
 * The static DBModule Rsi, Rse and HeatFluxDirection values feed the U-value calculations run both
 * here and during parsing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Database
{
	public class DBModuleXmlIO
	{
		/// <summary>
		/// Both prefixes hold the same value, so generated material and construction ids share one
		/// prefix and differ only in their suffix.
		/// </summary>
		public const string prefixMaterialIds = "WELSALIN-DB";
		public const string prefixConstructionIds = "WELSALIN-DB";

		/// <summary>
		/// Result of one parse: the built objects plus, per external id, the catalog each object
		/// belongs in. The same instance is later handed to GetXml to write it back out.
		/// </summary>
		private class XmlData
		{

			/// <summary>
			/// Starts as the writer's version; ParseXml overwrites it with whatever the Version
			/// element holds.
			/// </summary>
			public Version version = XmlVersion;
			public readonly List<EMaterial> materials = new List<EMaterial>();
			public readonly List<EConstruction> constructions = new List<EConstruction>();
			/// <summary>
			/// Key is the object's external id. Item1 is the catalog path relative to the target
			/// catalog, and Item2 is the catalog name's language. For materials Item2 is empty when
			/// the element had no lang attribute; for constructions it falls back to
			/// DBSettings.langId.
			/// </summary>
			public readonly Dictionary<string, Tuple<string, string>> catalogNamesForMaterials = new Dictionary<string, Tuple<string, string>>();
			public readonly Dictionary<string, Tuple<string, string>> catalogNamesForConstructions = new Dictionary<string, Tuple<string, string>>();

			/// <summary>
			/// Used after a construction was edited, so that every material referenced by its
			/// layers is also written by GetXml.
			/// </summary>
			public void ImportMaterialsFromConstructions()
			{
				foreach (var construction in constructions)
				{
					ImportMaterialsFromConstruction(construction);
				}
			}
			private void ImportMaterialsFromConstruction(EConstruction construction)
			{
				foreach (var layer in construction.layerList)
				{
					var material = layer.material;
					// The id is assigned before the duplicate check so that materials created in
					// the editor without an id can be compared. This call stores the new id on the
					// material itself.
					CreateExternalId(material);

					// Deduplication is by external id only. A material used in several layers is
					// added once, and one already present from the XML is not added again.
					if (materials.Any(m => m.externalId == material.externalId))
						continue;

					materials.Add(material);
				}
			}
		}

		/// <summary>
		/// Raw values of one Material element. The nullable fields stay null when the element was
		/// absent, so GetMaterial leaves the EMaterialAdmin defaults in place for them.
		/// </summary>
		public class MaterialInfo
		{
			public string externalId;
			public string catalogName;
			public string catalogLangId;
			public readonly Dictionary<string, string> nameDict = new Dictionary<string, string>();
			public readonly Dictionary<string, string> descriptionDict = new Dictionary<string, string>();
			public int? colorId;
			public int? hatchId;
			public double lambda;
			public double? rho;
			public double? c;
			public double? muMin;
			public double? muMax;
			public readonly List<double> thicknessList = new List<double>();
			public bool isAirLayer;
			public AirLayerVentilation ventilation;
			/// <summary>
			/// Builds an EMaterialAdmin from the parsed values. The display name is the entry for
			/// DBSettings.langId, otherwise the first key the dictionary enumerates. With names
			/// {de, en} and langId "en" the English name is used; with langId "fr" the first key's
			/// name is used. An empty nameDict makes First() throw InvalidOperationException, so at
			/// least one Name element is required.
			/// </summary>
			public EMaterialAdmin GetMaterial()
			{
				var m = new EMaterialAdmin();
				m.externalId = externalId;
				foreach (var key in nameDict.Keys)
				{
					m.dctName[key] = nameDict[key];
				}
				m.name = nameDict.ContainsKey(DBSettings.langId)
															? nameDict[DBSettings.langId]
															: nameDict[nameDict.Keys.First()];
				foreach (var key in descriptionDict.Keys)
				{
					m.dctInfoText[key] = descriptionDict[key];
				}
				// Descriptions are optional, so the single-language description is only set when
				// at least one exists, using the same language fallback as the name.
				if (descriptionDict.Any())
				{
					m.description = descriptionDict.ContainsKey(DBSettings.langId)
															? descriptionDict[DBSettings.langId]
															: descriptionDict[descriptionDict.Keys.First()];
				}
				if (colorId.HasValue) m.colorId = colorId.Value;
				if (hatchId.HasValue) m.hatchId = hatchId.Value;
				m.lambda = lambda;
				if (rho.HasValue) m.rho = rho.Value;
				if (c.HasValue) m.c = c.Value;
				if (muMin.HasValue) m.mueMin = muMin.Value;
				if (muMax.HasValue) m.mueMax = muMax.Value;
				// Ventilation is only copied for air layers; other materials keep the default
				// ventilation value.
				if (isAirLayer)
				{
					m.isAirLayer = true;
					m.ventilation = ventilation;
				}
				m.thicknessList.AddRange(thicknessList);
				return m;
			}
		}
		/// <summary>
		/// Raw values of one Construction element. Layers refer to materials by external id until
		/// GetConstruction resolves them.
		/// </summary>
		private class ConstructionInfo
		{
			public string externalId;
			public string catalogName;
			public string catalogLangId;
			public Dictionary<string, string> nameDict = new Dictionary<string, string>();
			public Dictionary<string, string> descriptionDict = new Dictionary<string, string>();
			public List<LayerInfo> layers = new List<LayerInfo>();

			/// <summary>
			/// Set by ParseXml before GetConstruction runs. It returns null for an unknown id, and
			/// a layer then gets a null material.
			/// </summary>
			public Func<string, EMaterial> FindMaterial;
			/// <summary>
			/// Builds an EConstructionAdmin, whose names and description follow the same language
			/// fallback as materials. Each LayerInfo gets the next layer number starting at 1. A
			/// simple layer becomes one entry at position 1, and a frame layer becomes one entry
			/// per stripe with a shared layer number and positions 1, 2, … Example: simple, frame
			/// with two stripes, simple gives (layer 1, pos 1), (2, 1), (2, 2), (3, 1).
			/// </summary>
			public EConstructionAdmin GetConstruction()
			{
				var c = new EConstructionAdmin();
				c.externalId = externalId;
				foreach (var key in nameDict.Keys)
				{
					c.dctName[key] = nameDict[key];
				}
				c.name = nameDict.ContainsKey(DBSettings.langId)
										? nameDict[DBSettings.langId]
										: nameDict[nameDict.Keys.First()];
				foreach (var key in descriptionDict.Keys)
				{
					c.dctInfoText[key] = descriptionDict[key];
				}
				if (descriptionDict.Any())
				{
					c.description = descriptionDict.ContainsKey(DBSettings.langId)
															? descriptionDict[DBSettings.langId]
															: descriptionDict[descriptionDict.Keys.First()];
				}
				int layerNo = 1;
				foreach (var layerInfo in layers)
				{
					if (!layerInfo.isFrameLayer)
					{
						var layer = new EConstructionLayer()
						{
							layerNo = layerNo,
							posInLayer = 1,
							isFrameLayer = false,
							thickness = layerInfo.thickness,
							material = FindMaterial(layerInfo.materialId)
						};
						c.layerList.Add(layer);
					}
					else
					{
						// Every stripe of a frame layer takes the frame's thickness and orthogonal
						// flag; only width and material vary per stripe.
						int posInLayer = 1;
						foreach (var s in layerInfo.stripes)
						{
							var layer = new EConstructionLayer()
							{
								layerNo = layerNo,
								posInLayer = posInLayer,
								isFrameLayer = true,
								isOrthogonal = layerInfo.isOrthogonal,
								thickness = layerInfo.thickness,
								width = s.width,
								material = FindMaterial(s.materialId)
							};
							c.layerList.Add(layer);
							posInLayer++;
						}
					}
					// A frame layer without stripes adds no entry but still uses up a layer
					// number.
					layerNo++;
				}
				return c;
			}
		}

		/// <summary>
		/// materialId is filled only for simple layers; stripes, isOrthogonal and the frame flag
		/// only for frame layers.
		/// </summary>
		private class LayerInfo
		{
			public string materialId;
			public double thickness;
			public bool isFrameLayer;
			public bool isOrthogonal;
			public readonly List<LayerStripeInfo> stripes = new List<LayerStripeInfo>();
		}

		private class LayerStripeInfo
		{
			public string materialId;
			public double width;
		}
		/// <summary>
		/// Entry point for a file import into the database. Databases without external-id support
		/// are rejected with an exception that reports the version found and the read error.
		/// Materials are written to their catalog tree before constructions are written to theirs.
		/// </summary>
		public static void RunImportMaterialsConstructions(string materialCatalog, string constructionsCatalog, string pathToImportFile)
		{
			if (!DBSettings.CanExternalId)
			{
				var v = DatabaseTools.GetDBVersion(DBSettings.strDatabase);
				throw new Exception(string.Format("wrong db version, required is at least 1.0.0.56\r\n\r\nVersion found:{0}\r\nPath: {1}\r\n", v.version, DBSettings.strDatabase) +
					string.Format("GetDBVersion error:{0} ({1})", v.error.Message, v.error.GetType()));
			}
			var data = ReadAndParseXml(pathToImportFile);
			WriteEDBObjectsToDB(materialCatalog, Entities.Materials, data.catalogNamesForMaterials, data.materials);
			WriteEDBObjectsToDB(constructionsCatalog, Entities.Constructions, data.catalogNamesForConstructions, data.constructions);
			var testXml = GetXml(data);
		}

		/// <summary>
		/// Writes one entity's objects. The materialCatalog parameter is the base catalog path for
		/// whichever entity is passed. Every catalog path needed is collected first, missing ones
		/// are created, and then each object is created or updated inside its catalog. The first
		/// object that fails aborts the remaining ones with an exception.
		/// </summary>
		private static void WriteEDBObjectsToDB(string materialCatalog, Entities entity, Dictionary<string, Tuple<string, string>> catalogNames, IEnumerable<EDBObject> edbObjects)
		{
			var katalog = ReadCatalogs(entity);
			var catalogsDictionary = new Dictionary<string, Katalog>();

			// materialCatalog
			var path = materialCatalog;
			// The base path is entered with a null catalog, so it always goes through
			// CreateCatalog, which reuses existing nodes with matching names.
			catalogsDictionary.Add(path, null);

			// normal catalogs
			foreach (var externalId in catalogNames.Keys)
			{
				var relativePath = catalogNames[externalId].Item1;
				// Relative catalog names are placed under the base path; with base "Import" and
				// relative "Walls/Brick" the key becomes "Import\Walls\Brick" on Windows. A rooted
				// relative path makes Path.Combine return it unchanged.
				var catalogPath = Path.Combine(path, relativePath);
				// Several objects can name the same catalog, so each path is looked up only once.
				if (!catalogsDictionary.ContainsKey(catalogPath))
				{
					//found catalog should not be writeprotected, even if not allowed to write we could edit them
					catalogsDictionary.Add(catalogPath, FindCatalog(catalogPath, DBSettings.langId, katalog, false, true));
				}
			}

			// create all new catalogs
			var paths = new List<string>(catalogsDictionary.Keys);
			foreach (var catalogPath in paths)
			{
				// Iterates over a copy of the keys because the dictionary values are replaced
				// inside the loop.
				if (catalogsDictionary[catalogPath] == null)
				{
					// create new Katalog, pay attention to the lang
					var foundCatalog = CreateCatalog(catalogPath, DBSettings.langId, katalog);
					if (foundCatalog == null)
						throw new Exception("Der Katalog \"" + catalogPath + "\" konnte nicht angelegt werden.");

					catalogsDictionary[catalogPath] = foundCatalog;
				}
			}

			// import all EDBObjects
			foreach (var edbObject in edbObjects)
			{
				// The key must be built with the same Path.Combine call as above to hit the
				// dictionary. Objects without a catalog entry land in the base catalog.
				string catalogPath = catalogNames.ContainsKey(edbObject.externalId) ?
					Path.Combine(path, catalogNames[edbObject.externalId].Item1) :
					path;
				if (!CreateOrUpdateEDBObject(entity, edbObject, catalogsDictionary[catalogPath]))
					throw new Exception("Der Eintrag \"" + edbObject.externalId + "\" konnte nicht importiert werden.");
			}
		}

		/// <summary>
		/// Looks the object up by external id. A new object gets a free database id and an entry in
		/// the given catalog; an existing one keeps its stored database id. In both cases the
		/// object's data is then written over the stored entry. The catalog is only used for new
		/// entries. Any exception is turned into false, which the caller reports as a failed
		/// import.
		/// </summary>
		private static bool CreateOrUpdateEDBObject(Entities entity, EDBObject edbObject, Katalog katalog)
		{
			try
			{
				if (!DBTools.HasEDBObjectWithExternalId(entity, edbObject.externalId))
				{
					// create new EDBObject and write to DB
					edbObject.dbId = DBTools.FindFreeEntriesId(entity);
					DBTools.AddNewEntryToDataBase(edbObject.dbId, entity, katalog.catalogsId);
				}
				else
				{
					// already existing: edit the EDBObject later
					edbObject.dbId = DBTools.GetEDBObjectFromDB(entity, edbObject.externalId).dbId;
				}
				DBTools.WriteEDBOjectToDB(edbObject);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Splits the path on both separator kinds and walks it starting from the first writable
		/// root under katalog. Each missing segment is created with a name in langId and inherits
		/// the write protection of the catalog above it. The new node is also added to the
		/// in-memory tree so later lookups in this run find it. It returns the last catalog
		/// created, or the catalog reached at the end when nothing was created. For "A/B" with only
		/// A present, B is created and returned. A database error returns null.
		/// </summary>
		private static Katalog CreateCatalog(string catalogName, string langId, Katalog katalog)
		{
			string[] catalogNames = catalogName.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			Katalog createdCatalog = null;
			Katalog foundCatalog = null;
			if (catalogNames.Length > 0)
			{
				foundCatalog = katalog.unterkataloge.FirstOrDefault(k => !k.writeProtected);
				int parentId = foundCatalog.catalogsId;
				// create missing Katalogs for catalogPath
				for (int i = 0; i < catalogNames.Length; i++)
				{
					if (foundCatalog.unterkataloge.FirstOrDefault(k => k.HasName(catalogNames[i], langId)) == null)
					{
						try
						{
							// create it
							int newCatalogsId = DBModule.FindFreeCatalogsId(Entities.Materials);
							DBModule.WriteCatalogToDB(Entities.Materials, parentId, newCatalogsId, foundCatalog.catalogsId, langId, catalogNames[i], foundCatalog.writeProtected);
							var newCatalog = new Katalog(newCatalogsId);
							newCatalog.namesByLangId.Add(langId, catalogNames[i]);
							newCatalog.writeProtected = foundCatalog.writeProtected;
							foundCatalog.AddKatalog(newCatalog);
							createdCatalog = newCatalog;
						}
						catch
						{
							return null;
						}
					}
					// Re-reads the child after a possible creation, so the walk continues into the
					// node just added.
					foundCatalog = foundCatalog.unterkataloge.FirstOrDefault(k => k.HasName(catalogNames[i], langId));
					if (foundCatalog == null) return null;
				}   // for (catalogNames.Length)
			}
			return createdCatalog ?? foundCatalog;
		}

		/// <summary>
		/// Looks a catalog up by name. With fullPath the name is split into segments and walked
		/// from the top level. Otherwise the whole tree is searched breadth-first for a single
		/// name.
		/// </summary>
		private static Katalog FindCatalog(string catalogName, string langId, Katalog katalog, bool allowWriteProtected = false, bool fullPath = false)
		{
			if (fullPath)
			{
				var names = catalogName.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				if (names.Length > 0)
				{
					var rootName = names[0];
					var catalog = katalog.unterkataloge.FirstOrDefault(k => k.HasName(rootName, langId));
					for (int i = 1; i < names.Length; i++)
					{
						if (catalog == null) break;
						catalog = catalog.unterkataloge.FirstOrDefault(k => k.HasName(names[i], langId));
					}
					if (catalog == null) return null;
				}
				return null;
			}
			else
			{

				// Level 0 holds the start catalog. Each later level holds all children of the
				// previous level, and the loop stops after building the first empty level.
				var layerDictionary = new Dictionary<int, List<Katalog>>();
				layerDictionary.Add(0, new List<Katalog> { katalog });
				int catalogCount = 0;
				int count = 0;
				while (count == 0 || catalogCount != 0)
				{
					count++;
					layerDictionary[count] = new List<Katalog>();
					foreach (Katalog catErste_Ebene in layerDictionary[count - 1])
					{
						layerDictionary[count].AddRange(catErste_Ebene.unterkataloge);
					}
					catalogCount = layerDictionary[count].Count;
				}

				// Levels are searched from the top down, so a catalog near the top wins over a
				// deeper one of the same name. Write-protected catalogs are skipped unless
				// allowWriteProtected is set.
				foreach (int layer in layerDictionary.Keys)
				{
					foreach (Katalog cat in layerDictionary[layer])
					{
						if ((!allowWriteProtected && cat.writeProtected) || !cat.HasName(catalogName, langId))
							continue;

						return cat;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Opens the editor for one construction and returns its U-value plus, on OK, the edited
		/// construction as XML. Empty input starts from a blank construction. Otherwise only the
		/// first construction in the XML is used and an XML without constructions throws. The
		/// DBModule boundary values are set before the editor opens. On cancel the output is the
		/// unchanged input string. The U-value is computed from the construction object in both
		/// cases.
		/// </summary>
		public static void CalulateUValue(string constructionDataIn, double rse, double rsi, int heatFluxDirection, out double uvalue, out string constructionDataOut)
		{
			// constructionDataIn: Xml containing exactly one construction is expected
			XmlData parsed;
			if (string.IsNullOrEmpty(constructionDataIn))
			{
				parsed = new XmlData();
				parsed.constructions.Add(new EConstruction());
			}
			else
			{
				parsed = ParseXml(constructionDataIn);
				if (!parsed.constructions.Any())
					throw new Exception("Xml contains no constructions");
			}

			var construction = parsed.constructions.First();
			DBModule.Rsi = rsi;
			DBModule.Rse = rse;
			DBModule.HeatFluxDirection = (HeatFluxDirection)heatFluxDirection;
			if (DBTools.ModifyEDBObject(construction, EditPageButtons.SaveOkCancel, null, false) == DialogResult.OK)
			{
				// The editor may have assigned new materials to layers, so they are gathered from
				// the layers before serializing.
				parsed.ImportMaterialsFromConstructions();
				constructionDataOut = GetXml(parsed);
			}
			else
			{
				constructionDataOut = constructionDataIn;
			}
			uvalue = construction.CalculateUValue(rsi, rse, (HeatFluxDirection)heatFluxDirection, false);
		}
		#region EDBM reading
		/// <summary>
		/// Builds an in-memory catalog tree for one entity. A synthetic node with id 0 gets one
		/// child per root catalog, which is write-protected when its default flag is 1. All
		/// catalogs under those roots are then loaded with their names per language and linked to
		/// their parents. Returns null when either query fails.
		/// </summary>
		internal static Katalog ReadCatalogs(Entities entity)
		{
			Dictionary<int, Katalog> catalogsDictionary = new Dictionary<int, Katalog>();

			Katalog descriptiveKatalog = new Katalog(0);

			Dictionary<int, int> parentIdDict = new Dictionary<int, int>();

			Entity databaseEntity = DBSettings.GetEntity(entity);

			// which catalogs should be searched?
			List<int> rootsIdList = new List<int>();
			StringBuilder selectString = new StringBuilder();
			selectString.AppendFormat("SELECT RootId,[default] FROM Catalogs_Entities WHERE EntitiesId = {0} AND [default] IN ( 0, {1} )", databaseEntity.EntitiesId, databaseEntity.RootCatalogsNo);

			// Installation components live in a separate database; every other entity is read from
			// the main one.
			string databaseLocation = databaseEntity.TableName == "Installation_Components" ?
				DBSettings.strDatabaseEPass : DBSettings.strDatabaseMain;

			var rootCatalogsDt = DatabaseTools.GetDataTable(databaseLocation, selectString.ToString(), true);

			if (rootCatalogsDt == null)
			{
				return null;
			}

			// create top catalogs

			foreach (DataRow row in rootCatalogsDt.Rows)
			{
				var rootId = DatabaseTools.ConvertToInt32(row["RootId"]);
				var newCatalog = new Katalog(rootId);
				newCatalog.writeProtected = row["default"].ToString() == "1";
				descriptiveKatalog.AddKatalog(newCatalog);
				catalogsDictionary.Add(rootId, newCatalog);
				rootsIdList.Add(rootId);
			}

			// ProgramId must be identified (kind of get a connection to room-materials)
			if (DBSettings.ProgramId < 0 && !DBModule.showAllCatalogs)
			{
				if (!String.IsNullOrEmpty(DBSettings.ApplicationsName))
				{
					DataTable programsDt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT ProgramsId FROM Programs WHERE Name = " + DatabaseTools.ConvertToDBString(DBSettings.ApplicationsName), true);
					if (programsDt != null && programsDt.Rows.Count > 0)
					{
						DBSettings.ProgramId = DatabaseTools.ConvertToInt32(programsDt.Rows[0][0]);
					}
				}
				else
				{
					DBSettings.ProgramId = 3;
				}
			}

			// normal access to the DB again

			selectString = new StringBuilder();
			selectString.Append("SELECT C.Id, C.ParentId, CL.Name, C.WriteProtected, CL.LangId FROM Catalogs C, ");
			selectString.Append("Catalogs_Lang CL WHERE C.RootId ");
			// One root uses "=", several use an IN list; with roots 5 and 7 the clause reads
			// "C.RootId IN ( 5, 7 )".
			if (rootsIdList.Count == 1)
			{
				selectString.Append("= ");
				selectString.Append(rootsIdList[0]);
			}
			else
			{
				selectString.Append("IN ( ");
				bool first = true;
				foreach (int rootId in rootsIdList)
				{
					if (first)
					{
						first = false;
					}
					else
					{
						selectString.Append(", ");
					}
					selectString.Append(rootId);
				}
				selectString.Append(" )");
			}
			selectString.Append(" AND C.Id = CL.CatalogsId");

			// In admin mode only rows for the languages listed in DBSettings.adminLang are read;
			// outside admin mode no language filter is added.
			if (DBSettings.AdminMode) // all languages in admin mode
			{
				selectString.Append(" AND CL.langId IN (");
				int admin = 0;
				foreach (var lang in DBSettings.adminLang)
				{
					if (admin++>0)selectString.Append(",");
					selectString.Append(DatabaseTools.ConvertToDBString(lang.Id));
				}
				selectString.Append(")");
			}
			// A catalog is kept when the program marks it visible, when it is one of the roots, or
			// when it is not write-protected. The loop leaves a trailing ", " that is removed
			// before the closing parenthesis.
			if (!DBModule.showAllCatalogs && !(DBSettings.ProgramId < 0))
			{
				// works only if DBSettings.ProgramId was identified above
				selectString.Append(" AND ( C.Id IN ( SELECT CatalogsId FROM Visibility WHERE ProgramsId = ");
				selectString.Append(DBSettings.ProgramId);
				selectString.Append(" AND IsVisible) OR C.Id IN (");
				foreach (int rootId in rootsIdList)
				{
					selectString.Append(rootId);
					selectString.Append(", ");
				}
				selectString.Remove(selectString.Length - 2, 2);
				selectString.Append(") ");
				selectString.Append(" OR NOT C.WriteProtected)");
			}
			DBModule.StartupInfoLog("stbAccessSelect:" + selectString.ToString());

			DataTable dt = DatabaseTools.GetDataTable(databaseLocation, selectString.ToString(), true);
			if (dt == null)
			{
				return null;
			}

			// One row is returned per catalog and language. The first row registers the catalog
			// and its parent, and later rows only add names.
			foreach (DataRow row in dt.Rows)
			{
				int catalogsId = DatabaseTools.ConvertToInt32(row[0]);
				int parentId;
				// A missing parent id is stored as the catalog's own id, which the linking pass
				// below treats as a catalog without a parent.
				if (row[1] == System.DBNull.Value || (row[1] as string) == "")
				{
					parentId = catalogsId;
				}
				else
				{
					parentId = DatabaseTools.ConvertToInt32(row[1]);
				}
				string name = (row[2] as string);
				bool writeProtected = DatabaseTools.ConvertToBoolean(row[3]);
				string langId = (row[4] as string);

				Katalog cat;
				// Root catalogs already exist from the first query, so they take the else branch.
				// They keep their write protection from the root query and only gain their names
				// here.
				if (!catalogsDictionary.ContainsKey(catalogsId))
				{
					cat = new Katalog(catalogsId);
					cat.writeProtected = writeProtected;
					catalogsDictionary.Add(catalogsId, cat);
					parentIdDict.Add(catalogsId, parentId);
				}
				else
				{
					cat = catalogsDictionary[catalogsId];
				}
				cat.namesByLangId[langId] = name;
			}

			// Parents are linked only after all rows are read, so a child listed before its parent
			// is still attached. A catalog whose parent was not loaded stays outside the returned
			// tree.
			foreach (int id in catalogsDictionary.Keys)
			{
				Katalog cat = catalogsDictionary[id];
				if (parentIdDict.ContainsKey(id))
				{
					int parentCatalogsId = parentIdDict[id];
					if (parentCatalogsId == id)
					{
						cat.parent = null;
					}
					else if (catalogsDictionary.ContainsKey(parentCatalogsId))
					{
						Katalog elternKatalog = catalogsDictionary[parentCatalogsId];
						cat.parent = elternKatalog;
						elternKatalog.AddKatalog(cat);
					}
				}
			}
			return descriptiveKatalog;
		}

		/// <summary>
		/// One node of the in-memory catalog tree, with its names keyed by language id.
		/// </summary>
		internal class Katalog
		{

			public Katalog parent;
			public int catalogsId;
			public bool writeProtected;

			public readonly List<Katalog> unterkataloge = new List<Katalog>();
			public readonly Dictionary<string, string> namesByLangId = new Dictionary<string, string>();

			public Katalog(int id)
			{
				catalogsId = id;
			}

			/// <summary>
			/// Sets the parent link. A child that is already present is moved to the end instead of
			/// being listed twice.
			/// </summary>
			public void AddKatalog(Katalog katalog)
			{
				katalog.parent = this;
				if (unterkataloge.Contains(katalog)) unterkataloge.Remove(katalog);
				unterkataloge.Add(katalog);
			}

			/// <summary>
			/// Looks the name up with the language id lower-cased, so a name stored under a key
			/// with capitals is not found. A missing name yields "".
			/// </summary>
			public string GetName(string langId = null)
			{
				if (langId == null)
					langId = DBSettings.langId;

				if (namesByLangId != null && namesByLangId.ContainsKey(langId.ToLowerInvariant()))
					return namesByLangId[langId.ToLowerInvariant()];

				return "";
			}
			/// <summary>
			/// Names are compared ignoring case with the invariant culture. An empty langId matches
			/// a name in any stored language, and a stored empty key is checked as
			/// DBSettings.langId.
			/// </summary>
			public bool HasName(string name, string langId)
			{
				if (string.IsNullOrEmpty(langId))
					return namesByLangId.Keys.Any(key => HasName(name, string.IsNullOrEmpty(key) ? DBSettings.langId : key));
				return namesByLangId.ContainsKey(langId) && string.Equals(name, namesByLangId[langId], StringComparison.InvariantCultureIgnoreCase);
			}

			/// <summary>
			/// Depth-first pre-order: each child is yielded before its own descendants. A with
			/// child A1, then B, gives A, A1, B.
			/// </summary>
			public IEnumerable<Katalog> GetAllSubCatalogs()
			{
				foreach (var k in unterkataloge)
				{
					yield return k;
					foreach (var k2 in k.GetAllSubCatalogs())
					{
						yield return k2;
					}
				}
			}
		}
		#endregion

		#region EDBObject internal Ids

		/// <summary>
		/// Returns an existing id unchanged; otherwise builds one and stores it on the object. An
		/// object with a negative database id, meaning not yet stored, gets "&lt;prefix&gt;_t" plus
		/// the current tick count. A stored object gets "&lt;prefix&gt;_" plus its id, so database
		/// id 42 gives "&lt;prefix&gt;_42". Objects that are neither materials nor constructions
		/// get an empty id.
		/// </summary>
		internal static string CreateExternalId(EDBObject edbObject)
		{
			if (!string.IsNullOrEmpty(edbObject.externalId))
				return edbObject.externalId;

			// check if object could have an external id
			string prefix = null;
			string externalId = string.Empty;
			if (edbObject is EMaterial)
			{
				prefix = prefixMaterialIds;
				var m = edbObject as EMaterial;
				// assume new Materials
				if (m.dbId < 0)
					externalId = string.Format("{0}_t{1}", prefixMaterialIds, DateTime.Now.Ticks);
			}
			else if (edbObject is EConstruction)
			{
				prefix = prefixConstructionIds;
			}

			if (prefix != null)
			{
				// each edbObject should be given an end id
				if (edbObject.dbId < 0)
					externalId = string.Format("{0}_t{1}", prefixMaterialIds, DateTime.Now.Ticks);
				else
					externalId = string.Format("{0}_{1}", prefixConstructionIds, edbObject.dbId);
			}
			edbObject.externalId = externalId;
			return externalId;
		}
		#endregion

		#region Xml reading
		/// <summary>
		/// Written into every generated document. The parser only requires the Version element to
		/// parse as a version and does not compare it with this value.
		/// </summary>
		public static readonly Version XmlVersion = new Version(1, 0, 0, 0);

		private static XmlData ReadAndParseXml(string path)
		{
			string xml = File.ReadAllText(path);
			return ParseXml(xml);
		}

		/// <summary>
		/// Parses in two passes. Materials and constructions are first read into plain records,
		/// then built into objects. Layers can therefore refer to any material in the Materials
		/// section by external id, whatever its position. Each construction's U-value is computed
		/// with the current DBModule boundary values. With XmlResolver set to null, no external
		/// DTDs or entities are fetched while loading.
		/// </summary>
		private static XmlData ParseXml(string xml)
		{
			var materialInfos = new List<MaterialInfo>();
			var constructionInfos = new List<ConstructionInfo>();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			XmlData data = new XmlData();

			try
			{
				doc.LoadXml(xml);
				var rootNode = doc.SelectSingleNode("/DBModuleImport");
				// The document element is used whatever its name.
				rootNode = doc.DocumentElement;

				// version
				var versionString = XmlHelper.GetStringValue(XmlHelper.SelectSingleNode(rootNode, "Version", false));
				if (!Version.TryParse(versionString, out data.version))
					throw new Exception(String.Concat("version could not be determined, version=", versionString ?? "null"));

				// materials
				var materialsNode = XmlHelper.SelectSingleNode(rootNode, "Materials", false);
				foreach (XmlNode materialNode in XmlHelper.SelectNodes(materialsNode, "Material", true))
				{
					var materialInfo = new MaterialInfo();
					var localizedNameDict = new Dictionary<string, string>();
					var localizedDescriptionDict = new Dictionary<string, string>();

					var externalId = XmlHelper.GetStringValue(materialNode, "ExternalId");
					// Names are keyed by their lang attribute, or by DBSettings.langId when it is
					// missing. For a duplicate language the first name is kept.
					foreach (XmlNode nameNode in XmlHelper.SelectNodes(materialNode, "Name", false))
					{
						var name = XmlHelper.GetStringValue(nameNode);
						string langId;
						if (!XmlHelper.TryGetAttributeValue(nameNode, "lang", out langId))
							langId = DBSettings.langId;

						if (!localizedNameDict.ContainsKey(langId))
							localizedNameDict.Add(langId, name);
					}
					foreach (XmlNode descrNode in XmlHelper.SelectNodes(materialNode, "Description", true))
					{
						var description = XmlHelper.GetStringValue(descrNode);
						string langId;
						if (!XmlHelper.TryGetAttributeValue(descrNode, "lang", out langId))
							langId = DBSettings.langId;

						if (!localizedDescriptionDict.ContainsKey(langId))
							localizedDescriptionDict.Add(langId, description);
					}
					// catalog to the material
					if (XmlHelper.NodeExists(materialNode, "CatalogName"))
					{
						var catalogNode = XmlHelper.SelectSingleNode(materialNode, "CatalogName", false);
						materialInfo.catalogName = XmlHelper.GetStringValue(catalogNode);
						string langId;
						if (!XmlHelper.TryGetAttributeValue(catalogNode, "lang", out langId))
							langId = "";
						materialInfo.catalogLangId = langId;
						if (!data.catalogNamesForMaterials.ContainsKey(externalId))
						{
							data.catalogNamesForMaterials.Add(externalId, new Tuple<string, string>(materialInfo.catalogName, langId));
						}
					}

					int? colorId = null;
					int tempId = 0;
					if (XmlHelper.GetOptionalValue(materialNode, "ColorId", ref tempId))
						colorId = tempId;
					int? hatchId = null;
					if (XmlHelper.GetOptionalValue(materialNode, "HatchId", ref tempId))
						hatchId = tempId;
					var lambda = XmlHelper.GetDoubleValue(materialNode, "Lambda");
					double tempVal = 0;
					double? rho = null;
					if (XmlHelper.GetOptionalValue(materialNode, "Rho", ref tempVal))
						rho = tempVal;
					double? c = null;
					if (XmlHelper.GetOptionalValue(materialNode, "C", ref tempVal))
						c = tempVal;
					double? muMin = null;
					if (XmlHelper.GetOptionalValue(materialNode, "MuMin", ref tempVal))
						muMin = tempVal;
					double? muMax = null;
					if (XmlHelper.GetOptionalValue(materialNode, "MuMax", ref tempVal))
						muMax = tempVal;
					AirLayerVentilation? airLayerVentilation = null;
					String tempString = "";
					// An AirLayer text other than the three known values leaves the material a
					// normal, non-air layer.
					if (XmlHelper.GetOptionalValue(materialNode, "AirLayer", ref tempString))
					{
						switch (tempString)
						{
							case "Unventilated":
								airLayerVentilation = AirLayerVentilation.None;
								break;
							case "WeakVentilated":
								airLayerVentilation = AirLayerVentilation.Weak;
								break;
							case "StrongVentilated":
								airLayerVentilation = AirLayerVentilation.Strong;
								break;
							default:
								break;
						}
					}

					var thicknessList = new List<double>();
					foreach (XmlNode thicknessNode in XmlHelper.SelectNodes(materialNode, "Thickness", true))
					{
						thicknessList.Add(XmlHelper.GetDoubleValue(thicknessNode));
					}

					materialInfo.externalId = externalId;
					foreach (var localizedName in localizedNameDict.Keys)
						materialInfo.nameDict[localizedName] = localizedNameDict[localizedName];
					foreach (var localizedDescription in localizedDescriptionDict.Keys)
						materialInfo.descriptionDict[localizedDescription] = localizedDescriptionDict[localizedDescription];
					materialInfo.colorId = colorId;
					materialInfo.hatchId = hatchId;
					materialInfo.lambda = lambda;
					materialInfo.rho = rho;
					materialInfo.c = c;
					materialInfo.muMin = muMin;
					materialInfo.muMax = muMax;

					if (airLayerVentilation != null)
					{
						materialInfo.isAirLayer = true;
						materialInfo.ventilation = airLayerVentilation.Value;
					}

					foreach (var thickness in thicknessList)
						materialInfo.thicknessList.Add(thickness);
					materialInfos.Add(materialInfo);
				}

				// constructions
				var constructionsNode = XmlHelper.SelectSingleNode(rootNode, "Constructions", false);
				// Constructions are read the same way as materials, except that a missing catalog
				// language falls back to DBSettings.langId.
				foreach (XmlNode constructionNode in XmlHelper.SelectNodes(constructionsNode, "Construction", true))
				{
					ConstructionInfo constructionInfo = new ConstructionInfo();
					constructionInfo.externalId = XmlHelper.GetStringValue(constructionNode, "ExternalId");

					foreach (XmlNode nameNode in XmlHelper.SelectNodes(constructionNode, "Name", false))
					{
						string name = XmlHelper.GetStringValue(nameNode);
						string langId;
						if (!XmlHelper.TryGetAttributeValue(nameNode, "lang", out langId))
							langId = DBSettings.langId;

						if (!constructionInfo.nameDict.ContainsKey(langId))
							constructionInfo.nameDict.Add(langId, name);
					}
					foreach (XmlNode descrNode in XmlHelper.SelectNodes(constructionNode, "Description", true))
					{
						string description = XmlHelper.GetStringValue(descrNode);
						string langId;
						if (!XmlHelper.TryGetAttributeValue(descrNode, "lang", out langId))
							langId = DBSettings.langId;

						if (!constructionInfo.descriptionDict.ContainsKey(langId))
							constructionInfo.descriptionDict.Add(langId, description);
					}
					if (XmlHelper.NodeExists(constructionNode, "CatalogName"))
					{
						var catalogNode = XmlHelper.SelectSingleNode(constructionNode, "CatalogName", false);
						constructionInfo.catalogName = XmlHelper.GetStringValue(catalogNode);
						string langId;
						if (!XmlHelper.TryGetAttributeValue(catalogNode, "lang", out langId))
							langId = DBSettings.langId;
						constructionInfo.catalogLangId = langId;
						if (!data.catalogNamesForConstructions.ContainsKey(constructionInfo.externalId))
						{
							data.catalogNamesForConstructions.Add(constructionInfo.externalId, new Tuple<string, string>(constructionInfo.catalogName, langId));
						}
					}

					var layersNode = XmlHelper.SelectSingleNode(constructionNode, "Layers", false);
					// Every child node of Layers adds a LayerInfo, whatever its name; only
					// SimpleLayer and FrameLayer fill in its values.
					foreach (XmlNode layerNode in layersNode.ChildNodes)
					{
						var layerInfo = new LayerInfo();
						if (layerNode.Name == "SimpleLayer")
						{
							layerInfo.isFrameLayer = false;
							layerInfo.thickness = XmlHelper.GetDoubleValue(layerNode, "Thickness");
							layerInfo.materialId = XmlHelper.GetStringValue(layerNode, "MaterialExternalId");
						}
						if (layerNode.Name == "FrameLayer")
						{
							layerInfo.isFrameLayer = true;
							layerInfo.thickness = XmlHelper.GetDoubleValue(layerNode, "Thickness");
							layerInfo.isOrthogonal = XmlHelper.GetBoolValue(layerNode, "IsOrthogonal");
							var layerPartsNode = XmlHelper.SelectSingleNode(layerNode, "LayerParts", false);
							foreach (XmlNode layerPartNode in XmlHelper.SelectNodes(layerPartsNode, "LayerPart", false))
							{
								layerInfo.stripes.Add(new LayerStripeInfo()
								{
									materialId = XmlHelper.GetStringValue(layerPartNode, "MaterialExternalId"),
									width = XmlHelper.GetDoubleValue(layerPartNode, "Width")
								});
							}
						}
						constructionInfo.layers.Add(layerInfo);
					}
					constructionInfos.Add(constructionInfo);
				}

				// Maps external id to built material. With duplicate ids the later material wins
				// the lookup, but both are kept in data.materials.
				var matDict = new Dictionary<string, EMaterial>();
				// create Materials
				foreach (var matInfo in materialInfos)
				{
					EMaterial mat = matInfo.GetMaterial();
					data.materials.Add(mat);
					matDict[matInfo.externalId] = mat;
				}

				// Shared by all constructions and lets layers resolve their material ids against
				// matDict.
				Func<string, EMaterial> FindMaterial = (externalId) =>
				{
					return (matDict.ContainsKey(externalId) ? matDict[externalId] : null);
				};
				foreach (var consInfo in constructionInfos)
				{
					consInfo.FindMaterial = FindMaterial;
					var c = consInfo.GetConstruction();
					c.CalculateUValue(DBModule.Rsi, DBModule.Rse, DBModule.HeatFluxDirection, true);
					data.constructions.Add(c);
				}
			}
			catch (Exception)
			{
				throw;
			}
			return data;
		}
		#endregion

		#region Xml creation

		/// <summary>
		/// Builds a DBModuleImport document from the data, assigning external ids to objects that
		/// have none. Admin objects write one Name and Description per stored language, other
		/// objects write a single pair tagged with their own language. Rho, C, MuMin and MuMax are
		/// only written when greater than zero, so a zero value reads back as absent. The result is
		/// the root element's markup without an XML declaration.
		/// </summary>
		private static string GetXml(XmlData data)
		{
			// XmlDocument is not thread-safe, must be created here and not only once upon static initialization
			XmlDocument doc = new XmlDocument();
			var root = doc.CreateElement("DBModuleImport");
			doc.AppendChild(root);

			XmlHelper.AddNode(doc, root, "Version", XmlVersion.ToString());

			var materials = XmlHelper.AddNode(doc, root, "Materials");
			foreach (EMaterial material in data.materials)
			{
				var materialNode = XmlHelper.AddNode(doc, materials, "Material");

				var id = CreateExternalId(material);
				XmlHelper.AddNode(doc, materialNode, "ExternalId", id);
				if (material is EMaterialAdmin)
				{
					var materialAdmin = material as EMaterialAdmin;
					foreach (var lang in materialAdmin.dctName.Keys)
					{
						var node = XmlHelper.AddNode(doc, materialNode, "Name", materialAdmin.dctName[lang]);
						node.SetAttribute("LangId", lang);
					}
					foreach (var lang in materialAdmin.dctInfoText.Keys)
					{
						var node = XmlHelper.AddNode(doc, materialNode, "Description", materialAdmin.dctInfoText[lang]);
						node.SetAttribute("LangId", lang);
					}
				}
				else
				{
					var nameNode = XmlHelper.AddNode(doc, materialNode, "Name", material.name);
					nameNode.SetAttribute("LangId", material.LangId);
					var descrNode = XmlHelper.AddNode(doc, materialNode, "Description", material.description);
					descrNode.SetAttribute("LangId", material.LangId);
				}
				// Catalogname?
				if (data.catalogNamesForMaterials.ContainsKey(id))
				{
					var catalogInfo = data.catalogNamesForMaterials[id];
					var catalogNode = XmlHelper.AddNode(doc, materialNode, "CatalogName", catalogInfo.Item1);
					if (!string.IsNullOrEmpty(catalogInfo.Item2))
					{
						catalogNode.SetAttribute("LangId", catalogInfo.Item2);
					}
				}
				XmlHelper.AddNode(doc, materialNode, "ColorId", material.colorId);
				XmlHelper.AddNode(doc, materialNode, "HatchId", material.hatchId);
				XmlHelper.AddNode(doc, materialNode, "Lambda", material.lambda);
				if (material.rho > 0)
					XmlHelper.AddNode(doc, materialNode, "Rho", material.rho);
				if (material.c > 0)
					XmlHelper.AddNode(doc, materialNode, "C", material.c);
				if (material.mueMin > 0)
					XmlHelper.AddNode(doc, materialNode, "MuMin", material.mueMin);
				if (material.mueMax > 0)
					XmlHelper.AddNode(doc, materialNode, "MuMax", material.mueMax);

				if (material.isAirLayer)
				{
					String valueString;
					// These strings match the ones ParseXml accepts, so air layers survive a
					// write-and-read round trip.
					switch (material.ventilation)
					{
						case AirLayerVentilation.None:
							valueString = "Unventilated";
							break;
						case AirLayerVentilation.Weak:
							valueString = "WeakVentilated";
							break;
						case AirLayerVentilation.Strong:
							valueString = "StrongVentilated";
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}

					XmlHelper.AddNode(doc, materialNode, "AirLayer", valueString);
				}
				foreach (var thickness in material.thicknessList)
					XmlHelper.AddNode(doc, materialNode, "Thickness", thickness);
			}

			var constructions = XmlHelper.AddNode(doc, root, "Constructions");
			foreach (EConstruction construction in data.constructions)
			{
				var constructionNode = XmlHelper.AddNode(doc, constructions, "Construction");

				var id = CreateExternalId(construction);
				XmlHelper.AddNode(doc, constructionNode, "ExternalId", id);
				if (construction is EConstructionAdmin)
				{
					var constructionAdmin = construction as EConstructionAdmin;
					foreach (var lang in constructionAdmin.dctName.Keys)
					{
						var node = XmlHelper.AddNode(doc, constructionNode, "Name", constructionAdmin.dctName[lang]);
						node.SetAttribute("LangId", lang);
					}
					foreach (var lang in constructionAdmin.dctInfoText.Keys)
					{
						var node = XmlHelper.AddNode(doc, constructionNode, "Description", constructionAdmin.dctInfoText[lang]);
						node.SetAttribute("LangId", lang);
					}
				}
				else
				{
					var nameNode = XmlHelper.AddNode(doc, constructionNode, "Name", construction.name);
					nameNode.SetAttribute("LangId", construction.LangId);
					var descrNode = XmlHelper.AddNode(doc, constructionNode, "Description", construction.description);
					descrNode.SetAttribute("LangId", construction.LangId);
				}
				// Catalogname?
				if (data.catalogNamesForConstructions.ContainsKey(id))
				{
					var catalogInfo = data.catalogNamesForConstructions[id];
					var catalogNode = XmlHelper.AddNode(doc, constructionNode, "CatalogName", catalogInfo.Item1);
					if (!string.IsNullOrEmpty(catalogInfo.Item2))
					{
						catalogNode.SetAttribute("LangId", catalogInfo.Item2);
					}
				}

				var layers = XmlHelper.AddNode(doc, constructionNode, "Layers");
				// Layers are written by number from 1 to the highest number, and numbers without
				// entries are skipped. The first entry decides between a simple and a frame layer
				// and supplies the thickness and orthogonal flag. In a frame layer every entry
				// becomes one LayerPart with its material id and width.
				int layerCount = construction.GetMaxLayerNo();
				for (int layerNo = 1; layerNo <= layerCount; layerNo++)
				{
					PDM.EList<EConstructionLayer> list = construction.GetLayer(layerNo);
					if (list.Count > 0)
					{
						if (!list[0].isFrameLayer)
						{
							var layerNode = XmlHelper.AddNode(doc, layers, "SimpleLayer");
							XmlHelper.AddNode(doc, layerNode, "Thickness", list[0].thickness);
							XmlHelper.AddNode(doc, layerNode, "MaterialExternalId", list[0].material.externalId);
						}
						else
						{
							var layerNode = XmlHelper.AddNode(doc, layers, "FrameLayer");
							XmlHelper.AddNode(doc, layerNode, "Thickness", list[0].thickness);
							XmlHelper.AddNode(doc, layerNode, "IsOrthogonal", list[0].isOrthogonal);
							var layerPartsNode = XmlHelper.AddNode(doc, layerNode, "LayerParts");
							foreach (var l in list)
							{
								var layerPartNode = XmlHelper.AddNode(doc, layerPartsNode, "LayerPart");
								XmlHelper.AddNode(doc, layerPartNode, "MaterialExternalId", l.material.externalId);
								XmlHelper.AddNode(doc, layerPartNode, "Width", l.width);
							}
						}
					}
				}
			}
			return doc.OuterXml;
		}
		#endregion
	}
}
