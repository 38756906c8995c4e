using System;
using System.Data;
using System.IO;
using System.Web;
using System.Xml;

namespace XmlSimpleLogProvider
{
    internal class XmlSimpleLogProvider : SimpleLog.SimpleLogProvider
    {
        #region Declared Variables
        private string _logFile;
        #endregion

        #region Initialization
        public XmlSimpleLogProvider()
        {
        }

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection configValues)
        {
            // The configured path is relative to the site and needs an active request to map.
            _logFile = HttpContext.Current.Server.MapPath(configValues["logFile"]);
            base.Initialize(name, configValues);
        }
        #endregion

        #region Public Methods
        public override System.Collections.ICollection GetLogList()
        {
            // The lock keeps a write from opening the file while it is read; before the first
            // entry there is no file, and the list is empty.
            string log = "";
            lock (this)
                if (File.Exists(_logFile))
                    using (StreamReader sr = new StreamReader(_logFile))
                        log = sr.ReadToEnd();

            DataTable logTable = new DataTable();
            DataColumn logColumn = new DataColumn("PageName", typeof(string));
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("UserIP", typeof(string));
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("Time", typeof(DateTime));
            logTable.Columns.Add(logColumn);

            XmlDocument logDocument = new XmlDocument();
            // The file holds only a sequence of log elements with no root, so a root is wrapped
            // around the text before parsing; an empty file yields an empty table.
            logDocument.LoadXml("<SimpleLog>" + log + "</SimpleLog>");
            XmlNode entry = logDocument.FirstChild.FirstChild;
            while (entry != null)
            {
                DataRow dr = logTable.NewRow();
                // Each element must carry all three attributes; a missing one throws when its
                // Value is read.
                dr["PageName"] = entry.Attributes["PageName"].Value;
                dr["UserIP"] = entry.Attributes["UserIP"].Value;
                dr["Time"] = DateTime.Parse(entry.Attributes["Time"].Value);
                logTable.Rows.Add(dr);
                entry = entry.NextSibling;
            }

            return logTable.DefaultView;
        }

        public override void WriteLog(string pageName, string userHostAddress)
        {
            // Append mode adds each entry to the end of the file without reading it, which is why
            // the file has no single root element.
            // One request at a time opens the file; a second open would fail while it is in use.
            lock (this)
                using (FileStream logFile = new FileStream(_logFile, FileMode.Append))
                {
                    StreamWriter logger = new StreamWriter(logFile);
                    logger.WriteLine();

                    XmlTextWriter logWriter = new XmlTextWriter(logger);

                    logWriter.WriteStartElement("log");
                    logWriter.WriteAttributeString("PageName", pageName);
                    logWriter.WriteAttributeString("UserIP", userHostAddress);
                    // Time is written with the current culture's format and read back by
                    // DateTime.Parse, so both must run under the same culture.
                    logWriter.WriteAttributeString("Time", DateTime.Now.ToString());
                    logWriter.WriteEndElement();

                    logWriter.Flush();
                }
        }
        #endregion
    }
}
