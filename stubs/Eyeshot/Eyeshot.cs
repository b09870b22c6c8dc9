// Stand-in for devDept Eyeshot (a CAD system, not served by any package registry): only the types and members
// that part/src/Module1.cs calls. The readers read no files; the entities only hold what Module1 reads.
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot
{
	public class EntityList : List<Entity>
	{
	}
}

namespace devDept.Eyeshot.Entities
{
	public class Entity
	{
		public Color Color { get; set; }
		/// <summary>
		/// An int in this stub; Eyeshot's Entity.ColorMethod has the enum type colorMethodType, so
		/// here any number is accepted.
		/// </summary>
		public int ColorMethod { get; set; }
		public bool Visible { get; set; } = true;
	}

	public interface IFace
	{
		Mesh[] GetPolygonMeshes();
	}

	public class Line : Entity { }
	public class Quad : Entity { }
	public class Curve : Entity { }
	public class Triangle : Entity { }
	public class LinearPath : Entity { }
	public class LinearPathEx : Entity { }
	public class CompositeCurve : Entity { }
	public class Mesh : Entity { }
	public class Brep : Entity { }
	public class Surface : Entity { }
	public class PlanarSurface : Entity { }
	public class TabulatedSurface : Entity { }
	public class Circle : Entity { }
	public class Arc : Entity { }
	public class Ellipse : Entity { }
	public class EllipticalArc : Entity { }
	public class Point : Entity { }
	public class Text : Entity { }
	public class MultilineText : Entity { }
	public class LinearDim : Entity { }
	public class Region : Entity { }
	public class BlockReference : Entity { }
	public class BlockReferenceEx : Entity { }
}

namespace devDept.Eyeshot.Translators
{
	public class ReadFileAsync
	{
	}

	public class ReadFastPointCloudBase : ReadFileAsync
	{
		public enum formatType
		{
			LAS_v1_2
		}
	}

	public class ReadASC : ReadFileAsync
	{
		public ReadASC(string fileName) { }
	}

	public class ReadJT : ReadFileAsync
	{
		public ReadJT(string fileName) { }
	}

	public class ReadSTL : ReadFileAsync
	{
		public ReadSTL(string fileName) { }
	}

	public class ReadOBJ : ReadFileAsync
	{
		public ReadOBJ(string fileName) { }
	}

	public class ReadLAS : ReadFastPointCloudBase
	{
		public ReadLAS(string fileName, formatType format) { }
	}

	public class Read3DS : ReadFileAsync
	{
		public Read3DS(string fileName) { }
	}

	public class ReadGCode : ReadFileAsync
	{
		public ReadGCode(string fileName, bool flag) { }
	}

	public class ReadPDF : ReadFileAsync
	{
		public ReadPDF(string fileName) { }
	}

	public class ReadIGES : ReadFileAsync
	{
		public ReadIGES(string fileName, bool flag) { }
	}

	public class ReadSTEP : ReadFileAsync
	{
		public ReadSTEP(string fileName) { }
	}
}
