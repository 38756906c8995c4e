using System.Web;

namespace SqlSiteMap
{
    /// <summary>
    /// Static entry points for callers that only hold a SiteMapProvider; both casts throw
    /// InvalidCastException unless the provider derives from SiteMapProviderBase.
    /// </summary>
    public class ProviderHelper
    {
        /// <summary>
        /// SiteMapProvider의 UpdateSiteMap 메서드를 호출합니다.
        /// </summary>
        public static void UpdateSiteMap(SiteMapProvider provider)
        {
            ((SiteMapProviderBase)provider).UpdateSiteMap();
        }
        /// <summary>
        /// SiteMapProvider이 사용하는 SqlConnection의 ConnectionStringName을 얻습니다.
        /// </summary>
        public static string GetConnectionStringName(SiteMapProvider provider)
        {
            return ((SiteMapProviderBase)provider).ConnectionStringName;
        }
    }

}
