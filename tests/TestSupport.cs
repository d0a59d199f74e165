using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using WelviVio.Controls;
using WelviVio.HVAC.PipeAutoConnect;
using WelviVio.HVAC.PipeAutoConnect.Forms;
using Xunit;

// WinForms under Mono is not safe across threads: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PipeAutoConnect.Tests
{
    /// <summary>
    /// What the tests share: a model on the stand-in with Execute's transaction started, the
    /// options form, calls of the command's private steps, and an answer to its message boxes.
    /// </summary>
    internal sealed class TestModel : IDisposable
    {
        public readonly Document Doc = new Document();
        public readonly Transaction Trans;
        private FrmPipeAutoConnect m_form;

        public TestModel()
        {
            Level.Create(Doc, 0.0);
            Trans = new Transaction(Doc, "连接管道");
        }

        /// <summary>Starts Execute's transaction, after the model has been laid out.</summary>
        public TestModel Start()
        {
            Trans.Start();
            return this;
        }

        /// <summary>The options form, as Execute creates it (90° and window pick by default).</summary>
        public FrmPipeAutoConnect Form
        {
            get { return m_form ?? (m_form = new FrmPipeAutoConnect(new HYWindowHandle(IntPtr.Zero))); }
        }

        public static double Mm(double mm)
        {
            return mm / 304.8;
        }

        /// <summary>The live fittings of the document, by the name the stand-in gives them.</summary>
        public List<FamilyInstance> Fittings(string name = null)
        {
            return new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)).ToElements()
                .Cast<FamilyInstance>().Where(f => name == null || f.Name == name).ToList();
        }

        public List<T> Live<T>() where T : Element
        {
            return new FilteredElementCollector(Doc).OfClass(typeof(T)).ToElements().Cast<T>().ToList();
        }

        /// <summary>The curves the fitting's ports are joined to, in port order.</summary>
        public static List<Element> Joined(FamilyInstance fitting)
        {
            return fitting.MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                .Select(con => con.AllRefs.Cast<Connector>().Single().Owner).ToList();
        }

        public static void AssertAt(XYZ expected, MEPCurve mep, int nEnd)
        {
            XYZ actual = (mep.Location as LocationCurve).Curve.GetEndPoint(nEnd);
            Assert.True(expected.IsAlmostEqualTo(actual, 1e-6), expected + " != " + actual);
        }

        /// <summary>The one live curve of kind T that is none of the known ones.</summary>
        public static T Other<T>(TestModel model, params MEPCurve[] known) where T : MEPCurve
        {
            return model.Live<T>().Single(mep => known.All(k => k.Id != mep.Id));
        }

        /// <summary>Calls a private or public method of CmdPipeAutoConnect by reflection.</summary>
        public static object CallCommand(string name, params object[] args)
        {
            MethodInfo method = typeof(CmdPipeAutoConnect).GetMethod(name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            object target = method.IsStatic ? null : new CmdPipeAutoConnect();
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Runs an action that may show message boxes, answers each with OK and returns their
        /// texts.
        /// </summary>
        public static List<string> AnswerMessages(Action action)
        {
            List<string> texts = new List<string>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Modal)
                    {
                        continue;
                    }
                    texts.Add(string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text)));
                    form.DialogResult = DialogResult.OK;
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return texts;
        }

        public void Dispose()
        {
            if (Trans.HasStarted() && !Trans.HasEnded())
            {
                Trans.RollBack();
            }
            m_form?.Dispose();
        }
    }
}
