/*
 * Describes one kind of database object: its id, table name, root catalog number, and names and
 * descriptions keyed by language id. The static GetEntity overloads look up the Entity instances
 * held by DBSettings, one by the runtime type of an object and one by scanning every Entities
 * value for a matching id. AddLanguage adds to both dictionaries in step.
 */
using System;
using System.Collections.Generic;

namespace ZENTEFEN.Database
{
	public class Entity
	{
		int entitiesId;

		Dictionary<string, string> _entitiesName;

		string tableName;

		Dictionary<string, string> _description;

		int rootCatalogsNo;

		readonly Entities enumEntities;

		public Entity(Entities entity, int entitiesId, string tableName)
		{
			enumEntities = entity;
			this.EntitiesId = entitiesId;
			this.TableName = tableName;
			entitiesName = new Dictionary<string, string>();
			description = new Dictionary<string, string>();
		}

		#region Public members

		public int EntitiesId
		{
			get
			{
				return entitiesId;
			}

			set
			{
				entitiesId = value;
			}
		}

		public Dictionary<string, string> entitiesName
		{
			get
			{
				return _entitiesName;
			}

			set
			{
				_entitiesName = value;
			}
		}

		public string TableName
		{
			get
			{
				return tableName;
			}

			set
			{
				tableName = value;
			}
		}

		public Dictionary<string, string> description
		{
			get
			{
				return _description;
			}

			set
			{
				_description = value;
			}
		}

		public int RootCatalogsNo
		{
			get
			{
				return rootCatalogsNo;
			}
			set
			{
				rootCatalogsNo = value;
			}
		}

		public Entities EnumEntities
		{
			get
			{
				return enumEntities;
			}
		}

		#endregion


		/// <summary>
		/// Tests the type in a fixed order; "is" also matches subclasses, so a subclass of a listed
		/// type resolves to the first listed type it derives from. Any other type, and null, gives
		/// null.
		/// </summary>
		public static Entity GetEntity(EDBObject eDBObject)
		{
			if (eDBObject is EMaterial)
			{
				return DBSettings.GetEntity(Entities.Materials);
			}
			else if (eDBObject is EConstruction)
			{
				return DBSettings.GetEntity(Entities.Constructions);
			}
			else if (eDBObject is EClimateData)
			{
				return DBSettings.GetEntity(Entities.Climates);
			}
			else if (eDBObject is EWindow)
			{
				return DBSettings.GetEntity(Entities.Windows);
			}
			else if (eDBObject is EEnergySource)
			{
				return DBSettings.GetEntity(Entities.EnergySources);

			}
			else if (eDBObject is EInstallationComponent)
			{
				return DBSettings.GetEntity(Entities.InstallationComponents);
			}
            else if (eDBObject is EGlazing)
            {
                return DBSettings.GetEntity(Entities.Glazings);
            }
			else return null;
		}

		public static Entity GetEntity(int id)
		{
			// Checks entities in enum order, skipping those DBSettings returns null for, and
			// returns the first with this id, or null if none matches.
			foreach (Entities entity in Enum.GetValues(typeof(Entities)))
			{
				Entity e = DBSettings.GetEntity(entity);
				if (e != null)
				{
					if (e.entitiesId == id)
					{
						return e;
					}
				}
			}
			return null;
		}

		#region Internal members

		internal void AddLanguage(string langId, string name, string description)
		{
			// Dictionary.Add throws ArgumentException for a langId already present, so each
			// language can be added only once.
			entitiesName.Add(langId, name);
			this.description.Add(langId, description);
		}

		#endregion
	}
}
