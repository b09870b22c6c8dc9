/*
 * Exercises the object model framework on a small wall-and-layers graph. The graph has a shared
 * reference (inner points at the first layer), an enum, a dictionary and an untyped tag. The tests
 * cover deep copy versus deep clone, undo and redo of update, insert and delete steps, and round
 * trips through the wrapped binary file format, the XML serializer and the generic XML formatter.
 * Each round trip also checks that a foreign type put into tag is refused on reading. The last
 * test checks formula rows of CalcSize under German number formatting.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NUnit.Framework;

using ZENTEFEN.PDM;
using ZENTEFEN.PDM.XmlFormatter;
using ZENTEFEN.UI.Frontend;
using ZENTEFEN.UI.Tools;

namespace ZENTEFEN.Tests.Framework
{
    /// <summary>
    /// A minimal EObject with a name passed to the base constructor and one number.
    /// </summary>
    [Serializable]
    public class TestLayer : EObject
    {
        public double thickness;
        public TestLayer() { }
        public TestLayer(string name, double thickness) : base(name) { this.thickness = thickness; }
    }

    /// <summary>
    /// layers owns the layers, and inner points at one of them, so the tests can check that a
    /// shared reference stays shared after copying or reading. tag is typed object so a test can
    /// put a type into it that the readers refuse.
    /// </summary>
    [Serializable]
    public class TestWall : EObject
    {
        public EList<TestLayer> layers = new EList<TestLayer>("layers");
        public TestLayer inner;
        public DayOfWeek day;
        public Dictionary<string, int> counts = new Dictionary<string, int>();
        public object tag;
    }

    [TestFixture]
    public class PdmTests
    {
        class TestApplication : ZENTEFENApplicationBase
        {
        }

        /// <summary>
        /// Every test builds a fresh copy of the same graph: the layers "Putz" 15 and "Ziegel" 240,
        /// inner set to the first layer, day Friday, and counts holding a = 1.
        /// </summary>
        static TestWall NewWall()
        {
            TestWall wall = new TestWall { name = "Wand", day = DayOfWeek.Friday };
            wall.layers.Add(new TestLayer("Putz", 15));
            wall.layers.Add(new TestLayer("Ziegel", 240));
            wall.inner = wall.layers[0];
            wall.counts["a"] = 1;
            return wall;
        }

        /// <summary>
        /// DeepCopy gives every object a new id, while DeepClone keeps the ids. In the copy, inner
        /// must still be the same object as layers[0].
        /// </summary>
        [Test]
        public void DeepCopyGivesNewIdsAndKeepsSharedReferencesShared()
        {
            TestWall wall = NewWall();
            TestWall copy = (TestWall)wall.DeepCopy();
            TestWall clone = (TestWall)wall.DeepClone();

            Assert.AreNotSame(wall.layers, copy.layers);
            Assert.AreNotSame(wall.layers[0], copy.layers[0]);
            Assert.AreSame(copy.layers[0], copy.inner);
            Assert.AreEqual(240, copy.layers[1].thickness);
            Assert.AreNotEqual(wall.id, copy.id);
            Assert.AreNotEqual(wall.layers[1].id, copy.layers[1].id);
            Assert.AreEqual(wall.id, clone.id);
            Assert.AreEqual(wall.layers[1].id, clone.layers[1].id);
            // Changing the copy's dictionary must leave the original's value at 1, so the
            // dictionary is copied, not shared.
            copy.counts["a"] = 2;
            Assert.AreEqual(1, wall.counts["a"]);
        }

        /// <summary>
        /// Each change is wrapped in AddToUndoBefore, then the change itself, then AddToUndoAfter.
        /// Undo reverses the steps newest first: the deletion, then the insert, then the update.
        /// Redo replays them in the original order.
        /// </summary>
        [Test]
        public void UndoAndRedoOfChangeInsertAndDelete()
        {
            EProjectData projectData = new EProjectData();
            TestWall wall = NewWall();
            EList<TestLayer> layers = wall.layers;
            TestLayer ziegel = layers[1];

            projectData.AddToUndoBefore(EUndoAction.IS_UPDATED, layers, ziegel);
            ziegel.thickness = 300;
            projectData.AddToUndoAfter();

            TestLayer eps = new TestLayer("EPS", 120);
            projectData.AddToUndoBefore(EUndoAction.IS_INSERTED, layers, eps);
            layers.Add(eps);
            projectData.AddToUndoAfter();

            projectData.AddToUndoBefore(EUndoAction.IS_DELETED, layers, layers[0]);
            layers.RemoveAt(0);
            projectData.AddToUndoAfter();
            // Three before/after pairs give three undo steps.
            Assert.AreEqual(3, projectData.CountExistingUndos());

            projectData.Undo();
            Assert.AreEqual("Putz", layers[0].name);
            projectData.Undo();
            Assert.AreEqual(2, layers.Count);
            projectData.Undo();
            Assert.AreEqual(240, layers[1].thickness);
            Assert.IsFalse(projectData.UndoExists());

            projectData.Redo();
            Assert.AreEqual(300, layers[1].thickness);
            projectData.Redo();
            Assert.AreEqual("EPS", layers[2].name);
            projectData.Redo();
            // After all three redos the first layer is gone again, leaving Ziegel and EPS in that
            // order.
            Assert.AreEqual(new[] { "Ziegel", "EPS" }, new[] { layers[0].name, layers[1].name });
            Assert.IsFalse(projectData.RedoExists());
        }

        [Test]
        public void WrappedEObjectIsWrittenToAFileAndReadBack()
        {
            string file = Path.GetTempFileName();
            // The application instance is reset before a named test application is created, and
            // reset again in finally, so the instance does not carry over into other tests.
            ZENTEFENApplicationBase.ResetInstanceBase();
            new TestApplication { ApplicationName = "DBApp" };
            try
            {
                ESerializeContext.SerializeWrappedEObject(NewWall(), file);
                // The first read passes a DeepCopyContext; the shared reference must survive it.
                TestWall read = (TestWall)ESerializeContext.DeserializeWrappedEObject(file, new DeepCopyContext());
                Assert.AreEqual("Wand", read.name);
                Assert.AreEqual(2, read.layers.Count);
                Assert.AreEqual(240, read.layers[1].thickness);
                Assert.AreSame(read.layers[0], read.inner);

                // a file that holds a type which the program's files never hold is refused
                TestWall foreign = NewWall();
                // ArrayList is not on the binder's list of framework types and comes from no
                // assembly built on the framework, so reading the file fails. The failure reaches
                // the test as EBaseException.
                foreign.tag = new System.Collections.ArrayList();
                ESerializeContext.SerializeWrappedEObject(foreign, file);
                Assert.Throws<EBaseException>(() => ESerializeContext.DeserializeWrappedEObject(file, null));
            }
            finally
            {
                ZENTEFENApplicationBase.ResetInstanceBase();
                File.Delete(file);
            }
        }

        /// <summary>
        /// Same graph through the XML serializer. The enum value, the dictionary entry and the
        /// shared inner reference must all come back.
        /// </summary>
        [Test]
        public void XmlSerializerWritesAnObjectGraphAndReadsItBack()
        {
            string file = Path.GetTempFileName();
            try
            {
                XMLSerializer.SerializeFile(file, NewWall());
                TestWall read = (TestWall)XMLSerializer.DeserializeFile(file);
                Assert.AreEqual("Wand", read.name);
                Assert.AreEqual(DayOfWeek.Friday, read.day);
                Assert.AreEqual(15, read.layers[0].thickness);
                Assert.AreEqual("Ziegel", read.layers[1].name);
                Assert.AreSame(read.layers[0], read.inner);
                Assert.AreEqual(1, read.counts["a"]);

                TestWall foreign = NewWall();
                foreign.tag = new System.Collections.ArrayList();
                XMLSerializer.SerializeFile(file, foreign);
                Assert.Throws<EBaseException>(() => XMLSerializer.DeserializeFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Test]
        public void XmlFormatterWritesAnObjectGraphAndReadsItBack()
        {
            // The test assembly is registered with the formatter before TestWall is written.
            XmlFormatterGenerics.RegisterAssembly(typeof(TestWall).Assembly);
            XmlFormatterGenerics formatter = new XmlFormatterGenerics(true);
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, NewWall());
            // The bytes are read from a new stream, which starts at position 0; the writing stream
            // is left at its end.
            TestWall read = (TestWall)formatter.Deserialize(new MemoryStream(stream.ToArray()));
            Assert.AreEqual("Wand", read.name);
            Assert.AreEqual(240, read.layers[1].thickness);
            Assert.AreEqual(1, read.counts["a"]);

            // a type that the program's files never hold is not resolved
            TestWall foreign = NewWall();
            foreign.tag = new System.Collections.ArrayList();
            stream = new MemoryStream();
            formatter.Serialize(stream, foreign);
            // A fresh formatter reads the stream with the foreign tag and throws
            // SerializationException itself rather than a wrapped exception.
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => new XmlFormatterGenerics(true).Deserialize(new MemoryStream(stream.ToArray())));
        }

        [Test]
        public void CalcSizeSumsItsFormulaRows()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE makes the comma the decimal separator that the formulas below use. The
            // previous culture is restored in finally.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                CalcSize area = new CalcSize<EObject>();
                // Rows add up: 3 × 2.5 = 7.5, and −(1 + 0.01) × 2 = −2.02, so the result is 5.48.
                area.AddRow("3 * 2,5", "Wand");
                area.AddRow("-(1 + 0,01) * 2", "Fenster");
                Assert.IsTrue(area.CalculateSafe());
                Assert.AreEqual(5.48, area.result, 1e-9);

                area.AddRow("2 *", "falsch");
                // An incomplete formula makes CalculateSafe return false and leaves result at the
                // last good value, 5.48.
                Assert.IsFalse(area.CalculateSafe());
                Assert.AreEqual(5.48, area.result, 1e-9);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
