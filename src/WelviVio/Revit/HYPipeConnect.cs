/*
 * Pipe-specific front end to HYMepConnect. It casts Pipe lists to MEPCurve lists and forwards them
 * to Connect or ConnectTransition, and it passes riser end-face queries on to CmdPipeAutoConnect.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using HYCodeBase.TopologySuite;
using WelviVio.HVAC.PipeAutoConnect;

namespace WelviVio.Revit
{
    /// <summary>
    /// 水管自动连接
    /// </summary>
    public class HYPipeConnect : HYMepConnect
    {
        /// <summary>
        /// 连接 2 至 4 根水管，失败时模型不变
        /// </summary>
        public bool NewSomeConnect(List<Pipe> pipes)
        {
            // A null list stays null through ?., and IsUsable rejects it, so the result is false.
            return Connect(pipes?.Cast<MEPCurve>().ToList());
        }

        /// <summary>
        /// 两根立管的变径连接（nMode 未用）
        /// </summary>
        public bool NewTransitionFitting(IList<Pipe> pipes, int nMode)
        {
            // nMode is ignored and has no effect on the result.
            return ConnectTransition(pipes?.Cast<MEPCurve>().ToList());
        }

        /// <summary>
        /// 两管轴线交点在其中间的那根管，都不在时为 null
        /// </summary>
        public static Pipe GetPointOnPipe(IList<Pipe> pipes)
        {
            // pipes[0] and pipes[1] are read unchecked, so at least two pipes are required. If the
            // junction lies inside both, pipes[0] is returned because it is tested first.
            XYZ ptInter = GetJunction(pipes[0], pipes[1]);
            return ptInter == null ? null : pipes.Take(2).FirstOrDefault(pipe => IsInside(pipe, ptInter));
        }

        /// <summary>
        /// 管的端面
        /// </summary>
        public static PlanarFace GetPlanarFace(MEPCurve mepCurve)
        {
            return CmdPipeAutoConnect.GetPlanarFace(mepCurve);
        }

        /// <summary>
        /// 两根立管端面的关系
        /// </summary>
        public TopologyRelateKindEnum SelectConnectTypeZAxis(PlanarFace planarFaceOne, PlanarFace planarFaceTwo,
            Document doc, MEPCurve first, MEPCurve second)
        {
            // A null face returns Empty without calling CmdPipeAutoConnect.
            if (planarFaceOne == null || planarFaceTwo == null)
            {
                return TopologyRelateKindEnum.Empty;
            }

            return CmdPipeAutoConnect.SelectConnectTypeZAxis(planarFaceOne, planarFaceTwo, doc, first, second);
        }
    }
}
