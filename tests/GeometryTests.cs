/*
 * Drives single geometric steps of the connect command rather than the whole run.
 * GetIntersectResult, DealTwoGroups and ClearExistingFittings are reached by reflection through
 * TestModel.CallCommand. SelectConnectTypeZAxis and GetPlanarFace are called directly, as are
 * HYDuctConnect.SplitMepAtPoint and HYLine. Most tests lay out their elements first and call
 * model.Start() before the step, so the step edits the model inside the open transaction that
 * Dispose later rolls back.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using HYCodeBase.TopologySuite;
using WelviVio.HVAC.PipeAutoConnect;
using WelviVio.Revit;
using Xunit;

namespace PipeAutoConnect.Tests
{
    /// <summary>
    /// Geometry helpers, the curve split and the outline relation, through the command's steps.
    /// </summary>
    public class GeometryTests
    {
        /// <summary>
        /// 100 mm turned into feet, the model's length unit: 100 / 304.8 ≈ 0.328.
        /// </summary>
        private static readonly double Dia = TestModel.Mm(100);

        /// <summary>
        /// Every pipe from this helper is horizontal at z = 10, so all of them lie in one plane.
        /// </summary>
        private static Pipe NewPipe(TestModel model, double x0, double y0, double x1, double y1) =>
            Pipe.Create(model.Doc, new XYZ(x0, y0, 10), new XYZ(x1, y1, 10), Dia);

        /// <summary>
        /// Treats a connector's Id as the index of the curve end it sits on, 0 for the start and 1
        /// for the end, as every test here uses it.
        /// </summary>
        private static Connector End(MEPCurve mep, int nEnd) =>
            mep.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Id == nEnd);

        private static XYZ EndPoint(MEPCurve mep, int nEnd) => (mep.Location as LocationCurve).Curve.GetEndPoint(nEnd);

        [Fact]
        public void GetIntersectResult_CrossingRunsAreOneJunction_ParallelPairsAreGroups()
        {
            using (TestModel model = new TestModel())
            {
                // The four runs all point at (5, 0): two along x stop at x = 4 and x = 6, and two
                // along y stop at y = -1 and y = 1. The expected false marks this as one junction,
                // not groups.
                List<Element> lstCross = new List<Element>
                {
                    NewPipe(model, 0, 0, 4, 0), NewPipe(model, 6, 0, 10, 0),
                    NewPipe(model, 5, -5, 5, -1), NewPipe(model, 5, 1, 5, 5)
                };
                // Two pairs of parallel runs, 3 ft apart within each pair. The expected true marks
                // this as a layout of groups.
                List<Element> lstParallel = new List<Element>
                {
                    NewPipe(model, 0, 20, 10, 20), NewPipe(model, 0, 23, 10, 23),
                    NewPipe(model, 0, 30, 10, 30), NewPipe(model, 0, 33, 10, 33)
                };

                Assert.False((bool)TestModel.CallCommand("GetIntersectResult", model.Doc, lstCross));
                Assert.True((bool)TestModel.CallCommand("GetIntersectResult", model.Doc, lstParallel));
            }
        }

        [Fact]
        public void DealTwoGroups_PairsFacingPipes_AndRefusesAnOddCount()
        {
            using (TestModel model = new TestModel())
            {
                // Row A spans x 0..10 and row B spans x 15..25, each at y = 0 and y = 3. A1 faces
                // B1, and A2 faces B2.
                Pipe pipeA1 = NewPipe(model, 0, 0, 10, 0), pipeA2 = NewPipe(model, 0, 3, 10, 3);
                Pipe pipeB1 = NewPipe(model, 15, 0, 25, 0), pipeB2 = NewPipe(model, 15, 3, 25, 3);
                model.Start();
                // The pipes go in shuffled. The step's output lists are read from args[2] and
                // args[3] after the call, and reflection copies ref parameters back into that
                // array.
                object[] args =
                {
                    model.Doc, new List<Element> { pipeA2, pipeB1, pipeA1, pipeB2 }, new List<Element>(), new List<Element>()
                };
                Assert.True((bool)TestModel.CallCommand("DealTwoGroups", args));
                List<Element> group1 = (List<Element>)args[2], group2 = (List<Element>)args[3];
                // The groups come back ordered so that group1[i] and group2[i] are a facing pair:
                // A1 with B1, then A2 with B2.
                Assert.Equal(new Element[] { pipeA1, pipeA2 }, group1);
                Assert.Equal(new Element[] { pipeB1, pipeB2 }, group2);

                // A fifth pipe leaves an odd count that cannot be split into pairs.
                List<Element> lstFive = new List<Element> { pipeA1, pipeA2, pipeB1, pipeB2, NewPipe(model, 0, 6, 10, 6) };
                object[] argsFive = { model.Doc, lstFive, new List<Element>(), new List<Element>() };
                // Starts as true, so the false asserted later can only come from the call's
                // result.
                bool bResult = true;
                List<string> lstTexts = TestModel.AnswerMessages(
                    () => bResult = (bool)TestModel.CallCommand("DealTwoGroups", argsFive));
                Assert.False(bResult);
                // Exactly one message box is expected to be shown and then answered with OK.
                Assert.Single(lstTexts);
            }
        }

        [Fact]
        public void ClearExistingFittings_DeletesOnlyTheElbowBetweenThePickedPipes()
        {
            using (TestModel model = new TestModel())
            {
                // pipeA runs x 0..10 and turns up into pipeB at the corner (10, 0). pipeC runs up
                // into pipeA's start at (0, 0) through a second elbow.
                Pipe pipeA = NewPipe(model, 0, 0, 10, 0), pipeB = NewPipe(model, 10, 0, 10, 10);
                Pipe pipeC = NewPipe(model, 0, -10, 0, 0);
                FamilyInstance elbowCorner = model.Doc.Create.NewElbowFitting(End(pipeA, 1), End(pipeB, 0));
                FamilyInstance elbowOther = model.Doc.Create.NewElbowFitting(End(pipeC, 1), End(pipeA, 0));
                model.Start();

                // The picked points (9, 0) and (10, 1) lie near the corner ends of the two pipes.
                // Only the elbow joining those ends goes; the elbow at pipeA's other end and every
                // pipe stay.
                TestModel.CallCommand("ClearExistingFittings", new List<HYPiping<MEPCurve>>
                {
                    new HYPiping<MEPCurve>(pipeA, new XYZ(9, 0, 10)), new HYPiping<MEPCurve>(pipeB, new XYZ(10, 1, 10))
                });

                Assert.False(elbowCorner.IsValidObject);
                Assert.Equal(new[] { elbowOther }, model.Fittings());
                Assert.False(End(pipeA, 1).IsConnected);
                Assert.True(End(pipeA, 0).IsConnected);
                Assert.Equal(3, model.Live<Pipe>().Count);
            }
        }

        [Fact]
        public void SelectConnectTypeZAxis_GivesTheRelationOfTheEndOutlines()
        {
            using (TestModel model = new TestModel())
            {
                // Rectangular 400 × 300 mm ducts and a square 200 mm duct, all vertical, so their
                // end outlines are compared in plan.
                double dW = TestModel.Mm(400), dH = TestModel.Mm(300), dSmall = TestModel.Mm(200);
                Duct ductLow = Duct.Create(model.Doc, new XYZ(0, 0, 0), new XYZ(0, 0, 5), dW, dH);
                Duct ductSame = Duct.Create(model.Doc, new XYZ(0, 0, 8), new XYZ(0, 0, 12), dW, dH);
                Duct ductSmall = Duct.Create(model.Doc, new XYZ(0, 0, 8), new XYZ(0, 0, 12), dSmall, dSmall);
                Duct ductApart = Duct.Create(model.Doc, new XYZ(5, 5, 8), new XYZ(5, 5, 12), dW, dH);
                model.Start();

                // Each comparison uses the planar faces of the two ducts together with the ducts
                // themselves.
                TopologyRelateKindEnum Relate(Duct ductOne, Duct ductTwo) => CmdPipeAutoConnect.SelectConnectTypeZAxis(
                    CmdPipeAutoConnect.GetPlanarFace(ductOne), CmdPipeAutoConnect.GetPlanarFace(ductTwo), model.Doc,
                    ductOne, ductTwo);

                // Equal outlines on one axis are expected to be Relateless.
                Assert.Equal(TopologyRelateKindEnum.Relateless, Relate(ductLow, ductSame));
                // The smaller outline sits inside the larger one, and the result is Contains in
                // both argument orders.
                Assert.Equal(TopologyRelateKindEnum.Contains, Relate(ductLow, ductSmall));
                Assert.Equal(TopologyRelateKindEnum.Contains, Relate(ductSmall, ductLow));
                // ductApart stands 5 ft off in both x and y, so the outlines do not meet.
                Assert.Equal(TopologyRelateKindEnum.Disjoint, Relate(ductLow, ductApart));
            }
        }

        [Fact]
        public void SplitMepAtPoint_KeepsTheFarNeighbourOnTheNewPiece_AndRefusesAnEndPoint()
        {
            using (TestModel model = new TestModel())
            {
                // The pipe runs x 0..10 and has elbows at both ends, so the test can see which
                // piece keeps which neighbour after a split.
                Pipe pipe = NewPipe(model, 0, 0, 10, 0);
                Pipe pipeStart = NewPipe(model, 0, -5, 0, 0), pipeEnd = NewPipe(model, 10, 0, 10, 5);
                FamilyInstance elbowStart = model.Doc.Create.NewElbowFitting(End(pipeStart, 1), End(pipe, 0));
                FamilyInstance elbowEnd = model.Doc.Create.NewElbowFitting(End(pipe, 1), End(pipeEnd, 0));
                model.Start();
                List<Connector> lstCons = new List<Connector>();
                MEPCurve mepOne = null, mepTwo = null;

                // A point on the pipe's end cannot split it. The step returns false and leaves
                // lstCons, the pipe count and the pipe's end as they were.
                Assert.False(HYDuctConnect.SplitMepAtPoint(pipe, new XYZ(10, 0, 10), lstCons, ref mepOne, ref mepTwo));
                Assert.Empty(lstCons);
                Assert.Equal(3, model.Live<Pipe>().Count);
                Assert.True(EndPoint(pipe, 1).IsAlmostEqualTo(new XYZ(10, 0, 10)));

                XYZ ptSplit = new XYZ(4, 0, 10);
                // Splitting at x = 4 leaves the original pipe as mepTwo on 0..4 and makes mepOne,
                // the new piece on 4..10, which takes over the far elbow.
                Assert.True(HYDuctConnect.SplitMepAtPoint(pipe, ptSplit, lstCons, ref mepOne, ref mepTwo));
                Assert.Same(pipe, mepTwo);
                Assert.Equal(2, lstCons.Count);
                Assert.All(lstCons, c => Assert.True(c.Origin.IsAlmostEqualTo(ptSplit)));
                // The two connectors at the cut are listed with the original pipe's first and the
                // new piece's second.
                Assert.Equal(new[] { pipe.Id, mepOne.Id }, lstCons.Select(c => c.Owner.Id));
                Assert.True(EndPoint(pipe, 0).IsAlmostEqualTo(new XYZ(0, 0, 10)));
                Assert.True(EndPoint(mepOne, 1).IsAlmostEqualTo(new XYZ(10, 0, 10)));
                Assert.True(End(mepOne, 1).IsConnectedTo(elbowEnd.MEPModel.ConnectorManager.Lookup(1)));
                Assert.True(End(pipe, 0).IsConnectedTo(elbowStart.MEPModel.ConnectorManager.Lookup(2)));
            }
        }

        [Fact]
        public void HYLine_BoundLineMissesWhatOnlyItsExtensionMeets()
        {
            // Bound segment x 0..4 and a crossing segment at x = 5, so the two meet only on the
            // segment's extension.
            HYLine hyLine = new HYLine(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(4, 0, 0)));
            Line lineCross = Line.CreateBound(new XYZ(5, -1, 0), new XYZ(5, 1, 0));

            Assert.Null(hyLine.IntersectionPoint(lineCross));
            // The overload with a second argument returns the meeting point (5, 0, 0) on the
            // extension.
            Assert.True(new XYZ(5, 0, 0).IsAlmostEqualTo(hyLine.IntersectionPoint(lineCross, 0.001)));
            Assert.True(hyLine.IsPointOnLine(new XYZ(4, 0, 0)));
            Assert.False(hyLine.IsPointOnLine(new XYZ(5, 0, 0)));
            Assert.True(hyLine.IsPointOnLineExtension(new XYZ(4, 0, 0)));

            // Once unbound, the plain call also finds (5, 0, 0).
            hyLine.MakeUnBound();
            Assert.True(new XYZ(5, 0, 0).IsAlmostEqualTo(hyLine.IntersectionPoint(lineCross)));
        }
    }
}
