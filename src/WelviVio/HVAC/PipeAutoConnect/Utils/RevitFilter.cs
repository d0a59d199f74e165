/*
 * Collects every element of the given class in the document. The collector is returned unexecuted,
 * so callers can chain further filters.
 */
using System;
using Autodesk.Revit.DB;

namespace WelviVio.HVAC.PipeAutoConnect.Utils
{
    /// <summary>
    /// 元素过滤
    /// </summary>
    public static class RevitFilter
    {
        /// <summary>
        /// 取某类的全部元素
        /// </summary>
        public static FilteredElementCollector GetElementsOfType(Document doc, Type type)
        {
            return new FilteredElementCollector(doc).OfClass(type);
        }
    }
}
