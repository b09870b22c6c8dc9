using ZENTEFEN.PDM;
using System;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Defines the common ancestor for all objects which are elements of DB tables.
    /// The derived classes E-Material, E-Glazing, E-InstallationComponent, E-WindowFrame, E-Window, E-Construction and E- EnergySource.
    /// </summary>
    [Serializable]
    public class EDBObject : EObject
    {
        public int dbId;
        protected string langId;
        public string externalId;

        /// <summary>
        /// Property for current language of user. Normaly DBSettings.LangId is used, but there are exceptions.
        /// </summary>
        public string LangId
        {
            get
            {
                // A null or empty own value falls back to DBSettings.langId on every read, so
                // assigning null or an empty string restores the global language.
                return (string.IsNullOrEmpty(langId)) ? DBSettings.langId : langId;
            }
            set
            {
                langId = value;
            }
        }

        /// <summary>
        /// Needed for dependency calculations which entity is used.
        /// </summary>
        public Entities GetEntity()
        {
            // The first matching type wins. Any type not listed, including EDBObject itself, maps
            // to Entities.None.
            if (this is EMaterial) return Entities.Materials;
            if (this is EConstruction) return Entities.Constructions;
            if (this is EClimateData) return Entities.Climates;
            if (this is EEnergySource) return Entities.EnergySources;
            if (this is EWindow) return Entities.Windows;
            if (this is EInstallationComponent) return Entities.InstallationComponents;
            if (this is EGlazing) return Entities.Glazings;
            return Entities.None;
        }

        public virtual bool IsObjectEquivalentTo(EDBObject obj)
        {
            // Equivalence here is by name only. A null argument is never equivalent.
            return (obj != null && name == obj.name);
        }

        public virtual bool IsValidEDBObject()
        {
            return true;
        }

        /// <summary>
        /// Executes  at least partially a deep copy of eDBObject to EDBObject.
        /// </summary>
        public void CopyEDBObjectData(EDBObject eDBObject, bool preserveId)
        {
            // Precondition: when the source is an EConstruction, this object must be one as well,
            // because the cast result is used without a null check. Every other source only gets
            // ShallowCopyData.
            if (eDBObject is EConstruction)
                (this as EConstruction).CopyConstructionData(eDBObject as EConstruction, preserveId);
            else
                ShallowCopyData(eDBObject, preserveId);
        }

        /**
         * Determines whether the current object is a non editable object of the database.
         * Only users with administration manegement rights can modify non editable database objects.
         * 
         * @return true, if the user is in normal edit mode and the object is not an editable one. Otherwise false.
         */

        public bool IsReadOnlyEDBObject
        {
            // Admin mode lifts the restriction, so in admin mode nothing reads as read-only.
            get { return !DBSettings.AdminMode && !IsUserEDBObject; }
        }

        /**
	     * Determines whether the current object is an editable object of the database.Only users with
	     * administration manegement rights can modify non editable database objects.
	     * 
	     * @return true, if the object is a doubled original and editable. Otherwise false.
	     */

        public bool IsUserEDBObject
        {
            // Negative ids and ids from DBSettings.minUserDataId upward count as user objects. Ids
            // from 0 up to minUserDataId - 1 do not.
            get { return dbId < 0 || dbId >= DBSettings.minUserDataId; }
        }
    }
}
