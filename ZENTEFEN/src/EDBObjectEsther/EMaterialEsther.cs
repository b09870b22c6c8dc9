/*
 * Flattens one database material into simple properties so a caller can read it without touching
 * the material's own types. Every material getter returns a default of 0, false, "" or null when
 * no material is attached. The layer fields are filled when EConstructionEsther.ReadNextLayer
 * creates the object. The function data points are read with a cursor: BeginReadEstherMaterialData
 * takes a snapshot, then ReadNextEstherMaterialData moves the DataPoint_ getters forward one value
 * at a time. ToJSON serialises the scalar properties, the thickness list and the seven data
 * functions into one JSON object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using ZENTEFEN.Database;
using Newtonsoft.Json.Linq;

namespace EDBObjectEsther
{
    public class EMaterialEsther
    {
        public ZENTEFEN.Database.EMaterial eMaterial;

        /// <summary>
        /// Day, month and year, then a literal T, then a 24-hour time. UpdateString and DateString
        /// use this format.
        /// </summary>
        public const string dateFormat = "dd/MM/yyyyTHH:mm:ss";

        public string error { get; protected set; }

        #region properties

        /// <summary>
        /// Snapshot taken by BeginReadEstherMaterialData. Data added to the material later is seen
        /// only after another BeginRead call.
        /// </summary>
        private readonly List<EstherMaterialDataValue> estherMaterialDataValues = new List<EstherMaterialDataValue>();
        /// <summary>
        /// Remains null until the first successful ReadNextEstherMaterialData, and until then the
        /// DataPoint_ getters return 0.
        /// </summary>
        private EstherMaterialDataValue estherMaterialDataValue;
        private int estherMaterialDataValueCounter;

        /// <summary>
        /// These six fields describe the layer the material sits in. They keep their defaults (0 or
        /// false) on a material read on its own.
        /// </summary>
        public int layerNo;
        public int posInLayer;
        public bool isFrameLayer;
        public bool isOrthogonal;
        public double thickness;
        public double width;

        public EMaterialEsther()
        {
        }

        /// <summary>
        /// Also used for layers whose material is null. The object is still created and then
        /// answers with defaults.
        /// </summary>
        internal EMaterialEsther(EMaterial eMaterial) : this()
        {
            this.eMaterial = eMaterial;
        }

        public string Name
        {
            get { return (eMaterial == null ? null : eMaterial.name); }
        }

        public string Description
        {
            get { return (eMaterial == null ? null : eMaterial.description); }
        }

        public double sd_Wert
        {
            get { return (eMaterial == null ? 0 : eMaterial.sd_Wert); }
        }

        public bool sd_gueltig
        {
            get { return (eMaterial == null ? false : eMaterial.sd_gueltig); }
        }

        public double Porositaet
        {
            get { return (eMaterial == null ? 0 : eMaterial.Porositaet); }
        }

        public double w80
        {
            get { return (eMaterial == null ? 0 : eMaterial.w80); }
        }

        public double wf
        {
            get { return (eMaterial == null ? 0 : eMaterial.wf); }
        }

        public double w_Wert
        {
            get { return (eMaterial == null ? 0 : eMaterial.w_Wert); }
        }

        public double A_Wert
        {
            get { return (eMaterial == null ? 0 : eMaterial.A_Wert); }
        }

        public bool Approxim_F1
        {
            get { return (eMaterial == null ? false : eMaterial.Approxim_F1); }
        }

        public bool Gener_F2
        {
            get { return (eMaterial == null ? false : eMaterial.Gener_F2); }
        }

        public bool Gener_F3
        {
            get { return (eMaterial == null ? false : eMaterial.Gener_F3); }
        }

        public bool Gener_F4
        {
            get { return (eMaterial == null ? false : eMaterial.Gener_F4); }
        }

        public double lambda
        {
            get { return (eMaterial == null ? 0 : eMaterial.lambda); }
        }

        public double rho
        {
            get { return (eMaterial == null ? 0 : eMaterial.rho); }
        }

        public double c
        {
            get { return (eMaterial == null ? 0 : eMaterial.c); }
        }

        public double mueMin
        {
            get { return (eMaterial == null ? 0 : eMaterial.mueMin); }
        }

        public double mueMax
        {
            get { return (eMaterial == null ? 0 : eMaterial.mueMax); }
        }

        public bool Gener_F1
        {
            get { return (eMaterial == null ? false : eMaterial.Gener_F1); }
        }

        public int Gener_Methode_F1
        {
            get { return (eMaterial == null ? 0 : eMaterial.Gener_Methode_F1); }
        }

        public int Gener_Methode_F23
        {
            get { return (eMaterial == null ? 0 : eMaterial.Gener_Methode_F23); }
        }

        public bool Ver_0
        {
            get { return (eMaterial == null ? false : eMaterial.Ver_0); }
        }

        public bool Ver_1
        {
            get { return (eMaterial == null ? false : eMaterial.Ver_1); }
        }

        public bool Ver_2
        {
            get { return (eMaterial == null ? false : eMaterial.Ver_2); }
        }

        public bool WUFI_2D
        {
            get { return (eMaterial == null ? false : eMaterial.WUFI_2D); }
        }

        public int Change_Nr
        {
            get { return (eMaterial == null ? 0 : eMaterial.Change_Nr); }
        }

        public bool Prog_M_Wufi
        {
            get { return (eMaterial == null ? false : eMaterial.Prog_M_Wufi); }
        }

        public bool Wufi_Mat
        {
            get { return (eMaterial == null ? false : eMaterial.Wufi_Mat); }
        }

        public bool IsProduct
        {
            get { return (eMaterial == null ? false : eMaterial.IsProduct); }
        }

        public int Manufacturer_Nr
        {
            get { return (eMaterial == null ? 0 : eMaterial.Manufacturer_Nr); }
        }

        /// <summary>
        /// Unlike Name and Description, which return null without a material, these string getters
        /// fall back to "".
        /// </summary>
        public string ProductInfo
        {
            get { return (eMaterial == null ? "" : eMaterial.ProductInfo); }
        }

        public string UpdateString
        {
            get { return (eMaterial == null ? "" : eMaterial.Update.ToString(dateFormat)); }
        }

        public string DateString
        {
            get { return (eMaterial == null ? "" : eMaterial.Date.ToString(dateFormat)); }
        }

        public bool Gener_F6
        {
            get { return (eMaterial == null ? false : eMaterial.Gener_F6); }
        }

        public int Kind
        {
            get { return (eMaterial == null ? 0 : eMaterial.Kind); }
        }

        public double Reference_Water_Content
        {
            get { return (eMaterial == null ? 0 : eMaterial.Reference_Water_Content); }
        }

        public double Additional_RH
        {
            get { return (eMaterial == null ? 0 : eMaterial.Additional_RH); }
        }

        public double Additional_Water_Content
        {
            get { return (eMaterial == null ? 0 : eMaterial.Additional_Water_Content); }
        }

        public double Drying_Factor
        {
            get { return (eMaterial == null ? 0 : eMaterial.Drying_Factor); }
        }

        public double Thermal_Conductivity_Supplement_T
        {
            get { return (eMaterial == null ? 0 : eMaterial.Thermal_Conductivity_Supplement_T); }
        }

        public double Thermal_Conductivity_Designvalue
        {
            get { return (eMaterial == null ? 0 : eMaterial.Thermal_Conductivity_Designvalue); }
        }

        /// <summary>
        /// Private, so ToJSON does not include it. It is only the input to colorRGB.
        /// </summary>
        private int colorID
        {
            get { return (eMaterial == null ? 0 : eMaterial.colorId); }
        }

        /// <summary>
        /// Packs the resolved colour as R*65536 + G*256 + B, with no alpha. R=1, G=2, B=3 gives
        /// 66051. Without a material, colour ID 0 is still resolved.
        /// </summary>
        public int colorRGB
        {
            get
            {
                Color color = DBTools.GetColorFromId(colorID);
                return (color.R * 256 * 256 + color.G * 256 + color.B);
            }
        }

        public int hatchID
        {
            get { return (eMaterial == null ? 0 : eMaterial.hatchId); }
        }

        public int TypeId
        {
            get { return (eMaterial == null ? 0 : eMaterial.TypeId); }
        }

        public double lambda_10
        {
            get { return (eMaterial == null ? 0 : eMaterial.lambda_10); }
        }

        public int dbId
        {
            get { return (eMaterial == null ? 0 : eMaterial.dbId); }
        }

        /// <summary>
        /// Returns the layer thickness set by the construction reader, not a value from
        /// ThicknessList.
        /// </summary>
        public double Thickness
        {
            get { return thickness; }
        }

        public List<double> ThicknessList
        {
            // Without a material each call returns a new empty list, so items added to it are
            // lost.
            get { return (eMaterial == null ? new List<double>() : eMaterial.thicknessList); }
        }

        public EstherMaterialData EstherMaterialData
        {
            // Falls back to a new empty data object when no material is attached. The material
            // itself may still return null, which is why BeginReadEstherMaterialData checks for
            // null.
            get { return (eMaterial == null ? new EstherMaterialData() : eMaterial.EstherMaterialData); }
        }

        /// <summary>
        /// Resets the cursor and reloads the snapshot, so it must be called before the first
        /// ReadNextEstherMaterialData and again to restart.
        /// </summary>
        public void BeginReadEstherMaterialData()
        {
            estherMaterialDataValueCounter = 0;
            estherMaterialDataValues.Clear();
            if (EstherMaterialData != null)
            {
                estherMaterialDataValues.AddRange(EstherMaterialData.GetAllValues());
            }
        }

        /// <summary>
        /// Moves one value forward and makes it available through the DataPoint_ getters. Past the
        /// end it returns false and leaves the last value in place.
        /// </summary>
        public bool ReadNextEstherMaterialData()
        {
            if (estherMaterialDataValueCounter < estherMaterialDataValues.Count)
            {
                estherMaterialDataValue = estherMaterialDataValues[estherMaterialDataValueCounter++];
                return true;
            }
            return false;
        }

        public int DataPoint_functionId
        {
            get { return (estherMaterialDataValue == null ? 0 : estherMaterialDataValue.functionId); }
        }

        public double DataPoint_xValue
        {
            get { return (estherMaterialDataValue == null ? 0 : estherMaterialDataValue.xValue); }
        }

        public double DataPoint_yValue
        {
            get { return (estherMaterialDataValue == null ? 0 : estherMaterialDataValue.yValue); }
        }

        #endregion

        /// <summary>
        /// These three read the material's data by function ID and index directly, with no effect
        /// on the cursor.
        /// </summary>
        public int GetDataCount(int functionId)
        {
            return EstherMaterialData.GetDataCount(functionId);
        }

        public double GetValueX(int functionId, int index)
        {
            return EstherMaterialData.GetXValue(functionId, index);
        }

        public double GetValueY(int functionId, int index)
        {
            return EstherMaterialData.GetYValue(functionId, index);
        }

        /// <summary>
        /// Public instance members are found by reflection, and only properties whose type is
        /// primitive or string are kept. Fields such as layerNo, and list or object properties, are
        /// skipped. The error text and the current DataPoint_ values are included. A getter that
        /// throws is left out instead of stopping the export.
        /// </summary>
        public string ToJSON()
        {
            List<JProperty> jProperties = new List<JProperty>();
            System.Text.StringBuilder info = new System.Text.StringBuilder();
            foreach (MemberInfo mi in typeof(EMaterialEsther).GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty))
            {
                if (mi is PropertyInfo)
                {
                    PropertyInfo propertyInfo = mi as PropertyInfo;
                    if (propertyInfo.PropertyType.IsPrimitive || propertyInfo.PropertyType == typeof(string))
                    {
                        info.AppendLine(mi.Name);
                        try
                        {
                            jProperties.Add(new JProperty(propertyInfo.Name, propertyInfo.GetValue(this, null)));
                        }
                        catch (Exception ex)
                        {
                            info.AppendLine("Exception: " + ex.Message);
                        }
                    }
                }
            }
            JArray thicknessArray = new JArray();
            ThicknessList.ForEach(t => thicknessArray.Add(t));
            jProperties.Add(new JProperty("ThicknessList", thicknessArray));
            // Functions 1 to 7 are always written, even when empty. Each is written as parallel x
            // and y arrays, so function 3 with two points becomes "function_3":
            // {"x":[x0,x1],"y":[y0,y1]}.
            for (int i = 1; i <= 7; i++)
            {
                JObject propsJson = new JObject();
                int count = EstherMaterialData.GetDataCount(i);
                JArray x = new JArray();
                JArray y = new JArray();
                for (int index = 0; index < count; index++)
                {
                    x.Add(EstherMaterialData.GetXValue(i, index));
                    y.Add(EstherMaterialData.GetYValue(i, index));
                }
                propsJson.Add(new JProperty("x", x));
                propsJson.Add(new JProperty("y", y));
                jProperties.Add(new JProperty("function_" + i, propsJson));
            }
            JObject jsonObj = new JObject(jProperties.ToArray());
            string s = jsonObj.ToString();
            return s;
        }
    }
}
