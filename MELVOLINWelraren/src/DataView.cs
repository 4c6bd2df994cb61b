using MELVOLIN.Welraren.Engine;
using System.Windows.Automation;
using MELVOLIN.Welraren.Controls;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// 数据视图结构
    /// </summary>
    public class DataView
    {
        /// <summary>
        /// 图形元素
        /// </summary>
        public MarkedLabel[] Graphs { get; set; }
        /// <summary>
        /// 详情元素
        /// </summary>
        public MarkedLabel[] Details { get; set; }
        /// <summary>
        /// 实例化数据视图
        /// </summary>
        /// <param name="graphs">图形元素</param>
        /// <param name="details">详情元素</param>
        public DataView(MarkedLabel[] graphs, MarkedLabel[] details)
        {
            // Both arrays are kept by reference with no null check, so later changes to the
            // caller's arrays show up here.
            Graphs = graphs;
            Details = details;
        }
    }
}
