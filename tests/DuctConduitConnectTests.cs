/*
 * Ducts and conduits are drawn in a fresh TestModel, the transaction is started, and DealDuct or
 * DealConduit runs the command's joining step and returns its mark. The tests expect 0 when the
 * pair was joined and -1 when it was refused. The angle comes from the single ComboBox on
 * model.Form, which SetAngle changes before the transaction starts. The checks then look up
 * fittings by label, the elements each one joins, any new curves and where ends were moved to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using WelviVio.HVAC.PipeAutoConnect;
using WelviVio.HVAC.PipeAutoConnect.Utils;
using WelviVio.HVAC.RiserAutoConnectUtils;
using WelviVio.Revit;
using Xunit;
using static PipeAutoConnect.Tests.TestModel;

namespace PipeAutoConnect.Tests
{
    /// <summary>
    /// Ducts joined through DealAutoConnectDuct and conduits through DealAutoConnectConduit, inside
    /// Execute's transaction, as Execute calls them.
    /// </summary>
    public class DuctConduitConnectTests
    {
        /// <summary>
        /// Default duct section, Mm(400) and Mm(300), which is about 1.31 ft and 0.98 ft.
        /// </summary>
        private static readonly double W = TestModel.Mm(400), H = TestModel.Mm(300);

        /// <summary>
        /// A dW or dH of zero or less falls back to W or H, so a caller can override one size and
        /// keep the other by passing 0.
        /// </summary>
        private static Duct NewDuct(TestModel model, XYZ start, XYZ end, double dW = 0, double dH = 0) =>
            Duct.Create(model.Doc, start, end, dW > 0 ? dW : W, dH > 0 ? dH : H);

        private static Conduit NewConduit(TestModel model, XYZ start, XYZ end) =>
            Conduit.Create(model.Doc, start, end, TestModel.Mm(25));

        private static int DealDuct(TestModel model, params MEPCurve[] ducts)
        {
            int nMark;
            // The duct path receives the angle already read from the form, while the conduit path
            // below receives the form itself.
            new CmdPipeAutoConnect().DealAutoConnectDuct(ducts.ToList(), model.Form.GetComboAngle(), new HYDuctConnect(),
                model.Doc, out nMark);
            return nMark;
        }

        private static int DealConduit(TestModel model, params MEPCurve[] conduits)
        {
            // The command is reached by name through TestModel.CallCommand, and the mark is read
            // back from args[4], which starts as a boxed 0, so the int cast after the call holds.
            object[] args = { conduits.ToList(), model.Form, new HYConduitConnect(), model.Doc, 0 };
            TestModel.CallCommand("DealAutoConnectConduit", args);
            return (int)args[4];
        }

        private static void SetAngle(TestModel model, string strAngle)
        {
            // Single throws unless the form holds exactly one ComboBox; a string that is not among
            // its items gives IndexOf -1, which clears the selection instead of failing.
            ComboBox cmbAngle = model.Form.Controls.OfType<ComboBox>().Single();
            cmbAngle.SelectedIndex = cmbAngle.Items.IndexOf(strAngle);
        }

        #region 风管

        [Fact]
        public void Ducts_AtACorner_GetAnElbow()
        {
            using (TestModel model = new TestModel())
            {
                Duct ductOne = NewDuct(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                Duct ductTwo = NewDuct(model, new XYZ(5, 1, 10), new XYZ(5, 6, 10));
                model.Start();

                // Mark 0 means the command accepted the pair.
                Assert.Equal(0, DealDuct(model, ductOne, ductTwo));

                // Array equality, so unlike the tray corner test the order counts here: ductOne
                // comes first.
                Assert.Equal(new Element[] { ductOne, ductTwo }, Joined(model.Fittings("弯头").Single()));
                AssertAt(new XYZ(5, 0, 10), ductOne, 1);
                AssertAt(new XYZ(5, 0, 10), ductTwo, 0);
            }
        }

        [Fact]
        public void Ducts_BranchAtTheMiddleOfAMain_GetATeeOnTheSplitMain()
        {
            using (TestModel model = new TestModel())
            {
                Duct main = NewDuct(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                Duct branch = NewDuct(model, new XYZ(4, 1, 10), new XYZ(4, 6, 10));
                model.Start();

                Assert.Equal(0, DealDuct(model, main, branch));

                Duct mainRest = Other<Duct>(model, main, branch);
                List<Element> lstJoined = Joined(model.Fittings("三通").Single());
                // The two halves of the main may come in either order but must fill the first two
                // slots; the branch must be third.
                Assert.Equal(new HashSet<Element> { main, mainRest }, new HashSet<Element>(lstJoined.Take(2)));
                Assert.Same(branch, lstJoined[2]);
                AssertAt(new XYZ(4, 0, 10), main, 1);
                AssertAt(new XYZ(10, 0, 10), mainRest, 1);
                AssertAt(new XYZ(4, 0, 10), branch, 0);
            }
        }

        [Fact]
        public void Ducts_ParallelAndOffset_GetTwoElbowsAndALinkAtTheFormsAngle()
        {
            using (TestModel model = new TestModel())
            {
                Duct ductOne = NewDuct(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                // 2 ft to the side of ductOne and starting 1 ft past its end.
                Duct ductTwo = NewDuct(model, new XYZ(5, 2, 10), new XYZ(9, 2, 10));
                // Set before model.Start, so DealDuct reads 45° from the form.
                SetAngle(model, "45°");
                model.Start();

                Assert.Equal(0, DealDuct(model, ductOne, ductTwo));

                // 45°: the link climbs the 2 ft gap over 2 ft of run, so the second duct starts at x = 6
                Duct link = Other<Duct>(model, ductOne, ductTwo);
                AssertAt(new XYZ(6, 2, 10), ductTwo, 0);
                AssertAt(new XYZ(6, 2, 10), link, 0);
                AssertAt(new XYZ(4, 0, 10), link, 1);
                List<FamilyInstance> lstElbow = model.Fittings("弯头");
                // Exactly two elbows, each joining the link to one of the ducts.
                Assert.Equal(2, lstElbow.Count);
                Assert.Contains(lstElbow, elbow => new HashSet<Element>(Joined(elbow)).SetEquals(new Element[] { ductOne, link }));
                Assert.Contains(lstElbow, elbow => new HashSet<Element>(Joined(elbow)).SetEquals(new Element[] { ductTwo, link }));
            }
        }

        [Fact]
        public void Ducts_VerticalOnOneAxis_AreMergedWhenOfOneSize_AndGetATransitionWhenOneIsSmaller()
        {
            using (TestModel model = new TestModel())
            {
                Duct ductLow = NewDuct(model, new XYZ(0, 0, 0), new XYZ(0, 0, 5));
                // Same section, 3 ft above ductLow on the same axis.
                Duct ductHigh = NewDuct(model, new XYZ(0, 0, 8), new XYZ(0, 0, 12));
                Duct ductSmallLow = NewDuct(model, new XYZ(20, 0, 0), new XYZ(20, 0, 5));
                // Mm(200) square, smaller than W by H, so this pair gets a transition instead of a
                // merge.
                Duct ductSmall = NewDuct(model, new XYZ(20, 0, 8), new XYZ(20, 0, 12), TestModel.Mm(200), TestModel.Mm(200));
                model.Start();

                Assert.Equal(0, DealDuct(model, ductLow, ductHigh));
                Assert.Equal(0, DealDuct(model, ductSmallLow, ductSmall));

                // ductHigh is deleted in the merge, and ductLow now spans z 0 to 12.
                Assert.False(ductHigh.IsValidObject);
                AssertAt(new XYZ(0, 0, 0), ductLow, 0);
                AssertAt(new XYZ(0, 0, 12), ductLow, 1);
                Assert.Equal(new Element[] { ductSmallLow, ductSmall }, Joined(model.Fittings("过渡件").Single()));
            }
        }

        [Fact]
        public void Ducts_VerticalStandingApart_GetALinkAndTwoElbows()
        {
            using (TestModel model = new TestModel())
            {
                Duct ductOne = NewDuct(model, new XYZ(0, 0, 0), new XYZ(0, 0, 5));
                // Offset 5 ft in both x and y, and starting 3 ft above ductOne's top.
                Duct ductTwo = NewDuct(model, new XYZ(5, 5, 8), new XYZ(5, 5, 12));
                model.Start();

                Assert.Equal(0, DealDuct(model, ductOne, ductTwo));

                Duct link = Other<Duct>(model, ductOne, ductTwo);
                AssertAt(new XYZ(0, 0, 5), link, 0);
                // The link runs level at ductOne's top height, z = 5, diagonally in plan from (0,
                // 0) to (5, 5), and ductTwo is lengthened down from z = 8 to meet it.
                AssertAt(new XYZ(5, 5, 5), link, 1);
                AssertAt(new XYZ(5, 5, 5), ductTwo, 0);
                List<FamilyInstance> lstElbow = model.Fittings("弯头");
                Assert.Equal(2, lstElbow.Count);
                Assert.Contains(lstElbow, elbow => new HashSet<Element>(Joined(elbow)).SetEquals(new Element[] { ductOne, link }));
                Assert.Contains(lstElbow, elbow => new HashSet<Element>(Joined(elbow)).SetEquals(new Element[] { ductTwo, link }));
            }
        }

        [Fact]
        public void Ducts_AtTwoHeights_CrossingOverAMain_GetATeeALinkAndAnElbow()
        {
            // NewSomeConnect and the inclined tee decline the skew pair; ConnectMepTeeFittingForAngle joins it
            using (TestModel model = new TestModel())
            {
                Duct main = NewDuct(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                // 3 ft above the main, crossing over its middle at x = 5 and stopping 1 ft short
                // of it in plan.
                Duct branch = NewDuct(model, new XYZ(5, 1, 13), new XYZ(5, 6, 13));
                model.Start();

                Assert.Equal(0, DealDuct(model, main, branch));

                List<Duct> lstNew = model.Live<Duct>().Where(duct => duct.Id != main.Id && duct.Id != branch.Id).ToList();
                Assert.Equal(2, lstNew.Count);
                // The link is told apart from the main's cut piece by
                // RiserAutoConnectUtil.IsRiserMepCurve; Single fails if both or neither of them
                // qualify.
                Duct link = lstNew.Single(RiserAutoConnectUtil.IsRiserMepCurve);
                Duct mainRest = lstNew.Single(duct => duct != link);
                Assert.Equal(new HashSet<Element> { main, mainRest, link }, new HashSet<Element>(Joined(model.Fittings("三通").Single())));
                Assert.Equal(new HashSet<Element> { branch, link }, new HashSet<Element>(Joined(model.Fittings("弯头").Single())));
                AssertAt(new XYZ(5, 0, 13), branch, 0);
            }
        }

        [Fact]
        public void Ducts_AtTwoHeights_ThatPassNoNearestPoint_GiveMinusOneAndChangeNothing()
        {
            // Neither duct passes the point nearest the other: no tee can split one of them
            using (TestModel model = new TestModel())
            {
                Duct ductOne = NewDuct(model, new XYZ(0, 0, 3), new XYZ(5, 0, 3), W, TestModel.Mm(200));
                // The point of ductOne's line nearest ductTwo's line is (10, 0, 3), beyond its x
                // range of 0 to 5, and the point of ductTwo's line nearest ductOne's is (10, 0,
                // 9), beyond its y range of 5 to 9.
                Duct ductTwo = NewDuct(model, new XYZ(10, 5, 9), new XYZ(10, 9, 9), W, TestModel.Mm(200));
                model.Start();

                Assert.Equal(-1, DealDuct(model, ductOne, ductTwo));
                // This test rolls the transaction back itself before checking, so the checks below
                // read the model after that rollback.
                model.Trans.RollBack();

                Assert.Equal(new[] { ductOne, ductTwo }, model.Live<Duct>());
                Assert.Empty(model.Fittings());
                AssertAt(new XYZ(5, 0, 3), ductOne, 1);
                AssertAt(new XYZ(10, 5, 9), ductTwo, 0);
            }
        }

        [Fact]
        public void Ducts_ParallelAndDrawnOppositeWays_WhoseEndsOverlap_GetATransition()
        {
            // The end outlines overlap in part, whichever way each duct was drawn
            using (TestModel model = new TestModel())
            {
                Duct ductOne = NewDuct(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                // Drawn toward x = 5, so its end 1 faces ductOne's end at x = 4; the centre lines
                // are 0.5 ft apart, less than either W (≈ 1.31 ft) or H (≈ 0.98 ft), so the end
                // outlines overlap.
                Duct ductTwo = NewDuct(model, new XYZ(9, 0.5, 10), new XYZ(5, 0.5, 10));
                model.Start();

                Assert.Equal(0, DealDuct(model, ductOne, ductTwo));

                Assert.Equal(new HashSet<Element> { ductOne, ductTwo }, new HashSet<Element>(Joined(model.Fittings("过渡件").Single())));
                Assert.Empty(model.Fittings("弯头"));
            }
        }

        #endregion

        #region 线管

        [Fact]
        public void Conduits_AtACorner_GetAnElbow()
        {
            using (TestModel model = new TestModel())
            {
                Conduit conduitOne = NewConduit(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                // Same geometry as the duct corner test, here on conduits.
                Conduit conduitTwo = NewConduit(model, new XYZ(5, 1, 10), new XYZ(5, 6, 10));
                model.Start();

                // DealConduit passes the form itself, and here SetAngle has not changed its angle.
                Assert.Equal(0, DealConduit(model, conduitOne, conduitTwo));

                Assert.Equal(new Element[] { conduitOne, conduitTwo }, Joined(model.Fittings("弯头").Single()));
                AssertAt(new XYZ(5, 0, 10), conduitOne, 1);
                AssertAt(new XYZ(5, 0, 10), conduitTwo, 0);
            }
        }

        [Fact]
        public void Conduits_AtTwoHeights_CrossingOverAMain_GetATeeALinkAndAnElbow()
        {
            using (TestModel model = new TestModel())
            {
                Conduit main = NewConduit(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                Conduit branch = NewConduit(model, new XYZ(5, 1, 13), new XYZ(5, 6, 13));
                model.Start();

                Assert.Equal(0, DealConduit(model, main, branch));

                List<Conduit> lstNew = model.Live<Conduit>().Where(c => c.Id != main.Id && c.Id != branch.Id).ToList();
                // Found as in the duct test: the riser among the two new conduits is the link.
                Conduit link = lstNew.Single(RiserAutoConnectUtil.IsRiserMepCurve);
                Conduit mainRest = lstNew.Single(c => c != link);
                Assert.Equal(new HashSet<Element> { main, mainRest, link }, new HashSet<Element>(Joined(model.Fittings("三通").Single())));
                Assert.Equal(new HashSet<Element> { branch, link }, new HashSet<Element>(Joined(model.Fittings("弯头").Single())));
                AssertAt(new XYZ(5, 0, 13), branch, 0);
            }
        }

        [Fact]
        public void Conduits_ThatCannotBeJoined_GiveMinusOneAndChangeNothing()
        {
            // Parallel at 30°: the link would run 3.5 ft along a 1 ft conduit
            using (TestModel model = new TestModel())
            {
                Conduit conduitOne = NewConduit(model, new XYZ(0, 0, 10), new XYZ(1, 0, 10));
                Conduit conduitTwo = NewConduit(model, new XYZ(1.5, 2, 10), new XYZ(2.5, 2, 10));
                SetAngle(model, "30°");
                model.Start();

                // No rollback follows, so the -1 path itself must leave both conduits where they
                // were drawn and add no fitting.
                Assert.Equal(-1, DealConduit(model, conduitOne, conduitTwo));

                Assert.Equal(2, model.Live<Conduit>().Count);
                Assert.Empty(model.Fittings());
                AssertAt(new XYZ(1, 0, 10), conduitOne, 1);
                AssertAt(new XYZ(1.5, 2, 10), conduitTwo, 0);
            }
        }

        #endregion
    }
}
