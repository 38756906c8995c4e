/*
 * Represents one board as a site-map node whose title, link and post table come from the board's
 * database row. The constructor takes the display mode and post limit from the provider's
 * ConfigAttributes and lets the node's InstanceParam override them and give the board number. It
 * then loads the board through SM_GetBoardInfoByNo and, unless the mode is None, registers a
 * read-only dummy child at the board's Content.aspx URL. SiteMapProviderBase.CurrentNode accepts
 * that dummy because its parent is a BoardSiteMapNode, so post pages resolve under the board. In
 * EnumerateContentTitle mode each read of ChildNodes lists the newest posts.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Collections;
using System.Web;

namespace SqlSiteMap
{
    public class BoardSiteMapNode : SiteMapNodeBase
    {
        /// <summary>
        /// Chooses what CreateChildNodes and ChildNodes do: None registers nothing and defers to
        /// the base children, SupportSiteMapPath only registers the dummy Content.aspx child, and
        /// EnumerateContentTitle also lists posts on demand.
        /// </summary>
        public enum ChildNodesDisplayMode
        {
            None,
            SupportSiteMapPath,
            EnumerateContentTitle
        }

        private bool _initialized = false;
        /// <summary>
        /// True only when SM_GetBoardInfoByNo returned a row; ChildNodes lists no posts while it is
        /// false.
        /// </summary>
        private bool _available;
        private int _boardNo = -1;
        private string _dataTable = null;
        /// <summary>
        /// The default of 10 is replaced first by the config attribute and then by the
        /// maximumChildNodes parameter; it sizes the collections and is the TOP count of the post
        /// query.
        /// </summary>
        private int _maximumChildNodes = 10;
        private SiteMapNodeCollection _childNodes = null;
        private string _contentPagePath = null;
        private bool _editable = true;
        private ChildNodesDisplayMode _childNodesDisplayMode = ChildNodesDisplayMode.None;

        /// <summary>
        /// BoardSiteMapNode에 상위 노드가 추가되면
        /// 하위 노드로 추가되고 있는 모든 노드를 읽기 전용으로 설정합니다.
        /// </summary>
        internal void SetEditable(bool editable)
        {
            this._editable = editable;
        }

        public bool Available
        {
            get { return this._available; }
        }

        public override string Title
        {
            get { return base.Title; }
            // Title is set only from the board row or the not-found text; the provider's
            // AddChildren never reaches this setter because PropertyChangable is false.
            set { throw new NotSupportedException("Title 속성에 설정 할 수 없습니다."); }
        }

        public override string Url
        {
            get { return base.Url; }
            set { throw new NotSupportedException("Url 속성에 설정 할 수 없습니다."); }
        }

        public override bool Parentable { get { return false; } }
        public override bool PropertyChangable { get { return false; } }
        
        public override bool Editable
        {
            get { return this._editable; }
        }

        public BoardSiteMapNode(
            System.Web.SiteMapProvider provider, 
            int id, 
            string key,
            string classParam,
            string instanceParam)
            : base(provider, id, key, classParam, instanceParam)
        {
            SiteMapProviderBase prov = this.GetProvider();

            string strChildNodesDisplayMode = prov.ConfigAttributes["boardSiteMapNode_ChildNodesDisplayMode"];
            this.SetChildNodesDisplayMode(strChildNodesDisplayMode);

            string strMaximumChildNodes = prov.ConfigAttributes["boardSiteMapNode_MaximumChildNodes"];
            int maximumChildNodes;
            if (int.TryParse(strMaximumChildNodes, out maximumChildNodes))
                this._maximumChildNodes = maximumChildNodes;

            // ParseParam runs after the config values so per-node values win, and FillProperties
            // and CreateChildNodes come last because both need the parsed board number and mode.
            this.ParseParam();
            this.FillProperties();
            this.CreateChildNodes();
        }

        private void CreateChildNodes()
        {
            if (this._childNodesDisplayMode == ChildNodesDisplayMode.None)
                return;

            SiteMapProviderBase prov = this.GetProvider();

            // With BoardRelativeDirectory "/Board/" and board 3 the dummy URL is
            // "/Board/Content.aspx?board=3", the same form CurrentNode builds from a Content.aspx
            // request's board parameter.
            this._contentPagePath = prov.BoardRelativeDirectory + "Content.aspx";
            string nodeUrl = this._contentPagePath + "?board=" + this._boardNo;

            // The negative id and the padded key with an underscore keep the dummy apart from
            // database nodes, whose keys are plain ids; for node 12 and board 3 the id is -12 and
            // the key "00012_00003".
            GeneralSiteMapNode dummyNode = new GeneralSiteMapNode(
                this.Provider, -this.Id, 
                this.Id.ToString("00000") + "_" + this._boardNo.ToString("00000"), 
                null, null);
            dummyNode.Title = "dummy_" + this._boardNo;
            dummyNode.Url = nodeUrl;
            dummyNode.SetEditable(false);

            this.GetProvider().AddNodeWithProvider(dummyNode, this);

            // Only the enumerating mode gets this empty collection, which ChildNodes wraps
            // read-only when the board was not found.
            if (this._childNodesDisplayMode != ChildNodesDisplayMode.SupportSiteMapPath)
                this._childNodes = new SiteMapNodeCollection(this._maximumChildNodes);
        }

        private void SetChildNodesDisplayMode(string modeStr)
        {
            // Matching is exact and case-sensitive; null, empty or unknown text leaves the current
            // mode unchanged.
            if (string.IsNullOrEmpty(modeStr))
                return;

            switch (modeStr)
            {
                case "None":
                    this._childNodesDisplayMode = ChildNodesDisplayMode.None;
                    break;
                case "SupportSiteMapPath":
                    this._childNodesDisplayMode = ChildNodesDisplayMode.SupportSiteMapPath;
                    break;
                case "EnumerateContentTitle":
                    this._childNodesDisplayMode = ChildNodesDisplayMode.EnumerateContentTitle;
                    break;
            }
        }

        private void ParseParam()
        {
            if (string.IsNullOrEmpty(this.InstanceParam))
                return;

            // For example "boardNo=3;maximumChildNodes=5" gives board 3 and a limit of 5; entries
            // without exactly one '=' or with an empty name, such as "a=b=c", and unknown names
            // are skipped.
            foreach (string param in this.InstanceParam.Split(';'))
            {
                string[] tokens = param.Split('=');
                if (tokens.Length != 2 || string.IsNullOrEmpty(tokens[0]))
                {
                    continue;
                }

                switch (tokens[0])
                {
                    case "boardNo":
                        if (!int.TryParse(tokens[1], out this._boardNo))
                            throw new InvalidOperationException("BoardSiteMapNode를 사용하려면 SiteMap 테이블의 nodeObjectParam 필드에 boardNo 파라미터를 설정해야합니다.");
                        break;
                    case "childNodesDisplayMode":
                        this.SetChildNodesDisplayMode(tokens[1]);
                        break;
                    case "maximumChildNodes":
                        // int.Parse throws FormatException on a non-numeric value here, unlike the
                        // TryParse used for the config attribute.
                        this._maximumChildNodes = int.Parse(tokens[1]);
                        break;
                }
            }
        }

        private void FillProperties()
        {
            if (this._initialized) 
                return;

            SiteMapProviderBase prov = this.GetProvider();

            string connStr = ConfigurationManager.ConnectionStrings[prov.ConnectionStringName].ConnectionString;

            SqlConnection conn = new SqlConnection(connStr);
            SqlCommand cmd = new SqlCommand("SM_GetBoardInfoByNo", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@no", SqlDbType.Int)).Value = this._boardNo;
            SqlDataReader reader = null;
            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    // Url 프로퍼티, Title 프로퍼티, 게시글 데이터 테이블 이름
                    base.Url  = prov.BoardRelativeDirectory + "List.aspx?board=" + this._boardNo;
                    base.Title = (string)reader["subject"];
                    this._dataTable = (string)reader["tableName"];
                    this._available = true;
                }
                else
                {
                    this._available = false;

                    base.Title = "<i>지정된 게시판을 찾을 수 없습니다.</i>(id=" + this.Id + ")";
                    ArrayList roles = new ArrayList(1);
                    roles.Add("*");
                    // The "*" role makes the not-found node accessible to every user, so its
                    // message can still be shown when security trimming is on.
                    this.Roles = roles;
                }
            }
            finally
            {
                // Closing in finally releases the connection even when the read or a column cast
                // throws, in which case _initialized stays false.
                if (reader != null) reader.Close();
                conn.Close();
            }

            this._initialized = true;
        }

        public override SiteMapNodeCollection ChildNodes
        {
            get
            {
                if (this._childNodesDisplayMode == ChildNodesDisplayMode.None)
                    return base.ChildNodes;

                else if (this._childNodesDisplayMode == ChildNodesDisplayMode.SupportSiteMapPath)
                    return this._childNodes;

                // A board that is not found has no posts to list; _childNodes stays empty.
                if (!this._available)
                    return SiteMapNodeCollection.ReadOnly(this._childNodes);

                // Each read requeries the database into a collection of its own, so the list always
                // shows the newest posts and a list already returned does not change.
                SiteMapNodeCollection childNodes = new SiteMapNodeCollection(this._maximumChildNodes);

                string url = this._contentPagePath + "?board=" + this._boardNo;

                // Only word characters, brackets and dots pass, such as "dbo.[Board1]", because
                // the name is concatenated into the SQL text below.
                if (this._dataTable == null || !Regex.IsMatch(this._dataTable, @"^[\w\[\]\.]+$"))
                    throw new InvalidOperationException("게시판 테이블 이름이 올바르지 않습니다.");

                string connStr = ConfigurationManager.ConnectionStrings[this.GetProvider().ConnectionStringName].ConnectionString;
                SqlConnection conn = new SqlConnection(connStr);
                // For a limit of 10 and table dbo.Board1 this runs "SELECT top 10 * FROM
                // dbo.Board1 ORDER BY regDate desc".
                SqlCommand cmd = new SqlCommand(
                    " SELECT top " + this._maximumChildNodes
                    + " *  FROM " + this._dataTable + "  ORDER BY regDate desc", conn);
                SqlDataReader reader = null;

                try
                {
                    conn.Open();
                    reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        int id = (int)reader["no"];
                        // Post number 42 gets key "000042", a title of the form "title(writer)"
                        // from its title and writerName columns, and a URL ending
                        // "Content.aspx?board=3&no=42"; these nodes are not added to the provider.
                        GeneralSiteMapNode node = new GeneralSiteMapNode(this.Provider, id, id.ToString("000000"), null, null);
                        node.Title = (string)reader["title"] + "(" + (string)reader["writerName"] + ")";
                        node.Url = url + "&no=" + id;
                        node.SetEditable(false);
                        childNodes.Add(node);
                    }
                }
                finally
                {
                    if (reader != null) reader.Close();
                    conn.Close();
                }

                // A read-only wrapper keeps callers from changing the collection.
                return SiteMapNodeCollection.ReadOnly(childNodes);
            }
            set
            {
                throw new InvalidOperationException("BoardSiteMapNode에는 자식노드를 설정 할 수 없습니다.");
            }
        }
    }
}
