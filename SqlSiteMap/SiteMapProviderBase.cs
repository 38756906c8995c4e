using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Configuration;
using System.Collections.Specialized;

namespace SqlSiteMap
{
    /// <summary>
    /// Shared base for the SQL-backed providers: keeps the built root node and the board directory,
    /// and resolves board content pages to their board's child nodes.
    /// </summary>
    public abstract class SiteMapProviderBase : StaticSiteMapProvider
    {
        /// <summary>
        /// Null means the tree is not built; BuildSiteMap rebuilds whenever it finds null.
        /// </summary>
        protected SiteMapNodeBase _rootNode = null;
        protected string _connStrName = null;

        private string _boardRelativeDirectory = null;

        private string _contentPagePath = null;

        private NameValueCollection _configAttributes;
        /// <summary>
        /// SiteMap 프로바이더 설정 attributes을 가져옵니다.
        /// </summary>
        public NameValueCollection ConfigAttributes
        {
            get { return _configAttributes; }
        }

        /// <summary>
        /// 게시판 마스터 페이지를 트포함한 웹 사이트의 상대 경로를 가져오거나 설정합니다.
        /// </summary>
        public string BoardRelativeDirectory
        {
            get { return this._boardRelativeDirectory; }
            set { this._boardRelativeDirectory = value; }
        }

        /// <summary>
        /// SiteMapProvider를 다시 초기화하고 사이트 맵을 만듭니다.
        /// 다른 프로세서가 DB의 데이터를 변경 한 경우 SiteMapProvider를 다시 초기화해야합니다.
        /// ProviderHelper.UpdateSiteMap(SiteMapProvider provider) 메서드를 사용하세요.
        /// </summary>
        internal void UpdateSiteMap()
        {
            // Dropping the cached root is what forces BuildSiteMap to reload from the database
            // instead of returning the old tree; it is taken under BuildSiteMap's lock, so a build
            // in progress finishes its tree first.
            lock (this) _rootNode = null;
            BuildSiteMap();
        }

        /// <summary>
        /// SiteMapProvider이 사용하는 ConnectionStringName을 가져옵니다.
        /// </summary>
        internal string ConnectionStringName
        {
            get { return _connStrName; }
        }

        public override void Initialize(string name, NameValueCollection attributes)
        {
            base.Initialize(name, attributes);

            // The board directory is required because board node URLs and the content page path
            // are built from it.
            string boardRelativeDirectory = attributes["boardRelativeDirectory"];
            if (string.IsNullOrEmpty(boardRelativeDirectory))
                throw new ConfigurationErrorsException("GeneralSiteMapProvider 프로바이더는 "
                    + "구성파일에 boardRelativeDirectory 속성을 지정해야 합니다.");

            this._boardRelativeDirectory = attributes["boardRelativeDirectory"];
            // Removed so the remaining attributes, kept as ConfigAttributes, hold only settings
            // read later by nodes.
            attributes.Remove("boardRelativeDirectory");

            this._configAttributes = attributes;
        }

        internal void AddNodeWithProvider(SiteMapNode node, SiteMapNode parentNode)
        {
            base.AddNode(node, parentNode);
        }

        public override SiteMapNode CurrentNode
        {
            get
            {
                // [게시판 리스트] 페이지를 표시하는 보드 노드에는 쿼리 스트링이 없어
                // 보드 내 게시글을 선택할 수 없으므로 재정의하면 쿼리 스트링을 포함한
                // 보드 노드도 선택 할 수 있게 됩니다.

                HttpContext context = HttpContext.Current;
                // 첫 요청일 때 한 번만 호출됨
                if (this._contentPagePath == null)
                {
                    // Computed once per provider from the first request's page, so it assumes the
                    // first request is served by a Page; otherwise page is null and this throws.
                    this._contentPagePath = this._boardRelativeDirectory + "Content.aspx";
                    Page page = context.CurrentHandler as Page;
                    this._contentPagePath = page.ResolveUrl(this._contentPagePath).ToLower();
                }

                string currentNodeUrl = context.Request.FilePath;
                // Only Content.aspx under the board directory is remapped; every other page falls
                // through to the default lookup.
                if (this._contentPagePath.Equals(currentNodeUrl.ToLower()))
                {
                    // Matches the dummy child node's URL, which is Content.aspx?board=N, so the
                    // lookup finds the node registered under the board.
                    currentNodeUrl += "?board=" + context.Request.QueryString["board"];
                    SiteMapNode node = this.FindSiteMapNode(currentNodeUrl);
                    if (node != null && node.ParentNode is BoardSiteMapNode)
                    {
                        // A more specific node from ResolveSiteMapNode wins over the dummy node
                        // when one exists.
                        SiteMapNode resolvedNode = this.ResolveSiteMapNode(context);
                        if (resolvedNode != null)
                            node = resolvedNode;

                        // Returning null hides the current node from users whose roles do not
                        // allow it, instead of falling back to the default lookup.
                        if (node.IsAccessibleToUser(context))
                            return node;
                        return null;
                    }
                }

                return base.CurrentNode;
            }
        }
    }
}
