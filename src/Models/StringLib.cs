/*
 * Holds the library sheet's header row plus its data rows keyed by cn-column text.
 */
using System.Collections.Generic;
using NPOI.SS.UserModel;

namespace StringTool.Models
{
    public class StringLib
    {
        public IRow ColumnNameRow;
        public Dictionary<string,IRow> ChineseMap;
    }
}
