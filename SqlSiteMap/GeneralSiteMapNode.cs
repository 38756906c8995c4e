using System.Web;

namespace SqlSiteMap
{
    /// <summary>
    /// 기존 SiteMapNode 클래스를대체하는 SiteMapNodeBase를 상속 받아 만들어지며,
    /// id별로 표시 순서를 지정할 수 있는 속성을 추가 제공합니다.
    /// </summary>
    public class GeneralSiteMapNode : SiteMapNodeBase
    {
        /// <summary>
        /// A regular menu node: it can hold children and take its title, URL and description from
        /// the database.
        /// </summary>
        private bool _editable = true;

        public override bool Parentable { get { return true; } }
        public override bool PropertyChangable { get { return true; } }
        public override bool Editable
        {
            get { return this._editable; }
        }


        /// <summary>
        /// Board nodes clear this for the dummy node and post nodes they create.
        /// </summary>
        internal void SetEditable(bool editable)
        {
            this._editable = editable;
        }

        /// <summary>
        /// 지정된 SiteMapProvider를 사용하여 SiteMapNode 클래스의 새 인스턴스를 초기화하고, 
        /// 고유 식별자, 표시 순서를 설정합니다.
        /// </summary>
        public GeneralSiteMapNode(System.Web.SiteMapProvider provider, int id, string key,
            string classParam,
            string instanceParam)
            : base(provider, id, key, classParam, instanceParam)
        {
        }
    }
}
