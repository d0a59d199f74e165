/*
 * Thin static wrappers over Revit API calls for clearing a selection, building planes and
 * transforming curves. The basis-plane helper accepts directions that are not perpendicular, and
 * returns null instead of throwing when they cannot span a plane.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Assist
{
    /// <summary>
    /// Revit 版本相关的接口封装
    /// </summary>
    public static class RevitVersionFuncs
    {
        /// <summary>
        /// 清空选择集
        /// </summary>
        /// <param name="selection">选择集</param>
        public static void ClearSelection(Selection selection)
        {
            // An empty list replaces the whole selection, so nothing stays selected.
            selection.SetElementIds(new List<ElementId>());
        }

        /// <summary>
        /// 由法向和原点创建平面
        /// </summary>
        public static Plane CreatePlanByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            return Plane.CreateByNormalAndOrigin(normal, origin);
        }

        /// <summary>
        /// 由原点和两个方向创建平面，两方向平行时返回 null
        /// </summary>
        public static Plane CreatePlanByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
        {
            if (basisX.IsZeroLength() || basisY.IsZeroLength())
            {
                return null;
            }
            // 两方向不必垂直：x 取单位向量，y 在同一平面内取与 x 垂直的方向
            XYZ vtX = basisX.Normalize();
            // This step removes from basisY its part along vtX. Example: basisX (2,0,0) and basisY
            // (1,1,0) give vtX (1,0,0) and vtY (0,1,0).
            XYZ vtY = basisY - vtX.Multiply(basisY.DotProduct(vtX));
            if (vtY.GetLength() < 1e-9)
            {
                return null;
            }
            return Plane.CreateByOriginAndBasis(origin, vtX, vtY.Normalize());
        }

        /// <summary>
        /// 变换曲线
        /// </summary>
        public static Curve CreateTransformed(Transform transform, Curve curve)
        {
            return curve.CreateTransformed(transform);
        }
    }
}
