/*
 * Builds and caches a site-map tree from SQL Server stored procedures on top of
 * StaticSiteMapProvider. Initialize resolves the connection string and the allowAllUserIfEmptyUrl
 * flag, removes both from the attributes, and passes the rest to SiteMapProviderBase, which keeps
 * them as ConfigAttributes for node constructors. BuildSiteMap, reached through GetRootNodeCore or
 * UpdateSiteMap, holds a lock on the provider and returns the cached root if there is one.
 * Otherwise it reads the root row with SM_GetRootNode and walks its descendants depth first
 * through AddChildren and SM_GetNodeByParentId. Each row names the node type to create by
 * reflection, and the edit-mode flag decides both the @checkVisible argument and whether nodes
 * become read-only.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Security;
using System.Collections.Specialized;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace SqlSiteMap
{
    /// <summary>
    /// Sql Server 데이터베이스를 데이터 소스로 사용하는 SiteMap을 공급합니다.
    /// </summary>
    public class GeneralSiteMapProvider : SiteMapProviderBase
    {
        /// <summary>
        /// Resolved once in Initialize and reused by every query of a build.
        /// </summary>
        private string _connStr = null;

        private bool _initialized = false;

        private bool _isNotEditMode = true;

        private bool _allowAllUserIfEmptyUrl = false;

        protected override SiteMapNode GetRootNodeCore()
        {
            return BuildSiteMap();
        }

        /// <summary>
        /// SiteMapProvider 객체와 연관된 값이 저장된 NameValueCollection을 사용하여 SiteMapProvider 객체를 초기화합니다.
        /// </summary>
        /// <remarks>
        /// GeneralSiteMapProvider 사용하려면 반드시 구성 파일에서 connectionStringName 특성을 지정해야합니다.
        /// 구성파일 지정 예 :
        ///        &lt;siteMap defaultProvider="GeneralSiteMapProvider"&gt;
        ///            &lt;providers&gt;
        ///                &lt;add name="GeneralSiteMapProvider" 
        ///                    type="SqlSiteMap.GeneralSiteMapProvider" 
        ///                    connectionStringName="MainDB"
        ///                    boardRelativeDirectory="/MVC2/Board/" /&gt;
        ///            &lt;/providers&gt;
        ///        &lt;/siteMap&gt;
        /// </remarks>
        public override void Initialize(string name, NameValueCollection attributes)
        {
            // A second call throws, so the connection settings cannot change after the first
            // initialization.
            if (_initialized)
                throw (new InvalidOperationException("초기화를 두번 이상 수행할 수 없습니다."));

            this._connStrName = attributes["connectionStringName"];
            if (string.IsNullOrEmpty(this._connStrName))
                throw (new ConfigurationErrorsException(
                    "프로바이더 설정에 connectionStringName 속성이 지정되지 않았습니다"));

            // Removing it here keeps it out of the ConfigAttributes that the base call stores.
            attributes.Remove("connectionStringName");
            // A name missing from the connectionStrings section gives a null entry here, so
            // reading ConnectionString throws.
            this._connStr = ConfigurationManager.ConnectionStrings[this._connStrName].ConnectionString;

            string strAllowAllUserIfEmptyUrl = attributes["allowAllUserIfEmptyUrl"];
            if (!string.IsNullOrEmpty(strAllowAllUserIfEmptyUrl))
            {
                // Only "true" in any letter case enables it: "True" does, while "yes" and "1" do
                // not.
                this._allowAllUserIfEmptyUrl = strAllowAllUserIfEmptyUrl.ToLower().Equals("true");
                attributes.Remove("allowAllUserIfEmptyUrl");
            }

            // The base call requires boardRelativeDirectory and keeps the remaining attributes,
            // such as boardSiteMapNode_MaximumChildNodes, for BoardSiteMapNode.
            base.Initialize(name, attributes);
            _initialized = true;
        }

        protected override void Clear() {
            // This takes the same lock as BuildSiteMap; because the lock is reentrant, the call
            // from inside BuildSiteMap does not block.
            lock (this) {
                this._rootNode = null;
                base.Clear();
            }
        }

        public override SiteMapNode BuildSiteMap() {
            lock (this) 
            {
                // Calling before Initialize throws, since the connection string is not yet known.
                if (!_initialized)
                    throw (
                        new Exception("초기화 전에 BuildSiteMap 메서드를 호출 할수 없습니다."));

                // 이미 Build 작업이 완료됨
                if (this._rootNode != null)
                    return this._rootNode;

                // Removes every node from the base tables so the rebuild does not add keys or URLs
                // that are already registered.
                Clear();

                int rootNodeId = -1;
                SqlConnection conn = new SqlConnection(this._connStr);

                SqlCommand cmd = new SqlCommand("SM_GetRootNode", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Passes the edit-mode flag, so read mode sends 1 and edit mode sends 0.
                cmd.Parameters.Add("@checkVisible", SqlDbType.Bit).Value = this._isNotEditMode;

                SqlDataReader reader = null;

                try
                {
                    conn.Open();
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        rootNodeId = (int)reader["id"];
                        string url = reader["url"] == DBNull.Value ? null : (string)reader["url"];

                        string key = rootNodeId.ToString();
                        string classParam = reader["classParam"] == DBNull.Value ? null : (string)reader["classParam"];
                        string nodeObjectParam = reader["nodeObjectParam"] == DBNull.Value ? null : (string)reader["nodeObjectParam"];

                        // The objectName column chooses the node class; a BoardSiteMapNode
                        // constructor already queries its board at this point.
                        this._rootNode = CreateSiteMapNodeObject(
                            (string)reader["objectName"], rootNodeId, key, classParam, nodeObjectParam);

                        this._rootNode.Url = url;
                        if (string.IsNullOrEmpty(this._rootNode.Url)) this._rootNode.Url = null;

                        this._rootNode.Title = (string)reader["title"];
                        this._rootNode.Description = reader["description"] == DBNull.Value ? "" : (string)reader["description"];
                        this._rootNode.IconFile = reader["iconFile"] == DBNull.Value ? "" : (string)reader["iconFile"];
                        // The casts require a smallint menuOrder column and an int parentId
                        // column; any other column type throws InvalidCastException.
                        this._rootNode.MenuOrder = (Int16)reader["menuOrder"];
                        this._rootNode.ParentId = (int)reader["parentId"];

                        if (reader["roles"] != DBNull.Value)
                        {
                            ArrayList roles = new ArrayList(5);
                            // Empty entries are dropped and kept entries are trimmed; for example
                            // "Admin, User" gives "Admin" and "User".
                            foreach (string role in ((string)reader["roles"]).Split(','))
                                if (!role.Trim().Equals(string.Empty))
                                    roles.Add(role.Trim());
                            this._rootNode.Roles = roles;
                        }

                        // The check is on roles, not on the URL: a roles value of " , " leaves an
                        // empty list and is replaced by "*", which makes the node accessible to
                        // every user.
                        if (this._allowAllUserIfEmptyUrl && (this._rootNode.Roles == null || this._rootNode.Roles.Count == 0))
                        {
                            ArrayList roles = new ArrayList(1);
                            roles.Add("*");
                            this._rootNode.Roles = roles;
                        }

                        this._rootNode.Visible = (bool)reader["visible"];
                        // Set after every other property because a read-only SiteMapNode rejects
                        // further changes.
                        this._rootNode.ReadOnly = this._isNotEditMode;

                        this.AddNode(this._rootNode);
                    }
                }
                finally
                {
                    if (reader != null) reader.Close();
                    conn.Close();
                }

                // 에러 또는 rootNode가 잘못 지정됨. 비어있는 SiteMap을 반환
                if (this._rootNode != null)
                    this.AddChildren(this._rootNode, rootNodeId);
                return this._rootNode;
            }
        }

        private SiteMapNodeBase CreateSiteMapNodeObject(
            string typeName, int id, string key, string classParam, string instanceParam)
        {
            // The second argument makes an unknown type name throw instead of returning null; the
            // type needs a public constructor taking provider, id, key, classParam and
            // instanceParam, as both node classes here have.
            Type type = Type.GetType(typeName, true);
            return (SiteMapNodeBase)Activator.CreateInstance(
                type, new object[] { this, id, key, classParam, instanceParam });
        }

        private void AddChildren(SiteMapNodeBase parentNode, int parentID)
        {
            // BoardSiteMapNode answers false, so the recursion stops at boards.
            if (!parentNode.Parentable)
                return;

            SqlConnection conn = new SqlConnection(this._connStr);
            SqlCommand cmd = new SqlCommand("SM_GetNodeByParentId");
            SqlDataAdapter adapter = new SqlDataAdapter();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = conn;
            cmd.Parameters.Add("@parentId", SqlDbType.Int).Value = parentID;
            cmd.Parameters.Add("@checkVisible", SqlDbType.Bit).Value = this._isNotEditMode;
            adapter.SelectCommand = cmd;
            DataTable childNodeTable = new DataTable();
            // Fill opens and closes the connection itself, so no connection stays open while the
            // loop below recurses into deeper levels.
            adapter.Fill(childNodeTable);

            foreach (DataRow childNodeRow in childNodeTable.Rows)
            {
                int id = (int)childNodeRow["id"];
                string url = childNodeRow["url"] == DBNull.Value ? null : (string)childNodeRow["url"];
                string key = id.ToString();

                string classParam = childNodeRow["classParam"] == DBNull.Value ? null : (string)childNodeRow["classParam"];
                string nodeObjectParam = childNodeRow["nodeObjectParam"] == DBNull.Value ? null : (string)childNodeRow["nodeObjectParam"];

                SiteMapNodeBase node = CreateSiteMapNodeObject((string)childNodeRow["objectName"], id, key, classParam, nodeObjectParam);

                // Nodes that fill their own properties, like BoardSiteMapNode, report
                // PropertyChangable false and keep them; other nodes take only their empty values
                // from the row.
                if (node.PropertyChangable && string.IsNullOrEmpty(node.Url))
                {
                    node.Url = url;
                    // A null url column leaves Url null; an empty one is stored as null.
                    if (string.IsNullOrEmpty(node.Url)) node.Url = null;
                }

                if (node.PropertyChangable && string.IsNullOrEmpty(node.Title))
                    node.Title = childNodeRow["title"] == DBNull.Value ? null : (string)childNodeRow["title"];

                if (node.PropertyChangable && string.IsNullOrEmpty(node.Description))
                    node.Description = childNodeRow["description"] == DBNull.Value ? "" : (string)childNodeRow["description"];

                // IconFile is not guarded by PropertyChangable, so a board node still takes its
                // icon from the row when it has none.
                if (string.IsNullOrEmpty(node.IconFile))
                    node.IconFile = childNodeRow["iconFile"] == DBNull.Value ? "" : (string)childNodeRow["iconFile"];

                node.MenuOrder = (Int16)childNodeRow["menuOrder"];
                node.ParentId = (Int32)childNodeRow["parentId"];

                if (childNodeRow["roles"] != DBNull.Value)
                {
                    ArrayList roles = new ArrayList(5);
                    foreach (string role in ((string)childNodeRow["roles"]).Split(','))
                        if (!role.Trim().Equals(string.Empty))
                            roles.Add(role.Trim());
                    node.Roles = roles;
                }

                if (this._allowAllUserIfEmptyUrl && (node.Roles == null || node.Roles.Count == 0))
                {
                    ArrayList roles = new ArrayList(1);
                    roles.Add("*");
                    node.Roles = roles;
                }

                node.Visible = (bool)childNodeRow["visible"];
                // As with the root, read-only status comes after every other assignment.
                node.ReadOnly = this._isNotEditMode;
                // The node is registered under its parent before its own children, so each
                // AddChildren call finds its parent already in the tree.
                this.AddNode(node, parentNode);

                this.AddChildren(node, id);
            }
        }

        /// <summary>
        /// 기본 생성자입니다.
        /// </summary>
        public GeneralSiteMapProvider()
        {
        }

        /// <summary>
        /// SiteMapProvider가 편집 기능을 제공하지 않는 읽기 전용 객체인지를 설정합니다.
        /// </summary>
        /// <param name="notEditable">편집 불가 여부</param>
        public GeneralSiteMapProvider(bool notEditable)
        {
            this._isNotEditMode = notEditable;
        }
    }
}
