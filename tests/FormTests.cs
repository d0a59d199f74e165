/*
 * Checks the options form, the curve selection filter and the grid row comparer on their own. The
 * form test walks the whole control tree to find the angle combo box and the pick-style radio
 * button, changes them as a user would, then reads the form's angle, connect style and EscFlag
 * back. The filter test builds a pipe, a cable tray and an elbow in a TestModel. The comparer test
 * needs no model, only a bare grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using WelviVio.LIB.HYControls;
using WelviVio.Revit;
using Xunit;

namespace PipeAutoConnect.Tests
{
    public class FormTests
    {
        /// <summary>
        /// Depth-first walk that yields each control followed by all of its descendants, because
        /// Controls lists only direct children and the combo box and radio buttons may sit inside
        /// nested containers.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }

        [Fact]
        public void Form_DefaultsToRightAngleAndWindowPick_AndAChangeClearsEscFlag()
        {
            using (TestModel model = new TestModel())
            {
                var form = model.Form;
                // Exact equality holds only while the default angle is produced as exactly Math.PI
                // / 2.
                Assert.Equal(Math.PI / 2, form.GetComboAngle());
                Assert.Equal(ConnectStyleEnum.框选, form.ConnectStyle);

                // The flag is set to true before each change, so the false read afterwards shows
                // that the change itself cleared it.
                form.EscFlag = true;
                // Single() throws if the form ever holds a second combo box, so that test step
                // depends on there being exactly one.
                ComboBox cmbAngle = AllControls(form).OfType<ComboBox>().Single();
                cmbAngle.SelectedIndex = cmbAngle.Items.IndexOf("45°");
                Assert.False(form.EscFlag);

                form.EscFlag = true;
                AllControls(form).OfType<RadioButton>().Single(r => r.Text == "单选").Checked = true;
                // Twelve decimal places of tolerance, because the 45° choice is turned into
                // radians and need not equal Math.PI / 4 bit for bit.
                Assert.Equal(Math.PI / 4, form.GetComboAngle(), 12);
                Assert.Equal(ConnectStyleEnum.单选, form.ConnectStyle);
                Assert.False(form.EscFlag);
            }
        }

        [Fact]
        public void SelectionFilter_AllowsOnlyTheFourCurveKinds()
        {
            using (TestModel model = new TestModel())
            {
                Pipe pipe = Pipe.Create(model.Doc, new XYZ(0, 0, 0), new XYZ(5, 0, 0), TestModel.Mm(100));
                Pipe pipeTwo = Pipe.Create(model.Doc, new XYZ(6, 1, 0), new XYZ(6, 5, 0), TestModel.Mm(100));
                CableTray tray = CableTray.Create(model.Doc, new XYZ(0, 5, 3), new XYZ(5, 5, 3), TestModel.Mm(200), TestModel.Mm(100));
                // The elbow joins the end connector of the first pipe to the start connector of
                // the second pipe. It is the fitting that the filter must reject.
                FamilyInstance elbow = model.Doc.Create.NewElbowFitting(
                    pipe.ConnectorManager.Connectors.Cast<Connector>().Last(),
                    pipeTwo.ConnectorManager.Connectors.Cast<Connector>().First());
                MepPipeSelectionFilter filter = new MepPipeSelectionFilter();

                Assert.True(filter.AllowElement(pipe));
                Assert.True(filter.AllowElement(tray));
                Assert.False(filter.AllowElement(elbow));
                Assert.False(filter.AllowElement(model.Live<Level>().First()));
            }
        }

        [Fact]
        public void RowIdComparer_SortsRowsByTheNumberInTheFirstCell()
        {
            using (DataGridView grid = new DataGridView())
            {
                grid.Columns.Add("Id", "Id");
                // Without this, the grid keeps a blank new row in Rows, and that row would be
                // sorted and counted with the four real ones.
                grid.AllowUserToAddRows = false;
                // Two numeric ids and two that cannot be read as numbers. Text order would put
                // "10" before "2", so the expected result shows that the sort is numeric.
                foreach (string text in new[] { "10", "2", "", "x" })
                {
                    grid.Rows.Add(text);
                }

                grid.Sort(new RowIdComparer());

                List<string> lstId = grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[0].Value)).ToList();
                // Read as numbers, the ids come last and ascending: 2, then 10.
                Assert.Equal(new[] { "2", "10" }, lstId.Skip(2));
                // The two unreadable ids come first. Their order among themselves is not fixed, so
                // they are sorted before the compare.
                Assert.Equal(new[] { "", "x" }, lstId.Take(2).OrderBy(s => s));
            }
        }
    }
}
