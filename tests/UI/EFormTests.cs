/*
 * Binds an EForm to a Wall object through member paths and checks the values in both directions.
 * Values appear in the controls, and edits in the controls land in the object and raise the
 * modified callback. After the object is changed directly, RefreshBindingData brings the new
 * values back into the controls. Paths can name a field, such as "title", or go through a nested
 * object to its property, such as "layer.Material".
 */
using System;
using System.Windows.Forms;
using NUnit.Framework;

using ZENTEFEN.PDM;
using ZENTEFEN.UI;
using ZENTEFEN.UI.Frontend;

namespace ZENTEFEN.Tests.UI
{
    /// <summary>
    /// An EForm shows the members of its binding object in E-controls and writes edited values back.
    /// </summary>
    [TestFixture]
    public class EFormTests
    {
        /// <summary>
        /// The field initializers supply the values that the controls are expected to show first.
        /// </summary>
        [Serializable]
        public class Wall : EObject
        {
            public string title = "Außenwand";
            public double thickness = 0.365;
            public bool bearing = true;
            public Layer layer = new Layer();
        }

        [Serializable]
        public class Layer : EObject
        {
            public string Material { get; set; } = "Ziegel";
        }

        [Test]
        public void EFormShowsTheBindingObjectAndWritesEditedValuesBack()
        {
            using (Form form = new Form())
            {
                Panel panel = new Panel { Dock = DockStyle.Fill };
                form.Controls.Add(panel);
                // The bound type is given when the form is created, the rows are added next, and
                // End closes the layout before any object is bound.
                EForm eform = new EForm(panel, "Wand", typeof(Wall));
                ETableLayout layout = eform.AddTableLayout(new ETableLayoutHints(
                    new EColHints(SizeType.AutoSize), new EColHints(SizeType.Percent, 100)));
                layout.AddRow();
                layout.AddLabel(null, "Bezeichnung", false);
                ETextBox tbTitle = layout.AddTextBox(null, "title");
                layout.AddRow();
                layout.AddLabel(null, "Dicke", false);
                EDecimalBox dbThickness = layout.AddDecimalBox(null, "thickness", new EDecimalFormat(0, 2, 0.01, 3));
                layout.AddRow();
                ECheckBox cbBearing = layout.AddCheckBox(ERenderHints.RestOfRowHints, "bearing", "tragend");
                layout.AddRow();
                layout.AddLabel(null, "Material", false);
                // The dotted path reaches the Material property of the wall's nested Layer.
                ETextBox tbMaterial = layout.AddTextBox(null, "layer.Material");
                eform.End();

                Wall wall = new Wall();
                int modified = 0;
                // The callback counts only calls for this wall that carry the tag passed here.
                eform.SetBindingObject(wall, "tag", (EObject o, ObjectModifiedArgs a) => { if (o == wall && (string)a.tag == "tag") modified++; }, true);
                form.Show();
                Application.DoEvents();

                Assert.AreEqual("Außenwand", tbTitle.TextBox.Text);
                Assert.AreEqual(0.365, dbThickness.GetDouble(), 1e-9);
                Assert.IsTrue(cbBearing.CheckBox.Checked);
                Assert.AreEqual("Ziegel", tbMaterial.TextBox.Text);
                // Binding and first display alone do not call the modified callback.
                Assert.AreEqual(0, modified);

                tbTitle.TextBox.Text = "Innenwand";
                dbThickness.SetDouble(0.24);
                cbBearing.CheckBox.Checked = false;
                tbMaterial.TextBox.Text = "Beton";

                Assert.AreEqual("Innenwand", wall.title);
                Assert.AreEqual(0.24, wall.thickness, 1e-9);
                Assert.IsFalse(wall.bearing);
                Assert.AreEqual("Beton", wall.layer.Material);
                // Four edits must produce at least four callbacks; more are allowed.
                Assert.GreaterOrEqual(modified, 4);

                // a changed object is shown again after RefreshBindingData
                wall.title = "Dach";
                // Setting a field directly does not update the controls, so RefreshBindingData is
                // needed to show the new value.
                eform.RefreshBindingData();
                Assert.AreEqual("Dach", tbTitle.TextBox.Text);
                form.Close();
            }
        }
    }
}
