/*
 * Each test draws cable trays in a fresh TestModel, starts its transaction and runs Deal with a
 * joining angle in radians. It then checks which fittings exist, which elements each one joins and
 * in what order, and where tray ends were moved to. Fittings are looked up by label, and the tests
 * pair 弯头 with elbows, 三通 with tees, 四通 with crosses and 过渡件 with transitions. Coordinates are in
 * feet, and TestModel.Mm converts millimetres for the section sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using WelviVio.HVAC.PipeAutoConnect;
using Xunit;
using static PipeAutoConnect.Tests.TestModel;

namespace PipeAutoConnect.Tests
{
    /// <summary>
    /// Cable trays joined as Execute joins them: DealAutoConnectCabletray with a fresh
    /// HYAutomaticConnection, whose chain tries the angled, tee, cross, level and elbow strategies
    /// in turn, inside Execute's transaction.
    /// </summary>
    public class CableTrayConnectTests
    {
        /// <summary>
        /// Every tray built here gets the same section, Mm(200) and Mm(100), so sizes differ only
        /// where a test calls CableTray.Create itself, as the transition test does.
        /// </summary>
        private static CableTray NewTray(TestModel model, XYZ start, XYZ end)
        {
            return CableTray.Create(model.Doc, start, end, TestModel.Mm(200), TestModel.Mm(100));
        }

        /// <summary>
        /// A new command and a new HYAutomaticConnection are made on each call; dAngle is in
        /// radians, so Math.PI / 2 is 90°, Math.PI / 4 is 45° and Math.PI / 6 is 30°.
        /// </summary>
        private static void Deal(TestModel model, double dAngle, params MEPCurve[] trays)
        {
            new CmdPipeAutoConnect().DealAutoConnectCabletray(trays.ToList(), dAngle,
                new WelviVio.HVAC.PipeAutoConnect.Utils.HYAutomaticConnection(), model.Doc);
        }

        [Fact]
        public void Corner_TwoTraysStoppingShort_GetAnElbowAtTheCorner()
        {
            using (TestModel model = new TestModel())
            {
                // The two centre lines meet at (5, 0, 10): trayOne stops 1 ft short of that point
                // along x and trayTwo stops 1 ft short along y, so both must grow by 1 ft to reach
                // the elbow.
                CableTray trayOne = NewTray(model, new XYZ(0, 0, 10), new XYZ(4, 0, 10));
                CableTray trayTwo = NewTray(model, new XYZ(5, 1, 10), new XYZ(5, 6, 10));
                model.Start();

                Deal(model, Math.PI / 2, trayOne, trayTwo);

                // Compared as sets, so the elbow may list the trays in either order; Assert.Single
                // then shows that no other fitting was added.
                Assert.Equal(new HashSet<Element> { trayOne, trayTwo }, new HashSet<Element>(Joined(model.Fittings("弯头").Single())));
                Assert.Single(model.Fittings());
                AssertAt(new XYZ(5, 0, 10), trayOne, 1);
                AssertAt(new XYZ(5, 0, 10), trayTwo, 0);
            }
        }

        [Fact]
        public void Branch_EndingAtTheMiddleOfAMain_SplitsTheMainWithATee()
        {
            using (TestModel model = new TestModel())
            {
                CableTray main = NewTray(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                // The branch stops 1 ft short of the main at x = 4, which lies between the main's
                // ends at 0 and 10, so the main is cut there rather than lengthened.
                CableTray branch = NewTray(model, new XYZ(4, 1, 10), new XYZ(4, 6, 10));
                model.Start();

                Deal(model, Math.PI / 2, main, branch);

                // The checks below expect main to keep x 0 to 4 and the piece found by Other to
                // run on to x 10.
                CableTray mainRest = Other<CableTray>(model, main, branch);
                // Array equality, so order counts: the two halves of the main come first and the
                // branch comes third.
                Assert.Equal(new Element[] { main, mainRest, branch }, Joined(model.Fittings("三通").Single()));
                AssertAt(new XYZ(4, 0, 10), main, 1);
                AssertAt(new XYZ(10, 0, 10), mainRest, 1);
                AssertAt(new XYZ(4, 0, 10), branch, 0);
            }
        }

        [Fact]
        public void Parallel_OffsetTrays_GetAnAngledLinkAndTwoElbows()
        {
            using (TestModel model = new TestModel())
            {
                CableTray trayOne = NewTray(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                // Offset 3 ft to the side of trayOne and starting 2 ft past its end, so the trays
                // never meet and need a link between them.
                CableTray trayTwo = NewTray(model, new XYZ(12, 3, 10), new XYZ(22, 3, 10));
                model.Start();

                Deal(model, Math.PI / 4, trayOne, trayTwo);

                CableTray link = Other<CableTray>(model, trayOne, trayTwo);
                List<FamilyInstance> lstElbow = model.Fittings("弯头");
                Assert.Equal(2, lstElbow.Count);
                Assert.Contains(lstElbow, elbow => Joined(elbow).Contains(trayOne) && Joined(elbow).Contains(link));
                Assert.Contains(lstElbow, elbow => Joined(elbow).Contains(trayTwo) && Joined(elbow).Contains(link));
                // At 45° the link rises 3 ft over 3 ft of run, from trayOne's end at (10, 0) to
                // (13, 3), so trayTwo's start is trimmed from x = 12 to x = 13 to meet it.
                AssertAt(new XYZ(13, 3, 10), link, 0);
                AssertAt(new XYZ(10, 0, 10), link, 1);
                AssertAt(new XYZ(13, 3, 10), trayTwo, 0);
            }
        }

        [Fact]
        public void Three_TwoCollinearMeetingTheThird_GetATee()
        {
            using (TestModel model = new TestModel())
            {
                CableTray runOne = NewTray(model, new XYZ(0, 0, 10), new XYZ(5, 0, 10));
                // All three trays already touch at (5, 0, 10), so no end needs to move.
                CableTray branch = NewTray(model, new XYZ(5, 0, 10), new XYZ(5, 5, 10));
                CableTray runTwo = NewTray(model, new XYZ(5, 0, 10), new XYZ(10, 0, 10));
                model.Start();

                Deal(model, Math.PI / 2, runOne, branch, runTwo);

                // Order counts: the two collinear runs come first and the branch third.
                Assert.Equal(new Element[] { runOne, runTwo, branch }, Joined(model.Fittings("三通").Single()));
                // Still three trays, so the tee was placed without cutting or adding any tray.
                Assert.Equal(3, model.Live<CableTray>().Count);
            }
        }

        [Fact]
        public void Four_StoppingShortOfOnePoint_GetACross()
        {
            using (TestModel model = new TestModel())
            {
                CableTray trayOne = NewTray(model, new XYZ(0, 5, 10), new XYZ(4, 5, 10));
                CableTray trayTwo = NewTray(model, new XYZ(5, 0, 10), new XYZ(5, 4, 10));
                // trayThree and trayFour are drawn toward the centre, so their end 1, not their
                // end 0, faces (5, 5, 10).
                CableTray trayThree = NewTray(model, new XYZ(10, 5, 10), new XYZ(6, 5, 10));
                CableTray trayFour = NewTray(model, new XYZ(5, 10, 10), new XYZ(5, 6, 10));
                model.Start();

                Deal(model, Math.PI / 2, trayOne, trayTwo, trayThree, trayFour);

                // The cross lists the pair along x before the pair along y.
                Assert.Equal(new Element[] { trayOne, trayThree, trayTwo, trayFour }, Joined(model.Fittings("四通").Single()));
                AssertAt(new XYZ(5, 5, 10), trayOne, 1);
                // trayFour's end 1 moves from y = 6 to y = 5.
                AssertAt(new XYZ(5, 5, 10), trayFour, 1);
            }
        }

        [Fact]
        public void Vertical_StackedTraysOfOneSize_AreMergedIntoOne()
        {
            using (TestModel model = new TestModel())
            {
                CableTray lower = NewTray(model, new XYZ(0, 0, 0), new XYZ(0, 0, 5));
                // Same section and on one vertical axis, with a 1 ft gap below.
                CableTray upper = NewTray(model, new XYZ(0, 0, 6), new XYZ(0, 0, 10));
                model.Start();

                Deal(model, Math.PI / 2, lower, upper);

                // upper is gone, and lower now spans z 0 to 10.
                Assert.Equal(new[] { lower }, model.Live<CableTray>());
                AssertAt(new XYZ(0, 0, 0), lower, 0);
                AssertAt(new XYZ(0, 0, 10), lower, 1);
            }
        }

        [Fact]
        public void Vertical_TraysWhoseFacingEndsAreTaken_GetAMessageAndKeepTheirTransition()
        {
            using (TestModel model = new TestModel())
            {
                CableTray lower = NewTray(model, new XYZ(0, 0, 0), new XYZ(0, 0, 5));
                // Half the standard sizes, so this pair cannot be merged and the first Deal joins
                // it with a transition.
                CableTray upper = CableTray.Create(model.Doc, new XYZ(0, 0, 6), new XYZ(0, 0, 10), TestModel.Mm(100), TestModel.Mm(50));
                model.Start();
                Deal(model, Math.PI / 2, lower, upper);
                FamilyInstance transition = model.Fittings("过渡件").Single();

                // The second Deal meets ends that are already joined to the transition; exactly
                // one text is expected from AnswerMessages, and the transition must stay the only
                // fitting, still joining lower and then upper.
                List<string> lstText = AnswerMessages(() => Deal(model, Math.PI / 2, lower, upper));

                Assert.Single(lstText);
                Assert.Same(transition, model.Fittings().Single());
                Assert.Equal(new Element[] { lower, upper }, Joined(transition));
            }
        }

        [Fact]
        public void NoStrategy_ForParallelTraysTooFarApartForTheAngle_ThrowsAndLeavesTheModel()
        {
            // At 30° the link would run past the long tray's far end, so every strategy refuses.
            using (TestModel model = new TestModel())
            {
                CableTray trayOne = NewTray(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                // At 30° an 8 ft rise needs 8 / tan 30° ≈ 13.86 ft of run, and from x = 12 that
                // reaches x ≈ -1.86, beyond trayOne's start at 0.
                CableTray trayTwo = NewTray(model, new XYZ(12, 8, 10), new XYZ(14, 8, 10));
                model.Start();

                // ThrowsAny accepts any exception type, so only the message is pinned down.
                Exception ex = Assert.ThrowsAny<Exception>(() => Deal(model, Math.PI / 6, trayOne, trayTwo));

                Assert.Equal("暂未完成此类型的自动连接", ex.Message);
                // No rollback is called before these checks, so the failed chain itself must leave
                // both trays as drawn and add no fitting.
                Assert.Equal(new[] { trayOne, trayTwo }, model.Live<CableTray>());
                Assert.Empty(model.Fittings());
                AssertAt(new XYZ(10, 0, 10), trayOne, 1);
                AssertAt(new XYZ(12, 8, 10), trayTwo, 0);
            }
        }

        [Fact]
        public void Crossing_TwoTraysThroughEachOther_AreBothSplitWithACross()
        {
            using (TestModel model = new TestModel())
            {
                CableTray trayOne = NewTray(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                // trayTwo passes through x = 4 on trayOne, running from y = -5 to y = 5, so
                // neither tray has an end at the crossing and both must be cut.
                CableTray trayTwo = NewTray(model, new XYZ(4, -5, 10), new XYZ(4, 5, 10));
                model.Start();

                Deal(model, Math.PI / 2, trayOne, trayTwo);

                List<Element> lstJoined = Joined(model.Fittings("四通").Single());
                // Four distinct elements: each tray plus the piece cut off it.
                Assert.Equal(4, lstJoined.Distinct().Count());
                // trayOne's pair fills the first two slots and trayTwo's pair the last two, in
                // either order within each pair.
                Assert.Contains(trayOne, lstJoined.Take(2));
                Assert.Contains(trayTwo, lstJoined.Skip(2));
            }
        }

        [Fact]
        public void Level_BranchAboveTheMiddleOfAMain_GetsATeeALinkAndAnElbow()
        {
            using (TestModel model = new TestModel())
            {
                CableTray main = NewTray(model, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
                // The branch is 2 ft above the main and stops 1 ft short of it in plan.
                CableTray branch = NewTray(model, new XYZ(4, 1, 12), new XYZ(4, 6, 12));
                model.Start();

                Deal(model, Math.PI / 2, main, branch);

                List<CableTray> lstNew = model.Live<CableTray>().Where(tray => tray.Id != main.Id && tray.Id != branch.Id).ToList();
                // Two new trays: the rest of the cut main and the link that climbs from the tee to
                // the elbow.
                Assert.Equal(2, lstNew.Count);
                Assert.Contains(main, Joined(model.Fittings("三通").Single()));
                Assert.Contains(branch, Joined(model.Fittings("弯头").Single()));
                AssertAt(new XYZ(4, 0, 10), main, 1);
                // The branch is lengthened back to y = 0, directly above the cut at x = 4.
                AssertAt(new XYZ(4, 0, 12), branch, 0);
            }
        }

        [Fact]
        public void Level_CornerWithAHeightDifference_FallsThroughToASlopeAndElbows()
        {
            // The lower tray's end is not inside it, so the level tee refuses and leaves the
            // corner to the level elbow strategy.
            using (TestModel model = new TestModel())
            {
                CableTray lower = NewTray(model, new XYZ(0, 0, 10), new XYZ(5, 0, 10));
                // upper starts straight above lower's end, 2 ft higher.
                CableTray upper = NewTray(model, new XYZ(5, 0, 12), new XYZ(5, 6, 12));
                model.Start();

                Deal(model, Math.PI / 2, lower, upper);

                Assert.Empty(model.Fittings("三通"));
                Assert.Equal(3, model.Fittings("弯头").Count);
                Assert.Equal(4, model.Live<CableTray>().Count);
                AssertAt(new XYZ(5, 0, 10), lower, 1);
                // lower keeps its end, while upper's start moves Mm(1000) along y; the two added
                // trays and three elbows bridge the space between them.
                AssertAt(new XYZ(5, TestModel.Mm(1000), 12), upper, 0);
            }
        }
    }
}
