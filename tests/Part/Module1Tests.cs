using System.Linq;
using NUnit.Framework;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using Eyeshot;

#pragma warning disable CS8500 // &loader: the loader holds managed lists

namespace ZENTEFEN.Tests.Part
{
    /// <summary>
    /// Module1 picks the Eyeshot reader by file extension and hands the imported entities to the loader.
    /// </summary>
    [TestFixture]
    public class Module1Tests
    {
        [Test]
        public unsafe void CreateReaderPicksTheReaderByExtension()
        {
            // Each name is paired with the reader type at the same index in types. NC, NCC, CNC
            // and TAP all map to ReadGCode. "my.part.STEP" shows that only the last extension
            // counts and that case is ignored.
            string[] names = { "a.asc", "a.jt", "a.stl", "a.obj", "a.las", "a.3ds", "a.nc", "a.ncc", "a.cnc", "a.tap",
                "a.pdf", "a.igs", "a.iges", "a.stp", "my.part.STEP" };
            System.Type[] types = { typeof(ReadASC), typeof(ReadJT), typeof(ReadSTL), typeof(ReadOBJ), typeof(ReadLAS),
                typeof(Read3DS), typeof(ReadGCode), typeof(ReadGCode), typeof(ReadGCode), typeof(ReadGCode),
                typeof(ReadPDF), typeof(ReadIGES), typeof(ReadIGES), typeof(ReadSTEP), typeof(ReadSTEP) };

            Assert.AreEqual(types, names.Select(n => Module1.CreateReader(null, n).GetType()).ToArray());
            // An extension with no reader gives null rather than an exception.
            Assert.IsNull(Module1.CreateReader(null, "a.dwg"));
        }

        [Test]
        public unsafe void AddEntitiesHandsEveryVisibleEntityToItsAddFunction()
        {
            // One entity of each kind the loader tells apart, in the order expected in
            // loader.Kinds.
            Entity[] visible = { new Line(), new Quad(), new Curve(), new Triangle(), new LinearPath(), new LinearPathEx(),
                new CompositeCurve(), new Mesh(), new Brep(), new Surface(), new PlanarSurface(), new TabulatedSurface(),
                new Circle(), new Arc(), new Ellipse(), new EllipticalArc(), new Point(), new Text(), new MultilineText(),
                new LinearDim(), new Region(), new BlockReference(), new BlockReferenceEx() };
            EntityList entities = new EntityList();
            entities.AddRange(visible);
            // An invisible line is inserted at index 1. Because the expected lists hold only the
            // visible entities, it must be skipped.
            entities.Insert(1, new Line { Visible = false });
            EyeshotLoader loader = new EyeshotLoader();

            Module1.AddEntities(&loader, null, entities);

            // each AddX records its own kind, so the kinds name the functions that were called
            Assert.AreEqual(visible.Select(e => e.GetType().Name), loader.Kinds);
            // The loader also got the very same entity objects, in order.
            Assert.AreEqual(visible, loader.Entities);
        }
    }
}
