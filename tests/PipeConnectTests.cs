/*
 * Runs DealAutoConnectPipe end to end on small pipe layouts and checks what it leaves. Each test
 * records which fittings appear, picked out by the family name of the elbow, tee, cross or
 * transition. It also records which curves each fitting joins, in port order, and where pipe ends
 * land. Deal calls the command with the form at its defaults and a fresh HYPipeConnect, and
 * returns the mark. The mark is 0 wherever a join is made and -1 for the layout with no way to
 * join. Pipes are built before model.Start(), so the command works inside the open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using WelviVio.HVAC.PipeAutoConnect;
using WelviVio.HVAC.RiserAutoConnectUtils;
using WelviVio.Revit;
using Xunit;
using static PipeAutoConnect.Tests.TestModel;

namespace PipeAutoConnect.Tests
{
    /// <summary>
    /// Pipes joined as Execute joins them: DealAutoConnectPipe runs the riser utility first and
    /// HYPipeConnect.NewSomeConnect after it, inside Execute's transaction.
    /// </summary>
    public class PipeConnectTests
    {
        /// <summary>
        /// Diameter is given in millimetres, 100 by default, and converted to feet.
        /// </summary>
        private static Pipe NewPipe(TestModel model, XYZ start, XYZ end, double dMm = 100)
        {
            return Pipe.Create(model.Doc, start, end, TestModel.Mm(dMm));
        }

        /// <summary>
        /// The ids collected in lstId are dropped. Only the out mark is returned for the tests to
        /// check.
        /// </summary>
        private static int Deal(TestModel model, params MEPCurve[] pipes)
        {
            List<ElementId> lstId = new List<ElementId>();
            int nMark;
            new CmdPipeAutoConnect().DealAutoConnectPipe(pipes.ToList(), model.Form, new HYPipeConnect(), model.Doc,
                ref lstId, out nMark);
            return nMark;
        }

        [Fact]
        public void Corner_TwoPipesStoppingShort_GetAnElbowAtTheCorner()
        {
            using (TestModel model = new TestModel())
            {
                // pipeOne stops at x = 4 and pipeTwo starts at (5, 1). Their lines meet at (5, 0,
                // 10), both ends are stretched to that point, and one elbow joins them with
                // pipeOne on the first port.
                Pipe pipeOne = NewPipe(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                Pipe pipeTwo = NewPipe(model, new XYZ(5, 1, 10), new XYZ(5, 6, 10));
                model.Start();

                Assert.Equal(0, Deal(model, pipeOne, pipeTwo));

                Assert.Equal(new Element[] { pipeOne, pipeTwo }, Joined(model.Fittings("弯头").Single()));
                AssertAt(new XYZ(5, 0, 10), pipeOne, 1);
                AssertAt(new XYZ(5, 0, 10), pipeTwo, 0);
            }
        }

        [Fact]
        public void Branch_EndingAtTheMiddleOfAMain_SplitsTheMainWithATee()
        {
            using (TestModel model = new TestModel())
            {
                // The branch stops 1 ft short of the main at x = 4. The main is cut there, keeping
                // 0..4, and a new piece takes 4..10. The branch start is pulled down onto the cut.
                Pipe main = NewPipe(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                Pipe branch = NewPipe(model, new XYZ(4, 1, 10), new XYZ(4, 6, 10));
                model.Start();

                Assert.Equal(0, Deal(model, main, branch));

                List<Element> lstJoined = Joined(model.Fittings("三通").Single());
                // The new run piece is found as the only live pipe that is neither of the
                // originals.
                Pipe mainRest = model.Live<Pipe>().Single(pipe => pipe.Id != main.Id && pipe.Id != branch.Id);
                // The tee's first two ports hold the two run pieces in either order, so they are
                // compared as a set. The third port holds the branch.
                Assert.Equal(new HashSet<Element> { main, mainRest }, new HashSet<Element>(lstJoined.Take(2)));
                Assert.Same(branch, lstJoined[2]);
                AssertAt(new XYZ(0, 0, 10), main, 0);
                AssertAt(new XYZ(4, 0, 10), main, 1);
                AssertAt(new XYZ(10, 0, 10), mainRest, 1);
                AssertAt(new XYZ(4, 0, 10), branch, 0);
            }
        }

        [Fact]
        public void Crossing_TwoPipesThroughEachOther_AreBothSplitWithACross()
        {
            using (TestModel model = new TestModel())
            {
                // pipeTwo passes through pipeOne at (4, 0). Both are cut, giving four pipes, and
                // the cross joins all four with pipeOne's pieces on its first two ports.
                Pipe pipeOne = NewPipe(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                Pipe pipeTwo = NewPipe(model, new XYZ(4, -5, 10), new XYZ(4, 5, 10));
                model.Start();

                Assert.Equal(0, Deal(model, pipeOne, pipeTwo));

                List<Element> lstJoined = Joined(model.Fittings("四通").Single());
                Assert.Equal(4, model.Live<Pipe>().Count);
                Assert.Equal(4, lstJoined.Distinct().Count());
                Assert.Contains(pipeOne, lstJoined.Take(2));
                Assert.Contains(pipeTwo, lstJoined.Skip(2));
            }
        }

        [Fact]
        public void Collinear_PipesOfOneDiameter_BecomeOnePipe()
        {
            using (TestModel model = new TestModel())
            {
                // Same diameter on one line with a 1 ft gap. pipeOne grows to span 0..9, pipeTwo
                // is removed, and no fitting is placed.
                Pipe pipeOne = NewPipe(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                Pipe pipeTwo = NewPipe(model, new XYZ(5, 0, 10), new XYZ(9, 0, 10));
                model.Start();

                Assert.Equal(0, Deal(model, pipeOne, pipeTwo));

                Assert.Equal(new[] { pipeOne }, model.Live<Pipe>());
                AssertAt(new XYZ(0, 0, 10), pipeOne, 0);
                AssertAt(new XYZ(9, 0, 10), pipeOne, 1);
                Assert.Empty(model.Fittings());
            }
        }

        [Fact]
        public void Collinear_PipesOfTwoDiameters_GetATransition()
        {
            using (TestModel model = new TestModel())
            {
                Pipe pipeOne = NewPipe(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                // 100 mm against 50 mm on one line gives a transition between the two pipes, and
                // both pipes remain.
                Pipe pipeTwo = NewPipe(model, new XYZ(5, 0, 10), new XYZ(9, 0, 10), 50);
                model.Start();

                Assert.Equal(0, Deal(model, pipeOne, pipeTwo));

                Assert.Equal(new Element[] { pipeOne, pipeTwo }, Joined(model.Fittings("过渡件").Single()));
                Assert.Equal(2, model.Live<Pipe>().Count);
            }
        }

        [Fact]
        public void Parallel_OffsetPipes_GetALinkAndTwoElbows()
        {
            using (TestModel model = new TestModel())
            {
                Pipe pipeOne = NewPipe(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                // pipeTwo is 2 ft off to the side. A new link pipe is placed, each of the two
                // elbows holds the link, and pipeTwo's start is pulled back to (4, 2, 10).
                Pipe pipeTwo = NewPipe(model, new XYZ(5, 2, 10), new XYZ(9, 2, 10));
                model.Start();

                Assert.Equal(0, Deal(model, pipeOne, pipeTwo));

                Pipe link = model.Live<Pipe>().Single(pipe => pipe.Id != pipeOne.Id && pipe.Id != pipeTwo.Id);
                List<FamilyInstance> lstElbow = model.Fittings("弯头");
                Assert.Equal(2, lstElbow.Count);
                Assert.All(lstElbow, elbow => Assert.Contains(link, Joined(elbow)));
                AssertAt(new XYZ(4, 2, 10), pipeTwo, 0);
            }
        }

        [Fact]
        public void Risers_StandingApart_GetALinkAndTwoElbows()
        {
            using (TestModel model = new TestModel())
            {
                // Two risers 3 ft apart in x, one topping out at z = 5 and one starting at z = 6.
                // A link and two elbows join them, and riserTwo's bottom comes down to (3, 0, 5).
                Pipe riserOne = NewPipe(model, new XYZ(0, 0, 0), new XYZ(0, 0, 5));
                Pipe riserTwo = NewPipe(model, new XYZ(3, 0, 6), new XYZ(3, 0, 10));
                model.Start();

                Assert.Equal(0, Deal(model, riserOne, riserTwo));

                Pipe link = model.Live<Pipe>().Single(pipe => pipe.Id != riserOne.Id && pipe.Id != riserTwo.Id);
                List<FamilyInstance> lstElbow = model.Fittings("弯头");
                Assert.Equal(2, lstElbow.Count);
                Assert.Contains(lstElbow, elbow => Joined(elbow).Contains(riserOne) && Joined(elbow).Contains(link));
                Assert.Contains(lstElbow, elbow => Joined(elbow).Contains(riserTwo) && Joined(elbow).Contains(link));
                AssertAt(new XYZ(3, 0, 5), riserTwo, 0);
            }
        }

        [Fact]
        public void Risers_OneInsideTheOthersFootprint_GetATransition()
        {
            using (TestModel model = new TestModel())
            {
                // The 0.1 ft offset is about 30.5 mm. The 50 mm riser's outline reaches 30.5 + 25
                // = 55.5 mm from the big riser's axis, which lies inside its 100 mm radius, so a
                // transition is used instead of a link.
                Pipe riserOne = NewPipe(model, new XYZ(0, 0, 0), new XYZ(0, 0, 5), 200);
                Pipe riserTwo = NewPipe(model, new XYZ(0.1, 0, 6), new XYZ(0.1, 0, 10), 50);
                model.Start();

                Assert.Equal(0, Deal(model, riserOne, riserTwo));

                Assert.Equal(new Element[] { riserOne, riserTwo }, Joined(model.Fittings("过渡件").Single()));
            }
        }

        [Fact]
        public void RiserAndHorizontal_ThatMeet_GetAnElbow()
        {
            using (TestModel model = new TestModel())
            {
                // The riser's top and the horizontal pipe's start share (0, 0, 5), so a single
                // elbow joins them.
                Pipe riser = NewPipe(model, new XYZ(0, 0, 0), new XYZ(0, 0, 5));
                Pipe pipe = NewPipe(model, new XYZ(0, 0, 5), new XYZ(5, 0, 5));
                model.Start();

                Assert.Equal(0, Deal(model, riser, pipe));

                Assert.Equal(new Element[] { riser, pipe }, Joined(model.Fittings("弯头").Single()));
                AssertAt(new XYZ(0, 0, 5), riser, 1);
            }
        }

        [Fact]
        public void RiserUtility_AngledElbowsWithoutAStub_JoinTheSlopeToBothPipes()
        {
            using (TestModel model = new TestModel())
            {
                // The lower run ends at (5, 0, 10) and the upper run starts 2 ft higher at (5, 0,
                // 12), heading along y. The riser utility is called on its own with a 90° angle.
                Pipe lower = NewPipe(model, new XYZ(0, 0, 10), new XYZ(5, 0, 10));
                Pipe upper = NewPipe(model, new XYZ(5, 0, 12), new XYZ(5, 6, 12));
                model.Start();

                Assert.True(RiserAutoConnectUtil.ConnectMepElbowFittingForAngle(new List<MEPCurve> { lower, upper },
                    Math.PI / 2, model.Doc));

                // The slope is the one pipe that the utility added.
                Pipe slope = Other<Pipe>(model, lower, upper);
                List<FamilyInstance> lstElbow = model.Fittings("弯头");
                Assert.Equal(2, lstElbow.Count);
                Assert.Contains(lstElbow, elbow => new HashSet<Element>(Joined(elbow)).SetEquals(new Element[] { upper, slope }));
                Assert.Contains(lstElbow, elbow => new HashSet<Element>(Joined(elbow)).SetEquals(new Element[] { lower, slope }));
            }
        }

        [Fact]
        public void Three_ALateralOnAReducingRun_GetsATee()
        {
            // The riser utility builds a right-angled tee itself; it leaves a lateral on a run of
            // two diameters to NewSomeConnect.
            using (TestModel model = new TestModel())
            {
                // Runs of 100 mm and 80 mm with a 2 ft gap at x 4..6, and a 50 mm lateral at 45°
                // starting at (6, 1). All three ends meet at (5, 0, 10) in a tee whose ports hold
                // runOne, runTwo and the branch.
                Pipe runOne = NewPipe(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                Pipe runTwo = NewPipe(model, new XYZ(6, 0, 10), new XYZ(10, 0, 10), 80);
                Pipe branch = NewPipe(model, new XYZ(6, 1, 10), new XYZ(9, 4, 10), 50);
                model.Start();

                Assert.Equal(0, Deal(model, runOne, runTwo, branch));

                Assert.Equal(new Element[] { runOne, runTwo, branch }, Joined(model.Fittings("三通").Single()));
                AssertAt(new XYZ(5, 0, 10), runOne, 1);
                AssertAt(new XYZ(5, 0, 10), runTwo, 0);
                AssertAt(new XYZ(5, 0, 10), branch, 0);
            }
        }

        [Fact]
        public void Three_ALateralOnARunOfOneDiameter_MergesTheRunAndTeesIt()
        {
            // NewSomeConnect merges the two run pipes for the riser utility, which must then find
            // one pipe over both, to split it for its tee.
            using (TestModel model = new TestModel())
            {
                // Same as the reducing case, except that both runs are 100 mm.
                Pipe runOne = NewPipe(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                Pipe runTwo = NewPipe(model, new XYZ(6, 0, 10), new XYZ(10, 0, 10));
                Pipe branch = NewPipe(model, new XYZ(6, 1, 10), new XYZ(9, 4, 10), 50);
                model.Start();

                Assert.Equal(0, Deal(model, runOne, runTwo, branch));

                // runTwo is removed by the merge. runOne, cut again for the tee, now ends at (5,
                // 0, 10).
                Assert.False(runTwo.IsValidObject);
                Assert.Contains(branch, Joined(model.Fittings("三通").Single()));
                AssertAt(new XYZ(0, 0, 10), runOne, 0);
                AssertAt(new XYZ(5, 0, 10), runOne, 1);
            }
        }

        [Fact]
        public void Four_EndingAtOnePoint_GetACross()
        {
            using (TestModel model = new TestModel())
            {
                // Four pipes all end at (5, 5, 10). The cross holds the x run, pipeOne and
                // pipeThree, on its first two ports and the y run, pipeTwo and pipeFour, on the
                // last two.
                Pipe pipeOne = NewPipe(model, new XYZ(0, 5, 10), new XYZ(5, 5, 10));
                Pipe pipeTwo = NewPipe(model, new XYZ(5, 0, 10), new XYZ(5, 5, 10));
                Pipe pipeThree = NewPipe(model, new XYZ(10, 5, 10), new XYZ(5, 5, 10));
                Pipe pipeFour = NewPipe(model, new XYZ(5, 10, 10), new XYZ(5, 5, 10));
                model.Start();

                Assert.Equal(0, Deal(model, pipeOne, pipeTwo, pipeThree, pipeFour));

                Assert.Equal(new Element[] { pipeOne, pipeThree, pipeTwo, pipeFour }, Joined(model.Fittings("四通").Single()));
            }
        }

        [Fact]
        public void Groups_TwoRowsOfFacingPipes_AreMergedPairByPair()
        {
            using (TestModel model = new TestModel())
            {
                // Two rows of collinear pairs with 1 ft gaps, at y = 0 and y = 3, passed through
                // the same grouping as the command does before each pair is joined.
                List<Element> lstPipe = new List<Element>
                {
                    NewPipe(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10)),
                    NewPipe(model, new XYZ(5, 0, 10), new XYZ(9, 0, 10)),
                    NewPipe(model, new XYZ(0, 3, 10), new XYZ(4, 3, 10)),
                    NewPipe(model, new XYZ(5, 3, 10), new XYZ(9, 3, 10)),
                };
                model.Start();
                Assert.True(new CmdPipeAutoConnect().GetIntersectResult(model.Doc, lstPipe));
                List<Element> group1 = new List<Element>();
                List<Element> group2 = new List<Element>();
                object[] args = { model.Doc, lstPipe, group1, group2 };
                bool bGrouped = false;
                // Any message box shown while grouping is answered with OK. Its text is not
                // checked.
                TestModel.AnswerMessages(() => bGrouped = (bool)TestModel.CallCommand("DealTwoGroups", args));
                Assert.True(bGrouped);

                group1 = (List<Element>)args[2];
                group2 = (List<Element>)args[3];
                for (int nIndex = 0; nIndex < group1.Count; nIndex++)
                {
                    // Each facing pair is dealt as its own two-pipe call.
                    Assert.Equal(0, Deal(model, (MEPCurve)group1[nIndex], (MEPCurve)group2[nIndex]));
                }

                // Ordering by start y separates the two rows. Each row is expected to have merged
                // into one pipe spanning 0..9.
                List<Pipe> lstLive = model.Live<Pipe>().OrderBy(pipe => (pipe.Location as LocationCurve).Curve.GetEndPoint(0).Y).ToList();
                Assert.Equal(2, lstLive.Count);
                AssertAt(new XYZ(0, 0, 10), lstLive[0], 0);
                AssertAt(new XYZ(9, 0, 10), lstLive[0], 1);
                AssertAt(new XYZ(0, 3, 10), lstLive[1], 0);
                AssertAt(new XYZ(9, 3, 10), lstLive[1], 1);
            }
        }

        [Fact]
        public void NoStrategy_ForABranchWhoseEndIsTaken_GivesMinusOneAndLeavesTheModelAsItWas()
        {
            // The tee fails only after the main was split and the branch moved: NewSomeConnect
            // must undo that itself, since the riser utility goes on after its false.
            using (TestModel model = new TestModel())
            {
                // The branch's start already holds an elbow to another pipe, so the tee has no
                // free end to use at that point.
                Pipe main = NewPipe(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                Pipe branch = NewPipe(model, new XYZ(4, 1, 10), new XYZ(4, 6, 10));
                Pipe other = NewPipe(model, new XYZ(4, 1, 10), new XYZ(8, 1, 10));
                model.Doc.Create.NewElbowFitting(branch.ConnectorManager.Lookup(0), other.ConnectorManager.Lookup(0));
                model.Start();

                System.Action assertAsItWas = () =>
                {
                    Assert.Equal(new[] { main, branch, other }, model.Live<Pipe>());
                    Assert.Single(model.Fittings());
                    AssertAt(new XYZ(10, 0, 10), main, 1);
                    AssertAt(new XYZ(4, 1, 10), branch, 0);
                };

                // The mark is -1, and the model is checked twice. The first check, inside the
                // transaction, shows that the failed attempt undid its own edits. The second comes
                // after an explicit rollback; Dispose then skips its rollback because the
                // transaction has ended.
                Assert.Equal(-1, Deal(model, main, branch));
                assertAsItWas();
                model.Trans.RollBack();
                assertAsItWas();
            }
        }
    }
}
