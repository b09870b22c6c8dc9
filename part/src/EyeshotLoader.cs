// The product's native loader (a C++ struct in the original): the AddX functions of Module1 hand it the entities.
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace Eyeshot
{
	internal struct EyeshotLoader
	{
		// What the AddX functions handed over, in order: the kind of entity ("Line", "Mesh", ...) and the entity.
		internal List<string> Kinds;
		internal List<Entity> Entities;

		/// <summary>
		/// Both lists are created together on first use, so a default struct needs no setup. Always
		/// returns true.
		/// </summary>
		internal bool Add(string kind, Entity entity)
		{
			if (Kinds == null)
			{
				Kinds = new List<string>();
				Entities = new List<Entity>();
			}
			Kinds.Add(kind);
			Entities.Add(entity);
			return true;
		}
	}
}
