using System;
using System.Collections.Generic;
using System.Web;

namespace SqlSiteMapProvider
{
    /// <summary>
    /// SiteMapNode 컬렉션 정렬을 처리하는 클래스
    /// </summary>
    public class SsmSiteMapNodeComparer : IComparer<SsmSiteMapNode>
    {
        /// <summary>
        /// 인자로 넘어온 두 SiteMapNode를 비교하는 메서드
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(SsmSiteMapNode x, SsmSiteMapNode y)
        {
            // MenuOrder 값으로 정렬
            return x.MenuOrder.CompareTo(y.MenuOrder);
        }
    }
}
