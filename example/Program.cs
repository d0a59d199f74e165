// The host's part of a run, on the Revit stand-in: a document with a level, a plan view and two
// pipes that meet at a corner, both pre-selected, and the command started as Revit starts it.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using WelviVio.HVAC.PipeAutoConnect;

namespace PipeAutoConnect.Example
{
    internal static class Program
    {
        private static int Main()
        {
            Document doc = new Document();
            Level.Create(doc, 0.0);
            Pipe pipeOne = Pipe.Create(doc, new XYZ(0, 0, 10), new XYZ(10, 0, 10), 100 / 304.8);
            Pipe pipeTwo = Pipe.Create(doc, new XYZ(11, 1, 10), new XYZ(11, 10, 10), 100 / 304.8);

            UIDocument uiDoc = new UIDocument(doc);
            uiDoc.Selection.SetElementIds(new[] { pipeOne.Id, pipeTwo.Id });
            ExternalCommandData commandData = new ExternalCommandData(new UIApplication(uiDoc));

            string message = string.Empty;
            Result result = new CmdPipeAutoConnect().Execute(commandData, ref message, new ElementSet());
            Console.WriteLine("Result: " + result);
            Console.WriteLine("Message: " + message);
            return 0;
        }
    }
}
