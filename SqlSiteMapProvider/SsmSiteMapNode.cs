using System;
using System.Web;

namespace SqlSiteMapProvider
{
    /// <summary>
    /// MS SiteMapNode의 기능을 확장한 노드 클래스
    /// </summary>
    public class SsmSiteMapNode : SiteMapNode
    {
        #region << 키값을 기반으로 하는 생성자 >>
        /// <summary>
        /// 프로바이더와 키를 인자로 받는 생성자
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="key"></param>
        public SsmSiteMapNode(SiteMapProvider provider, string key) : base(provider, key) { }
        /// <summary>
        /// 프로바이더와 노드ID, 키를 인자로 받는 생성자
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="id"></param>
        /// <param name="key"></param>
        public SsmSiteMapNode(SiteMapProvider provider, int id, string key) : base(provider, key)
        {
            // Id is set only through this constructor; a node built with the key-only constructor
            // keeps the default of -1.
            _id = id;
        }
        #endregion

        #region << 변수 >>
        // 기본 사용소스
        private int _parentId;
        /// <summary>
        /// Siblings are sorted by this value through SsmSiteMapNodeComparer; equal values give no
        /// defined order between them.
        /// </summary>
        private short _menuOrder;
        /// <summary>
        /// The provider stores an empty string here rather than null when the database column is
        /// NULL.
        /// </summary>
        private string _iconFile;
        //추가 포인트
        private int _id = -1;
        /// <summary>
        /// Nodes default to visible; the provider overwrites this from the database column when it
        /// builds each node.
        /// </summary>
        private bool _visible = true;
        #endregion

        #region << 속성 >>
        // 이벤트 없이 GET속성을 제공하는 멤버
        public int Id
        {
            get { return _id; }            
        }

        /// <summary>
        /// 부모 노드의 ID값
        /// </summary>
        public int ParentId
        {
            get { return _parentId; }
            set { _parentId = value; }
        }
        /// <summary>
        /// 형제끼리 뜨는 메뉴의 순서를 나타내는 숫자 
        /// </summary>
        public Int16 MenuOrder
        {
            get { return _menuOrder; }
            set { _menuOrder = value; }
        }
        /// <summary>
        /// 메뉴 이미지 파일 경로
        /// </summary>
        public string IconFile
        {
            get { return _iconFile; }
            set { _iconFile = value; }
        }
        /// <summary>
        /// 메뉴 화면에 출력할지 출력하지 않을지 여부값
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        #endregion

    }
}
