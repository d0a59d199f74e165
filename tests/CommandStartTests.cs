using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using WelviVio.HVAC.PipeAutoConnect;
using Xunit;

namespace PipeAutoConnect.Tests
{
    public class CommandStartTests
    {
        [Fact]
        public void Execute_StartedAsRevitDoes_IsRefusedByTheLicenceAndChangesNothing()
        {
            Document doc = new Document();
            Level.Create(doc, 0.0);
            Pipe pipeOne = Pipe.Create(doc, new XYZ(0, 0, 10), new XYZ(10, 0, 10), TestModel.Mm(100));
            Pipe pipeTwo = Pipe.Create(doc, new XYZ(11, 1, 10), new XYZ(11, 10, 10), TestModel.Mm(100));
            UIDocument uiDoc = new UIDocument(doc);
            uiDoc.Selection.SetElementIds(new[] { pipeOne.Id, pipeTwo.Id });
            // Counted after the level and pipes exist but before Execute, so any element that
            // Execute added or removed would change the total.
            int nCount = new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements().Count;

            string message = string.Empty;
            Result result = new CmdPipeAutoConnect().Execute(new ExternalCommandData(new UIApplication(uiDoc)),
                ref message, new ElementSet());

            Assert.Equal(Result.Failed, result);
            Assert.Equal(nCount, new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements().Count);
            Assert.True(new XYZ(10, 0, 10).IsAlmostEqualTo((pipeOne.Location as LocationCurve).Curve.GetEndPoint(1)));
            Assert.Equal(2, uiDoc.Selection.GetElementIds().Count);
        }
    }
}
