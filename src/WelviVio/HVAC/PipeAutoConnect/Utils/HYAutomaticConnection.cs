/*
 * Joins two, three or four selected cable trays in a Revit document by trying a fixed sequence of
 * fitting strategies until one reports success. NewAutomaticConnect picks a path from the tray
 * count. The two- and three-tray paths wrap most attempts in their own try block, so an exception
 * just moves on to the next strategy. Between attempts the trays are looked up again from the
 * document by integer id through GetSelCableTrays. GetllTeeBranch then reorders them, with the
 * main tray duplicated at the front, before they go to the tee and cross calls on
 * HYCableTrayConnect. dAngle and bIsHoriVert are set on the instance before calling, and they
 * decide which attempts run and with what angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Connectors;
using WelviVio.HVAC.RiserAutoConnectUtils;
using WelviVio.Revit;

namespace WelviVio.HVAC.PipeAutoConnect.Utils
{
    /// <summary>
    /// 自动连接接口类
    /// </summary>
    public class HYAutomaticConnection
    {
        /// <summary>
        /// Angle in radians, by default π/2 (a right angle), passed to AngledConnector,
        /// RiserAutoConnectUtil and HYCableTrayConnect.dAngle in the two-tray path.
        /// </summary>
        public double dAngle = Math.PI / 2;
        /// <summary>
        /// When true, the two-tray path tries the riser connection before every other strategy.
        /// </summary>
        public bool   bIsHoriVert=false;
        /// <summary>
        /// 新的自动连接
        /// </summary>
        /// <param name="cableTrays"></param>
        /// <returns></returns>
        public bool NewAutomaticConnect(IList<CableTray> cableTrays)
        {
            bool   bFlag=true;
            // The document is read from the first tray, so the list must hold at least one element
            // or the indexer throws.
            var    doc=cableTrays[0].Document;
            var    pipeConnect=new HYCableTrayConnect();

            // Only counts 2, 3 and 4 run a connection strategy.
            switch (cableTrays.Count)
            {
                case 2:
                    bFlag=NewTwoTrayConnect(doc,pipeConnect,cableTrays);
                    break;
                case 3:
                    bFlag=NewThreeTrayConnect(doc,pipeConnect,cableTrays);
                    break;
                case 4:
                    bFlag=NewFourTrayConnect(pipeConnect, cableTrays);
                    break;
                default:
                    break;
            }

            return bFlag;
        }

        #region 连接风管
        /// <summary>
        /// 新的两线管连接
        /// </summary>
        /// <param name="cableTrays"></param>
        /// <returns></returns>
        private bool NewTwoTrayConnect(Document doc,HYCableTrayConnect pipeConnect, IList<CableTray> cableTrays)
        {
            bool  bFlag      = false;
            // The integer ids are kept so later attempts can reload the trays from the document by
            // id instead of reusing the objects passed in.
            var   id         = cableTrays[0].Id.IntegerValue;
            var   id1        = cableTrays[1].Id.IntegerValue;
          var   curList    = cableTrays.Cast<MEPCurve>().ToList();
          //从上往下连接
          if (bIsHoriVert)
          {
            // An exception here is swallowed and bFlag stays false, so control falls through to
            // the angled connector.
            try
            {
              var connectUtil = new RiserAutoConnectUtil(curList);
              bFlag = connectUtil.AutoConnectTwoMepWithAngle(curList, this.dAngle);
            }
            catch (Exception e)
            {
              
            }
            if (bFlag) return bFlag;
          }
            //平行直管
            try
            {
              // The angled connector gets the caller's original list; the later attempts work on
              // reloaded lists.
              var  objParallelLine         = new AngledConnector() { Angle=this.dAngle };
              bFlag                        = objParallelLine.TryConnect(cableTrays);
            }
            catch(Exception e)
            {
              
            }
            if (bFlag) return bFlag;
            //不同心管连接中间
            try
            {
                int nID = 0;
                // The reloaded list follows the order of the document's cable tray collection, not
                // the order id, id1, so the two trays may come back swapped.
                cableTrays = GetSelCableTrays(doc, id, id1);
                if (cableTrays.Count == 2)
                {
                    var line1 = cableTrays[0];
                    var line2 = cableTrays[1];
                    var curve1 = (line1.Location as LocationCurve).Curve;
                    var curve2 = (line2.Location as LocationCurve).Curve;

                    // A single intersection point that lies on both lines means the trays already
                    // meet. The throw below is caught by this block's catch, which skips the tee
                    // attempt with bFlag still false.
                    curve1.Intersect(curve2, out IntersectionResultArray resultArray);
                    if (resultArray != null && resultArray.Size ==1)
                    {
                        var hyline1 = new HYLine(curve1 as Line);
                        var hyline2 = new HYLine(curve2 as Line);
                        if (hyline1.IsPointOnLine(resultArray.get_Item(0).XYZPoint) && hyline2.IsPointOnLine(resultArray.get_Item(0).XYZPoint))
                        {
                            throw new ArgumentNullException("已经是连续的线了");
                        }
                    }
                }
               

                // With true, GetllTeeBranch returns three entries: the main tray twice, then the
                // branch.
                var cableTraysT = GetllTeeBranch(true, cableTrays);
                bFlag   = pipeConnect.NewTeeFitting(cableTraysT, ref nID);
            }
            catch (Exception e)
            {
               
            }
            if (bFlag) return bFlag;
            //不同心管连接头部
            try
            {
                //重新选择管线
                cableTrays      = GetSelCableTrays(doc, id, id1);
                // With false and two trays, the list becomes [tray0, tray0, tray1, tray1] for the
                // cross fitting.
                var cableTraysT = GetllTeeBranch(false, cableTrays);
                bFlag           = pipeConnect.NewCrossFitting(cableTraysT);
            }
            catch (Exception e)
            {
                
            }

            if (bFlag) return bFlag;

            //存在高度的同心管连接中间
            try
            {
                //重新选择管线
                cableTrays         = GetSelCableTrays(doc, id, id1);
                var cableTraysT    = GetllTeeBranch(true, cableTrays);
                // dAngle must be copied onto pipeConnect before this call, because the level-aware
                // fittings read it from there.
                pipeConnect.dAngle = this.dAngle;
                bFlag              = pipeConnect.NewTeeFittingHasLevel(cableTraysT);
            }
            catch (Exception e)
            {
                
            }
            if (bFlag) return bFlag;
            //存在高度的转角处理
            try
            {
                pipeConnect.dAngle = this.dAngle;
                // This attempt reuses the list from the previous reload rather than fetching it
                // again.
                bFlag              = pipeConnect.NewElbowFittingHasLevel(cableTrays);
            }
            catch (Exception e)
            {
                
            }
            if (bFlag) return bFlag;
            //转角处理
            try
            {
                // Last resort: a plain elbow, whose result is returned whether or not it succeeds.
                cableTrays    = GetSelCableTrays(doc, id, id1);
                bFlag         = pipeConnect.NewElbowFitting(cableTrays);
            }
            catch (Exception e)
            {
                
            }

            return bFlag;
        }

        /// <summary>
        /// 三线管连接
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="pipeConnect"></param>
        /// <param name="cableTrays"></param>
        /// <returns></returns>
        private bool NewThreeTrayConnect(Document doc,HYCableTrayConnect pipeConnect,IList<CableTray> cableTrays)
        {
            bool bFlag  = false;
            var  id     = cableTrays[0].Id.IntegerValue;
            var id1     = cableTrays[1].Id.IntegerValue;
            var  id2    = cableTrays[2].Id.IntegerValue;
            
            //三线管转异径三通
            try
            {
                // The three trays are expanded to four entries, with the main tray first and
                // duplicated, before the cross fitting is tried.
                var cableTraysT = GetllTeeBranch(false, cableTrays, 3);
                bFlag           = pipeConnect.NewCrossFitting(cableTraysT);
            }
            catch (Exception e)
            {
                
            }
            if (bFlag) return bFlag;
            //重新选择管线
            
            int nID=0;
            var tempTrays =  GetSelCableTrays(doc, id, id1, id2);
            // This tee call is outside any try block, so its exceptions reach the caller.
            bFlag         =  pipeConnect.NewTeeFitting(tempTrays, ref nID);

            return bFlag;
        }

       

        /// <summary>
       /// 新的四线管连接处理
       /// </summary>
       /// <param name="cableTrays"></param>
       /// <returns></returns>
        private bool NewFourTrayConnect(HYCableTrayConnect pipeConnect, IList<CableTray> cableTrays)
        {
            // The four trays go to the cross fitting unchanged, in the caller's order.
            return pipeConnect.NewCrossFitting(cableTrays);
        }

        /// <summary>
      ///  处理中间管线和旁边管线
      /// </summary>
      /// <param name="bIsSame"></param>
      /// <param name="cableTrays"></param>
      /// <param name="nSize"></param>
      /// <returns></returns>
        private IList<CableTray> GetllTeeBranch(bool bIsSame, IList<CableTray> cableTrays, int nSize = 2)
        {
            var  tempTrays       = new List<CableTray>();
          HYCableTray<CableTray> tray1  = new HYCableTray<CableTray>(cableTrays[0]);
          HYCableTray<CableTray> tray2  = new HYCableTray<CableTray>(cableTrays[1]);
          // When bIsSame is true, the result has three entries and nSize is ignored; the tray that
          // the other tray's end meets in its middle comes first, twice.
          if (bIsSame)
          {
                //判断哪根管线是旁边管线

                if (IsSideTraySame(tray1, tray2))
                {
                    //第一根管线处理为中间管线
                    tempTrays.Add(cableTrays[0]);
                    tempTrays.Add(cableTrays[0]);
                    tempTrays.Add(cableTrays[1]);
                }
                else
                {
                    tempTrays.Add(cableTrays[1]);
                    //第二根管线处理为中间管线
                    tempTrays.Add(cableTrays[1]);
                    tempTrays.Add(cableTrays[0]);
                }



                return tempTrays;
            }

            // For two trays without the same-side check, both trays are simply doubled in place.
            if (nSize == 2)
            {
                tempTrays.Add(cableTrays[0]);
                tempTrays.Add(cableTrays[0]);
                tempTrays.Add(cableTrays[1]);
                tempTrays.Add(cableTrays[1]);


                return tempTrays;
            }
          // The three-tray case needs a third element; with fewer, this indexer throws.
          HYCableTray<CableTray> tray3 = new HYCableTray<CableTray>(cableTrays[2]);
          // The checks run in order, so tray1 wins when it qualifies, then tray2, and otherwise
          // tray3.
          if (IsSideTraySame(tray1,tray2)|| IsSideTraySame(tray1, tray3))
            {
                tempTrays.Add(tray1.CableTray);
                tempTrays.Add(tray1.CableTray);
                tempTrays.Add(tray2.CableTray);
                tempTrays.Add(tray3.CableTray);
            }
            else if (IsSideTraySame(tray2, tray3) || IsSideTraySame(tray2, tray1))
            {
                tempTrays.Add(tray2.CableTray);
                tempTrays.Add(tray2.CableTray);
                tempTrays.Add(tray1.CableTray);
                tempTrays.Add(tray3.CableTray);
            }
            else
            {
                tempTrays.Add(tray3.CableTray);
                tempTrays.Add(tray3.CableTray);
                tempTrays.Add(tray1.CableTray);
                tempTrays.Add(tray2.CableTray);

                
            }

            return tempTrays;
        }

        private bool IsSideTraySame(HYCableTray<CableTray> tray1, HYCableTray<CableTray> tray2)
        {
            // The point GetLineProject returns for tray2's end point is compared with tray1's two
            // ends. For example, if tray1 runs from (0,0,0) to (10,0,0) and that point is (4,0,0),
            // vec1 is (-1,0,0) and vec2 is (1,0,0), so they are opposite and the result is true. A
            // point at (12,0,0) gives two vectors pointing the same way, and the result is false.
            // Only tray2's end point is tested, not its start.
            var ptJoint =tray1.GetLineProject(tray2.EndXYZ);
            var bFlag   = false;
            var vec1    = (tray1.StartXYZ - ptJoint).Normalize();
            var vec2    = (tray1.EndXYZ - ptJoint).Normalize();
            // The 0.01 tolerance applies to the normalized direction vectors, not to distances.
            if (vec1.IsAlmostEqualTo(-vec2, 0.01))
            {
                bFlag = true;
            }


            return bFlag;
        }
        #endregion

        #region 新的连接
        /// <summary>
        /// 根据传入的id查找3需要处理的风管
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="id"></param>
        /// <param name="id1"></param>
        /// <returns></returns>
        public List<CableTray> GetSelCableTrays(Document doc, int id, int id1)
        {
            //同一管件族类型的连接件进行管件连接
            var cableTrays = new List<CableTray>();

            // Every cable tray in the document is scanned in collector order until both ids are
            // found.
            var  trays     = RevitFilter.GetElementsOfType(doc, typeof(CableTray)).ToElements();
            int  nCount    = 0;
            foreach (var tray in trays)
            {
                var cableTray = tray as CableTray;
                if (cableTray.Id.IntegerValue == id)
                {
                    cableTrays.Add(cableTray);
                    nCount++;
                }
                else if (cableTray.Id.IntegerValue == id1)
                {
                    cableTrays.Add(cableTray);
                    nCount++;
                }
                else if (nCount==2)
                {
                    break;

                }
            }

            return cableTrays;
        }

        /// <summary>
        /// 根据传入的id查找3需要处理的风管
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="id"></param>
        /// <param name="id1"></param>
        /// <param name="id2"></param>
        /// <returns></returns>
        public List<CableTray> GetSelCableTrays(Document doc, int id, int id1, int id2)
        {
            //同一管件族类型的连接件进行管件连接
            var cableTrays = new List<CableTray>();
            
            // Same scan as the two-id overload, stopping after three matches; missing ids give
            // fewer than three entries.
            var  trays     = RevitFilter.GetElementsOfType(doc, typeof(CableTray)).ToElements();
            int  nCount    = 0;
            foreach (var tray in trays)
            {
                var cableTray = tray as CableTray;
                if (cableTray.Id.IntegerValue == id)
                {
                    cableTrays.Add(cableTray);
                    nCount++;
                }
                else if (cableTray.Id.IntegerValue == id1)
                {
                    cableTrays.Add(cableTray);
                    nCount++;
                }
                else if (cableTray.Id.IntegerValue == id2)
                {
                    cableTrays.Add(cableTray);
                    nCount++;
                }
                else if (nCount == 3)
                {
                    break;

                }
            }

            return cableTrays;
        }
        #endregion
    }
}
