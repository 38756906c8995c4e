/*
 * Constants for the board list and content page names and the board and post query-string keys.
 */
using System.Collections.Generic;

namespace SqlSiteMap
{
    public class Definations
    {
        public const string ListPageName = "List.aspx";
        public const string CntentPageName= "Content.aspx";
        public const string BoardNoParmName = "board";
        public const string ContentNoParmName = "no";
    }
}
