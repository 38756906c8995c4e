/*
 * Base class for the site-map node types; it adds a database id, parent id, menu order, icon path,
 * visibility flag and the raw classParam and instanceParam text of the node's row. Subclasses
 * answer the INodeEditable flags that GeneralSiteMapProvider reads while building. Parentable
 * decides whether the provider loads child rows under the node, and PropertyChangable decides
 * whether it may set Url, Title and Description from the row. SiteMapNodeBaseComparer orders nodes
 * by MenuOrder.
 */
using System;
using System.Collections.Generic;

namespace SqlSiteMap
{
    public interface INodeEditable
    {
        bool Parentable { get; }
        bool Editable { get; }
        bool PropertyChangable { get; }
    }

    /// <summary>
    /// SiteMapNode에 명시된 기본 속성외에 unique id와 메뉴 순서 속성을 추가로 
    /// 제공하는 GeneralSiteMapNode 클래스와 자식 노드로 표시될 게시글을 동적으로 변경하는
    /// BoardSiteMapNode 클래스 작성에 도움이 되는 클래스
    /// </summary>
    public abstract class SiteMapNodeBase : System.Web.SiteMapNode, INodeEditable
    {
        /// <summary>
        /// Stays -1 when the constructor without an id is used.
        /// </summary>
        private int _id = -1;
        private short _menuOrder = 0;
        private int _parentId;
        /// <summary>
        /// Defaults to true; the provider overwrites it from the visible column.
        /// </summary>
        private bool _visible = true;
        private string _iconFile;
        private string _classParam;
        private string _instanceParam;

        public abstract bool Parentable { get; }
        public abstract bool Editable { get; }
        public abstract bool PropertyChangable { get; }

        public int Id
        {
            get { return this._id; }
        }

        public string ClassParam
        {
            get { return this._classParam; }
        }

        public string InstanceParam
        {
            get { return this._instanceParam; }
        }

        public int ParentId
        {
            get { return _parentId; }
            set { _parentId = value; }
        }

        /// <summary>
        /// SiteMap 노드의 표시 순위를 설정하거나 얻습니다.
        /// </summary>
        public short MenuOrder
        {
            get { return this._menuOrder; }
            set { this._menuOrder = value; }
        }

        /// <summary>
        /// 웹 앱 디렉터리를기준으로 한 메뉴 아이콘 파일 경로를 설정합니다.
        /// </summary>
        public string IconFile
        {
            get { return this._iconFile; }
            set { this._iconFile = value; }
        }

        /// <summary>
        /// 메뉴에 표시여부 얻거나 설정합니다.
        /// </summary>
        public bool Visible
        {
            get { return this._visible; }
            set { this._visible = value; }
        }

        public SiteMapNodeBase(
            System.Web.SiteMapProvider provider, 
            string key,
            string classParam,
            string instanceParam)
            : base(provider, key)
        {
            this._classParam = classParam;
            // Stored without parsing; subclasses such as BoardSiteMapNode read InstanceParam
            // themselves.
            this._instanceParam = instanceParam;
        }

        public SiteMapNodeBase(
            System.Web.SiteMapProvider provider, 
            int id, string key,
            string classParam,
            string instanceParam)
            : base(provider, key)
        {
            this._id = id;
            this._classParam = classParam;
            this._instanceParam = instanceParam;
        }

        protected SiteMapProviderBase GetProvider()
        {
            // The cast throws InvalidCastException when the node was created for a provider that
            // does not derive from SiteMapProviderBase.
            return (SiteMapProviderBase)Provider;
        }
    }

    public class SiteMapNodeBaseComparer : IComparer<SiteMapNodeBase>
    {
        public int Compare(SiteMapNodeBase x, SiteMapNodeBase y)
        {
            // Sorts in ascending order, so MenuOrder 1 comes before 3 and equal values compare as
            // 0.
            return x.MenuOrder.CompareTo(y.MenuOrder);
        }
    }
}
