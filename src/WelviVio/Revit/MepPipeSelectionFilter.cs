/*
 * Selection filter that lets Revit picks accept only pipes, ducts, conduits and cable trays, and
 * rejects every reference.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;

namespace WelviVio.Revit
{
    /// <summary>
    /// 管线选择过滤：水管、风管、线管和桥架
    /// </summary>
    public class MepPipeSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// 是否可选
        /// </summary>
        public bool AllowElement(Element elem)
        {
            return elem is Pipe || elem is Duct || elem is Conduit || elem is CableTray;
        }

        /// <summary>
        /// 引用不过滤
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Returns false for every reference and position, whatever AllowElement decides.
            return false;
        }
    }
}
