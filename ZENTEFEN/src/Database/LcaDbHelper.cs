/*
 * Reads and writes the links between a material and its LCA parameter records in the main
 * database, filtering every query by DBSettings.LcaCatalog. GetLcaMaterialPartsFromDB reads the
 * link rows and loads each linked parameter through GetLcaParameter. GetLcaParameter maps the
 * first matching row with GetLcaParameterFromDataRow, which runs a further query for the usage
 * period, so a full parameter costs two queries. WriteLcaMaterialPartsToDB first deletes all
 * stored links of the given materials and then inserts each part again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Database
{
    public static class LcaDbHelper
    {
        #region Reading

        /// <summary>
        /// Each link row becomes one part that carries the row's fraction and its parameter. The
        /// returned list is never empty.
        /// </summary>
        public static List<LcaMaterialPart> GetLcaMaterialPartsFromDB(EMaterial material)
        {
            var materialId = material.dbId;
            var materialParts = new List<LcaMaterialPart>();

            var sqlStatement =
                $"SELECT * FROM Materials_LcaParameter WHERE MaterialsId = {DatabaseTools.ConvertToDBString(materialId)} AND LcaDataSource = {DatabaseTools.ConvertToDBString(DBSettings.LcaCatalog)}";
            var dt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, sqlStatement, true);
            if (dt != null)
            {
                foreach (DataRow materialRow in dt.Rows)
                {
                    var lcaUuid = Convert.ToString(materialRow["LcaUUID"]);
                    var fraction = Convert.ToDouble(materialRow["Fraction"]);
                    // The lookup uses the same catalog as the link filter. A UUID with no row in
                    // LcaParameter yields a part whose lcaParameter is null.
                    var lcaParameter = GetLcaParameter(lcaUuid, DBSettings.LcaCatalog);

                    materialParts.Add(new LcaMaterialPart
                    {
                        material = material,
                        lcaParameter = lcaParameter,
                        fraction = fraction
                    });
                }
            }

            // Für jedes Material muss es einen MaterialPart geben.
            if (!materialParts.Any())
            {
                // When the query fails or finds no links, the material gets one part covering the
                // whole fraction 1 with no parameter.
                materialParts.Add(new LcaMaterialPart { material = material, fraction = 1 });
            }

            return materialParts;
        }


        /// <summary>
        /// Parameter holen. Default-Nutzungdauer wird auch geholt
        /// </summary>
        public static LcaParameter GetLcaParameter(string uuid, string catalog)
        {


            LcaParameter lcaParameter = null;

            // A null or empty uuid returns null without querying the database.
            if (!string.IsNullOrEmpty(uuid))
            {
                var sqlStatement = $"SELECT * FROM LcaParameter WHERE UUID = {DatabaseTools.ConvertToDBString(uuid)} AND DataSource = {DatabaseTools.ConvertToDBString(DBSettings.LcaCatalog)}";
                var dt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, sqlStatement, true);
                lcaParameter = GetLcaParameterFromDataTable(dt);
            }
            return lcaParameter;
        }

        private static LcaParameter GetLcaParameterFromDataTable(DataTable table)
        {
            // Only the first row is used, so duplicate rows for a UUID are ignored. A null or
            // empty table yields null.
            if (table != null && table.Rows.Count > 0)
            {
                return GetLcaParameterFromDataRow(table.Rows[0]);
            }

            return null;
        }

        /// <summary>
        /// With onlyNameAndUuid set, only uuid and name are filled, and the usage period query is
        /// skipped. Otherwise every numeric column must hold a value, since Convert throws on
        /// DBNull.
        /// </summary>
        internal static LcaParameter GetLcaParameterFromDataRow(DataRow row, bool onlyNameAndUuid = false)
        {
            var lcaParameter = new LcaParameter();
            var uuid = lcaParameter.uuid = Convert.ToString(row["UUID"]);
            lcaParameter.name = Convert.ToString(row["Name"]);
            if (!onlyNameAndUuid)
            {
                lcaParameter.dataSource = Convert.ToString(row["DataSource"]);
                lcaParameter.categoryId = Convert.ToString(row["CategoryId"]);
                lcaParameter.typeId = Convert.ToString(row["TypeId"]);
                lcaParameter.declarationOwner = Convert.ToString(row["DeclarationOwner"]);
                lcaParameter.referenzjahr = Convert.ToInt32(row["Referenzjahr"]);
                lcaParameter.gueltigBis = Convert.ToInt32(row["Gueltig_bis"]);
                lcaParameter.bezugsgroesse = Convert.ToDouble(row["Bezugsgroesse"]);
                lcaParameter.bezugseinheit = Convert.ToString(row["Bezugseinheit"]);
                lcaParameter.schuettdichte = Convert.ToDouble(row["Schuettdichte"]);
                lcaParameter.flaechengewicht = Convert.ToDouble(row["Flaechengewicht"]);
                lcaParameter.rohdichte = Convert.ToDouble(row["Rohdichte"]);
                lcaParameter.schichtdicke = Convert.ToDouble(row["Schichtdicke"]);
                lcaParameter.ergiebigkeit = Convert.ToDouble(row["Ergiebigkeit"]);
                lcaParameter.laengengewicht = Convert.ToDouble(row["Laengengewicht"]);
                lcaParameter.umrechnungsfaktor = Convert.ToDouble(row["Umrechungsfaktor"]);
                lcaParameter.GWP_A1_A2_A3 = Convert.ToDouble(row["GWP_A1_3"]);
                lcaParameter.GWP_B4 = Convert.ToDouble(row["GWP_B4"]);
                lcaParameter.GWP_B6 = Convert.ToDouble(row["GWP_B6"]);
                lcaParameter.GWP_C3 = Convert.ToDouble(row["GWP_C3"]);
                lcaParameter.GWP_C4 = Convert.ToDouble(row["GWP_C4"]);
                lcaParameter.GWP_D = Convert.ToDouble(row["GWP_D"]);
                lcaParameter.PENRT_A1_A2_A3 = Convert.ToDouble(row["PENRT_A1_3"]);
                lcaParameter.PENRT_B4 = Convert.ToDouble(row["PENRT_B4"]);
                lcaParameter.PENRT_B6 = Convert.ToDouble(row["PENRT_B6"]);
                lcaParameter.PENRT_C3 = Convert.ToDouble(row["PENRT_C3"]);
                lcaParameter.PENRT_C4 = Convert.ToDouble(row["PENRT_C4"]);
                lcaParameter.PENRT_D = Convert.ToDouble(row["PENRT_D"]);
                // Both fields start from the same stored value, so UsagePeriodModified stays false
                // until usagePeriod is changed. Without a usage row both are 0 and the comment
                // stays null, so HasUsagePeriodDefault is false.
                lcaParameter.usagePeriod = lcaParameter.usagePeriodDefault = GetUsagePeriodFromDb(lcaParameter.uuid, out lcaParameter.usagePeriodComment);
            }

            return lcaParameter;
        }

        /// <summary>
        /// Reads only the first matching row. If the query fails or finds no row, it returns 0 with
        /// a null comment.
        /// </summary>
        public static double GetUsagePeriodFromDb(string uuid, out string comment)
        {
            comment = null;
            double usagePeriod = 0;
            var sqlStatement = $"SELECT * FROM LcaParameter_UsagePeriods WHERE UUID = {DatabaseTools.ConvertToDBString(uuid)} AND DataSource = {DatabaseTools.ConvertToDBString(DBSettings.LcaCatalog)}";
            var dt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, sqlStatement, true);
            if (dt != null && dt.Rows.Count > 0)
            {
                var row = dt.Rows[0];
                usagePeriod = Convert.ToDouble(row["UsagePeriod"]);
                comment = Convert.ToString(row["Comment"]);
            }

            return usagePeriod;
        }

        #endregion

        #region Writing

        /// <summary>
        /// Parts without a material or without a parameter uuid are skipped, so the fallback parts
        /// created on read are never stored.
        /// </summary>
        private static void WriteLcaMaterialPartToDB(LcaMaterialPart materialPart)
        {
            if (materialPart?.material != null)
            {
                if (materialPart.lcaParameter?.uuid != null)
                {
                    // Stores the current catalog with the link, so that reads and deletes filtered
                    // by the catalog find it again.
                    var sqlStatement = $"INSERT INTO Materials_LcaParameter " +
                                       $"( MaterialsId, LcaUUID, LcaDataSource, Fraction) " +
                                       $"VALUES ( " +
                                       $"{DatabaseTools.ConvertToDBString(materialPart.material.dbId)}, " +
                                       $"{DatabaseTools.ConvertToDBString(materialPart.lcaParameter.uuid)}, " +
                                       $"{DatabaseTools.ConvertToDBString(DBSettings.LcaCatalog)}, " +
                                       $"{DatabaseTools.ConvertToDBString(materialPart.fraction)} )";
                    DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabaseMain, new[] { sqlStatement });
                }
            }
        }

        /// <summary>
        /// Alle zum Material gehörenden MaterialParts werden erst gelöscht, dann neu geschrieben.
        /// </summary>
        public static void WriteLcaMaterialPartsToDB(IEnumerable<LcaMaterialPart> materialParts)
        {
            // Null or empty input does nothing, including no delete.
            if (materialParts != null && materialParts.Any())
            {
                // löschen(alte)
                var inClause = "";
                // Collects the distinct material ids into a comma list. Parts with ids 5, 7, 5
                // give "5, 7", and parts without a material add nothing.
                foreach (var materialId in materialParts.Where(m => m.material != null).Select(m => m.material.dbId).Distinct())
                {
                    if (inClause != "")
                    {
                        inClause += ", ";
                    }

                    // Unlike the other values, the ids are appended as they stand without
                    // ConvertToDBString.
                    inClause += materialId;
                }

                var sqlDelStatement =
                    $"DELETE FROM Materials_LcaParameter WHERE MaterialsId IN ({inClause}) AND LcaDataSource = {DatabaseTools.ConvertToDBString(DBSettings.LcaCatalog)}";
                // The delete must run before the inserts. Otherwise re-saving a material would add
                // its links a second time instead of replacing them. Links in other catalogs are
                // left untouched.
                DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabaseMain, new[] { sqlDelStatement });


                // schreiben(alle)
                foreach (var part in materialParts)
                {
                    // Issues one INSERT per part in input order. Parts of several materials may be
                    // written in a single call.
                    WriteLcaMaterialPartToDB(part);
                }
            }
        }

        #endregion
    }
}
