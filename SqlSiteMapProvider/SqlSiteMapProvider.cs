using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace SqlSiteMapProvider
{
    #region << Provider 클래스 >>
    /// <summary>
    /// SiteMapNode객체의 생성과 정렬을 처리하는 프로바이더
    /// </summary>
    public class SqlSiteMapProvider : StaticSiteMapProvider
    {
        private SsmSiteMapNode _rootNode = null; 	    //사용이후 NULL로 초기화 해줌                                  
        private string _connStr = null;					//연결문자열
        private string _connStrName = null;				//연결문자열의 명칭
        /// <summary>
        /// Guards Initialize from running twice and BuildSiteMap from running before Initialize.
        /// </summary>
        private bool _initialized = false;				//한번만 초기화 할수 있도록 하는 변수
        private bool _isNotEditMode = true;

        #region << 생성자 >>

        public SqlSiteMapProvider() { }
        public SqlSiteMapProvider(bool notEditable) { _isNotEditMode = notEditable; }
        #endregion

        #region << 속성 >>
        // 이벤트 없이 GET속성을 제공하는 멤버
        /// <summary>
        /// 연결문자열의 명칭을 알려준다.
        /// </summary>
        internal string ConnectionStringName
        {
            get { return _connStrName; }
        }
        #endregion

        #region << BuildSiteMap메서드를 바인딩 하기 위한 코드 >>
        /// <summary>
        /// BuildSiteMap()메서들 호출하고 생성된 루트 노드를 반환합니다.
        /// </summary>
        /// <returns></returns>
        protected override SiteMapNode GetRootNodeCore()
        {
            return BuildSiteMap();
        }
        #endregion

        #region << 초기화 메서드 >>
        /// <summary>
        /// 공급자를 초기화 해주는 역할을 담당합니다.
        /// </summary>
        /// <param name="name">프로바이더의 고유한 값입니다.</param>
        /// <param name="attributes">명시된 값의 컬렉션 입니다.</param>
        public override void Initialize(string name, NameValueCollection attributes)
        {
            if (_initialized)
                throw new InvalidOperationException("초기화를 두번 이상 수행할 수 없습니다.");

            _connStrName = attributes["connectionStringName"];
            if (string.IsNullOrEmpty(_connStrName))
                throw new ConfigurationErrorsException("프로바이더 설정에 " +
                                                       "connectionStringName" +
                                                       " 속성이 지정되지 않았습니다");

            // Throws NullReferenceException if no connection string with this name is configured.
            _connStr = ConfigurationManager.ConnectionStrings[_connStrName].ConnectionString;

            base.Initialize(name, attributes);
            // Set only after base.Initialize succeeds, so a failed attempt can be retried.
            _initialized = true;
        }
        #endregion

        #region << 부모 메서드 재정의-Provider.Clear() >>
        /// <summary>
        /// 기존의 사이트맵의 현재 상태를 초기화
        /// 변경사항을 반영시키기 위해 내부 사이트맵을 지운다
        /// </summary>
        protected override void Clear()
        {
            lock (this)
            {
                // Dropping the cached root forces the next BuildSiteMap call to reload from the
                // database.
                _rootNode = null;
                base.Clear();
            }
        }
        #endregion

        #region << 사이트맵의 노드들을 생성하기 위한 메서드 >>
        /// <summary>
        /// 사이트맵의 노드들을 생성 메서드
        /// </summary>
        /// <returns></returns>
        public override SiteMapNode BuildSiteMap()
        {
            lock (this) //=============================================  LOCK시작
            {                
                if (!_initialized)
                    throw new Exception("초기화 전에 BuildSiteMap 메서드를 호출 할수 없습니다.");

                // The tree is built once and cached; later calls return the cached root until
                // Clear or UpdateSiteMap resets it.
                if (_rootNode != null) return _rootNode;
                // Removes nodes left from a previous build so AddNode does not meet duplicate
                // keys.
                Clear();
                int rootID = -1;
                // SiteMap의 노드들을 구성하기 위한 자료 읽기
                using (SqlConnection conn = new SqlConnection(_connStr))
                {
                    SqlCommand cmd = new SqlCommand("SSM_GetRootNode", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@checkVisible", SqlDbType.Bit).Value = _isNotEditMode;

                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // 데이터베이스에서 읽어온 SiteMap 기본 노드 설정
                        if (reader.Read())
                        {
                            // Casts assume the procedure returns non-null id, url, title,
                            // menuOrder, parentId and visible columns; NULL in any of them throws
                            // InvalidCastException.
                            rootID = (int)reader["id"];
                            string url = (string)reader["url"];
                            // An empty url would give duplicate keys across nodes, so the numeric
                            // id is used as the key instead, e.g. id 7 gets key "7".
                            _rootNode = new SsmSiteMapNode(this, rootID, (string.IsNullOrEmpty(url)) ? rootID.ToString() : url);
                            _rootNode.Url = url;
                            // An empty Url is turned into null so the node counts as having no
                            // link.
                            if (_rootNode.Url.Equals(string.Empty)) _rootNode.Url = null;
                            _rootNode.Title=(string)reader["title"];
                            _rootNode.Description = (reader["description"]==DBNull.Value)?"":(string)reader["description"];
                            _rootNode.IconFile = (reader["iconFile"]==DBNull.Value)?"":(string)reader["iconFile"];
                            _rootNode.MenuOrder = (Int16)reader["menuOrder"];
                            _rootNode.ParentId = (int)reader["parentId"];
                            _rootNode.Visible = (bool)reader["visible"];
                            _rootNode.ReadOnly = _isNotEditMode;
                            // 메소드에 의해 _rootNode 객체는 SiteMap의 RootNode로 지정됩니다.
                            AddNode(_rootNode);
                        }

                    }
                }
                // If the procedure returns no row, the map stays empty and null is returned.
                if (_rootNode != null)
                    AddChildren(_rootNode, rootID);
                return _rootNode;

            }//=========================================================== LOCK끝
        }        

        /// <summary>
        /// 재귀 호출을 이용하여 parentNode의 모든 자식 요소들을 구성 한다
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="parentID"></param>
        void AddChildren(SiteMapNode parentNode, int parentID)
        {
            // SqlDataAdapter.Fill opens and closes the connection itself, so no Open call is
            // needed here.
            SqlConnection conn = new SqlConnection(_connStr);
            SqlCommand cmd = new SqlCommand("SSM_GetNodeByParentId");
            SqlDataAdapter adp = new SqlDataAdapter();

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = conn;
            cmd.Parameters.Add("@parentId", SqlDbType.Int).Value = parentID;
            cmd.Parameters.Add("@checkVisible", SqlDbType.Bit).Value = _isNotEditMode;
            adp.SelectCommand = cmd;

            DataTable dt = new DataTable();
            adp.Fill(dt);

            foreach (DataRow row in dt.Rows)
            {
                int id = (int)row["id"];
                string url = (string)row["url"];
                // Same key rule as the root: an empty url falls back to the id so sibling keys
                // stay distinct.
                SsmSiteMapNode childNode = new SsmSiteMapNode(this, id, (string.IsNullOrEmpty(url)) ? id.ToString() : url);
                childNode.Url = url;
                if (childNode.Url.Equals(string.Empty)) childNode.Url = null;
                childNode.Title = (string)row["title"];
                childNode.Description = (row["description"] == DBNull.Value) ? "" : (string)row["description"];
                childNode.IconFile = (row["iconFile"] == DBNull.Value) ? "" : (string)row["iconFile"];
                childNode.MenuOrder = (Int16)row["menuOrder"];
                childNode.ParentId = (int)row["parentId"];
                childNode.Visible = (bool)row["visible"];
                childNode.ReadOnly = _isNotEditMode;
                AddNode(childNode, parentNode);
                // Recursion is depth-first with one query per node; a parentId cycle in the data
                // would recurse without end.
                AddChildren(childNode, id);
            }
        }
        #endregion

        #region << UpdateSiteMap() 메서드 >>
        /// <summary>
        /// 변경된 데이터 베이스 값을 사이트 맵에 반영하고자 할때 사용.
        /// </summary>
        internal void UpdateSiteMap()
        {
            // Taken under BuildSiteMap's lock, so a build in progress finishes its tree first.
            lock (this) _rootNode = null;
            BuildSiteMap();
        }
        #endregion
    }
    #endregion

    #region <<사이트맵제공자 헬퍼메서드 클래스 >>
    /// <summary>
    /// 사이트맵 제공자 헬퍼메서드 제공 클래스
    /// </summary>
    public class ProviderHelper
    {
        /// <summary>
        /// 인자로 받은 프로바이더를 이용하여 DB의 변경사항을 프로바이더에 반영하는 메서드
        /// </summary>
        /// <param name="provider"></param>
        public static void UpdateSiteMap(SiteMapProvider provider)
        {
            ((SqlSiteMapProvider)provider).UpdateSiteMap();
        }
        /// <summary>
        /// 인자로 받은 프로바이더의 연결문자열 명칭을 반환하는 메서드
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public static string GetConnectionStringName(SiteMapProvider provider)
        {
            // The cast throws InvalidCastException when the provider is not a SqlSiteMapProvider.
            return ((SqlSiteMapProvider)provider).ConnectionStringName;
        }
    }
    #endregion    
}
