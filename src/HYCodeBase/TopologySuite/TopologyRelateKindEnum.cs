namespace HYCodeBase.TopologySuite
{
    /// <summary>
    /// 两个轮廓的拓扑关系
    /// </summary>
    public enum TopologyRelateKindEnum
    {
        /// <summary>
        /// 未求得关系
        /// </summary>
        Empty,
        /// <summary>
        /// 轮廓重合
        /// </summary>
        Relateless,
        /// <summary>
        /// 部分重叠
        /// </summary>
        Crosses,
        /// <summary>
        /// 一个轮廓在另一个之内
        /// </summary>
        Contains,
        /// <summary>
        /// 在另一个轮廓之内
        /// </summary>
        Within,
        /// <summary>
        /// 相离或相接
        /// </summary>
        Disjoint
    }
}
