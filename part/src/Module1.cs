/*
 * Chooses an Eyeshot file reader from a file name's extension, then walks a list of read entities
 * and hands each visible one to a routine matched to its exact runtime type. Most of these
 * routines take the unmanaged loader pointer, and a few also take the import form. A face's
 * polygon meshes are added the same way, after each takes the owning entity's color. Failures show
 * up as a null reader, a debug message, or a false result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Eyeshot;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

internal partial class Module1
{
	/// <summary>
	/// The extension is the text after the last '.', lowercased, so "Part.STEP" gives "step" and a
	/// ReadSTEP. A name with no dot is matched as a whole. An unrecognised extension returns null,
	/// so callers must check for it.
	/// </summary>
	internal unsafe static ReadFileAsync CreateReader(EyeshotLoader* loader, string fileName)
	{
		string[] parts = fileName.Split(new char[] {'.'});
		int count = parts.Length;
		string lastPart;
		if (count > 0)
		{
			lastPart = parts.GetValue(count - 1).ToString();
		}
		else
		{
			lastPart = null;
		}
		if (lastPart == null)
		{
			return null;
		}
		string extension = lastPart.ToLower();
		if (extension == "asc")
		{
			return new ReadASC(fileName);
		}
		if (extension == "jt")
		{
			return new ReadJT(fileName);
		}
		if (extension == "stl")
		{
			return new ReadSTL(fileName);
		}
		if (extension == "obj")
		{
			return new ReadOBJ(fileName);
		}
		if (extension == "las")
		{
			// LAS files are always opened as LAS version 1.2.
			return new ReadLAS(fileName, ReadFastPointCloudBase.formatType.LAS_v1_2);
		}
		if (extension == "3ds")
		{
			return new Read3DS(fileName);
		}
		// These four extensions all open the same G-code reader with the same arguments.
		if (extension == "nc" || extension == "ncc" || extension == "cnc" || extension == "tap")
		{
			return new ReadGCode(fileName, true);
		}
		if (extension == "pdf")
		{
			return new ReadPDF(fileName);
		}
		if (extension == "igs" || extension == "iges")
		{
			return new ReadIGES(fileName, false);
		}
		if (extension == "stp" || extension == "step")
		{
			return new ReadSTEP(fileName);
		}
		return null;
	}

	/// <summary>
	/// ColorMethod is copied along with Color, so the target applies the color in the same way as
	/// the source.
	/// </summary>
	internal static void CopyColor(Entity from, Entity to)
	{
		System.Drawing.Color color = from.Color;
		to.Color = color;
		to.ColorMethod = from.ColorMethod;
	}

	/// <summary>
	/// A null list does nothing, and hidden entities are skipped. Types are matched by exact
	/// equality with GetType, so a subclass of a listed type matches none of these branches and
	/// only reaches the debug message.
	/// </summary>
	internal unsafe static void AddEntities(EyeshotLoader* loader, fivCSharp.fivEyeshot.IEyeshotImportData form, EntityList entities)
	{
		if (entities != null)
		{
			IEnumerator<Entity> enumerator = entities.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					Entity entity = enumerator.Current;
					if (entity.Visible)
					{
						Type type = entity.GetType();
						if (type == typeof(Line))
						{
							AddLine(loader, entity as Line);
						}
						else if (type == typeof(Quad))
						{
							AddQuad(loader, entity as Quad);
						}
						else if (type == typeof(Curve))
						{
							AddCurve(loader, entity as Curve);
						}
						else if (type == typeof(Triangle))
						{
							AddTriangle(loader, entity as Triangle);
						}
						else if (type == typeof(LinearPath))
						{
							AddLinearPath(loader, entity as LinearPath);
						}
						else if (type == typeof(LinearPathEx))
						{
							AddLinearPathEx(loader, form, entity as LinearPathEx);
						}
						else if (type == typeof(CompositeCurve))
						{
							AddCompositeCurve(loader, form, entity as CompositeCurve);
						}
						else if (type == typeof(Mesh))
						{
							AddMesh(loader, entity as Mesh);
						}
						else if (type == typeof(Brep))
						{
							AddBrep(loader, entity as Brep);
						}
						else if (type == typeof(Surface))
						{
							AddSurface(loader, entity as Surface);
						}
						else if (type == typeof(PlanarSurface))
						{
							AddPlanarSurface(loader, entity as PlanarSurface);
						}
						else if (type == typeof(TabulatedSurface))
						{
							AddTabulatedSurface(loader, entity as TabulatedSurface);
						}
						else if (type == typeof(Circle))
						{
							AddCircle(loader, entity as Circle);
						}
						else if (type == typeof(Arc))
						{
							AddArc(loader, entity as Arc);
						}
						else if (type == typeof(Ellipse))
						{
							AddEllipse(loader, entity as Ellipse);
						}
						else if (type == typeof(EllipticalArc))
						{
							AddEllipticalArc(loader, entity as EllipticalArc);
						}
						else if (type == typeof(Point))
						{
							AddPoint(loader, entity as Point);
						}
						else if (type == typeof(Text))
						{
							AddText(loader, entity as Text);
						}
						else if (type == typeof(MultilineText))
						{
							AddMultilineText(loader, entity as MultilineText);
						}
						else if (type == typeof(LinearDim))
						{
							AddLinearDim(loader, entity as LinearDim);
						}
						else if (type == typeof(Region))
						{
							AddRegion(loader, entity as Region);
						}
						else if (type == typeof(BlockReference))
						{
							AddBlockReference(loader, form, entity as BlockReference);
						}
						else if (type == typeof(BlockReferenceEx))
						{
							AddBlockReferenceEx(loader, form, entity as BlockReferenceEx);
						}
						else
						{
							Debug.WriteLine(string.Concat("TODO: ", type.Name));
						}
					}
				}
			}
			finally
			{
				// Runs in finally, so the enumerator is disposed even when an Add routine throws
				// partway through the list.
				IDisposable disposable = enumerator;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
	}

	/// <summary>
	/// U1 marshals the result as a single byte for native callers.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AddFaceMeshes(EyeshotLoader* loader, Entity e, IFace face)
	{
		bool result = true;
		try
		{
			Mesh[] polygonMeshes = face.GetPolygonMeshes();
			for (int i = 0; i < polygonMeshes.Length; i++)
			{
				Mesh mesh = polygonMeshes[i];
				CopyColor(e, mesh);
				// Because && short-circuits, after the first failure the later meshes are
				// recolored but not added. For example, with three meshes where the second fails,
				// the third is skipped and the result is false.
				result = result && AddMesh(loader, mesh);
			}
		}
		catch (NullReferenceException)
		{
			result = false;
		}
		return result;
	}
}
