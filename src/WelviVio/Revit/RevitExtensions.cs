/*
 * Extension methods on Revit's Document, Element, Connector and XYZ. Most forward to a single
 * Revit API call or to RiserAutoConnectUtil. The ones with logic of their own are the category
 * test, the connector-manager lookup, which chooses between a curve and a family instance, and the
 * parallel test used by HYPiping.
 */
using System;
using Autodesk.Revit.DB;
using WelviVio.HVAC.RiserAutoConnectUtils;

namespace WelviVio.Revit
{
    /// <summary>
    /// 文档扩展
    /// </summary>
    public static class RevitDocumentExtension
    {
        /// <summary>
        /// 按 Id 取元素
        /// </summary>
        public static Element GetElementById(this Document doc, ElementId id)
        {
            return doc.GetElement(id);
        }

        /// <summary>
        /// 删除元素
        /// </summary>
        public static void DeleteElement(this Document doc, Element element)
        {
            doc.Delete(element.Id);
        }
    }

    /// <summary>
    /// 元素扩展
    /// </summary>
    public static class RevitElementExtension
    {
        /// <summary>
        /// 按名称取参数
        /// </summary>
        public static Parameter GetParameter(this Element element, string name)
        {
            return element.LookupParameter(name);
        }

        /// <summary>
        /// 是否为某类别
        /// </summary>
        public static bool IsCategory(this Element element, BuiltInCategory category)
        {
            // Elements without a category, such as some internal ones, give false instead of
            // throwing. Built-in category ids are compared by their integer value against the
            // enum.
            return element.Category != null && element.Category.Id.IntegerValue == (int)category;
        }

        /// <summary>
        /// 是否为管线
        /// </summary>
        public static bool IsMEPCurve(this Element element)
        {
            return element is MEPCurve;
        }

        /// <summary>
        /// 取连接件管理器
        /// </summary>
        public static ConnectorManager GetConnectorManager(this Element element)
        {
            // An MEP curve exposes its own ConnectorManager. Family instances go through MEPModel,
            // and any other element, or an instance without an MEPModel, gives null.
            if (element is MEPCurve)
            {
                return (element as MEPCurve).ConnectorManager;
            }
            MEPModel mepModel = element.GetMEPModel();
            return mepModel?.ConnectorManager;
        }

        /// <summary>
        /// 取族实例的 MEPModel
        /// </summary>
        public static MEPModel GetMEPModel(this Element element)
        {
            // Null for anything that is not a FamilyInstance.
            return (element as FamilyInstance)?.MEPModel;
        }
    }

    /// <summary>
    /// 连接件扩展
    /// </summary>
    public static class ConnectorExtension
    {
        /// <summary>
        /// 取与之相连的其它图元的连接件，无则为 null
        /// </summary>
        public static Connector GetConnectedConnector(this Connector connector)
        {
            return RiserAutoConnectUtil.GetOnlyRefCon(connector);
        }
    }

    /// <summary>
    /// 向量扩展
    /// </summary>
    public static class XYZExtension
    {
        /// <summary>
        /// 两向量同向或反向
        /// </summary>
        public static bool IsParallelTo(this XYZ vector, XYZ other)
        {
            // The tolerance scales with both lengths, so the vectors need not be unit length.
            // Example: (1,0,0) and (-2,0,0) give a zero cross product, so true. (1,0,0) and
            // (1,0.001,0) give 0.001, above about 1e-6, so false. A zero vector always yields
            // true.
            return vector.CrossProduct(other).GetLength() <= 1e-6 * vector.GetLength() * other.GetLength();
        }
    }
}
