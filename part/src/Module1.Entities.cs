// The other half of Module1: the AddX functions that AddEntities calls. Each hands one entity to the loader.
using System.Runtime.CompilerServices;
using Eyeshot;
using devDept.Eyeshot.Entities;

[assembly: InternalsVisibleTo("Tests")]

internal partial class Module1
{
	/// <summary>
	/// Each AddX stores one entity in the loader the pointer refers to, under the kind name written
	/// in its body. Going through the pointer changes the caller's EyeshotLoader itself; a struct
	/// passed by value would fill only a copy. The pointer is not checked, so it must point to a
	/// live loader.
	/// </summary>
	internal unsafe static void AddLine(EyeshotLoader* loader, Line entity)
	{
		// Add creates both lists on the first call and appends the kind and the entity at the same
		// index, so Kinds[i] names Entities[i] in call order. A null entity is stored as null
		// under its kind.
		loader->Add("Line", entity);
	}

	internal unsafe static void AddQuad(EyeshotLoader* loader, Quad entity)
	{
		loader->Add("Quad", entity);
	}

	internal unsafe static void AddCurve(EyeshotLoader* loader, Curve entity)
	{
		loader->Add("Curve", entity);
	}

	internal unsafe static void AddTriangle(EyeshotLoader* loader, Triangle entity)
	{
		loader->Add("Triangle", entity);
	}

	internal unsafe static void AddLinearPath(EyeshotLoader* loader, LinearPath entity)
	{
		loader->Add("LinearPath", entity);
	}

	/// <summary>
	/// Recorded as LinearPathEx, apart from LinearPath, so a reader of Kinds can tell the two apart
	/// although both sit in the same Entities list.
	/// </summary>
	internal unsafe static void AddLinearPathEx(EyeshotLoader* loader, fivCSharp.fivEyeshot.IEyeshotImportData form, LinearPathEx entity)
	{
		loader->Add("LinearPathEx", entity);
	}

	internal unsafe static void AddCompositeCurve(EyeshotLoader* loader, fivCSharp.fivEyeshot.IEyeshotImportData form, CompositeCurve entity)
	{
		loader->Add("CompositeCurve", entity);
	}

	/// <summary>
	/// The only AddX that returns a result, and it passes on Add's value, which the shown Add sets
	/// to true on every call.
	/// </summary>
	internal unsafe static bool AddMesh(EyeshotLoader* loader, Mesh mesh)
	{
		return loader->Add("Mesh", mesh);
	}

	/// <summary>
	/// Each of these methods records one entity and keeps no other state, so calling one twice with
	/// the same entity stores it twice.
	/// </summary>
	internal unsafe static void AddBrep(EyeshotLoader* loader, Brep entity)
	{
		loader->Add("Brep", entity);
	}

	internal unsafe static void AddSurface(EyeshotLoader* loader, Surface entity)
	{
		loader->Add("Surface", entity);
	}

	internal unsafe static void AddPlanarSurface(EyeshotLoader* loader, PlanarSurface entity)
	{
		loader->Add("PlanarSurface", entity);
	}

	internal unsafe static void AddTabulatedSurface(EyeshotLoader* loader, TabulatedSurface entity)
	{
		loader->Add("TabulatedSurface", entity);
	}

	internal unsafe static void AddCircle(EyeshotLoader* loader, Circle entity)
	{
		loader->Add("Circle", entity);
	}

	internal unsafe static void AddArc(EyeshotLoader* loader, Arc entity)
	{
		loader->Add("Arc", entity);
	}

	internal unsafe static void AddEllipse(EyeshotLoader* loader, Ellipse entity)
	{
		loader->Add("Ellipse", entity);
	}

	internal unsafe static void AddEllipticalArc(EyeshotLoader* loader, EllipticalArc entity)
	{
		loader->Add("EllipticalArc", entity);
	}

	internal unsafe static void AddPoint(EyeshotLoader* loader, Point entity)
	{
		loader->Add("Point", entity);
	}

	internal unsafe static void AddText(EyeshotLoader* loader, Text entity)
	{
		loader->Add("Text", entity);
	}

	internal unsafe static void AddMultilineText(EyeshotLoader* loader, MultilineText entity)
	{
		loader->Add("MultilineText", entity);
	}

	internal unsafe static void AddLinearDim(EyeshotLoader* loader, LinearDim entity)
	{
		loader->Add("LinearDim", entity);
	}

	internal unsafe static void AddRegion(EyeshotLoader* loader, Region entity)
	{
		loader->Add("Region", entity);
	}

	internal unsafe static void AddBlockReference(EyeshotLoader* loader, fivCSharp.fivEyeshot.IEyeshotImportData form, BlockReference entity)
	{
		loader->Add("BlockReference", entity);
	}

	/// <summary>
	/// As with LinearPathEx, the Ex form gets its own kind name instead of being counted as a
	/// BlockReference.
	/// </summary>
	internal unsafe static void AddBlockReferenceEx(EyeshotLoader* loader, fivCSharp.fivEyeshot.IEyeshotImportData form, BlockReferenceEx entity)
	{
		loader->Add("BlockReferenceEx", entity);
	}
}
