/*
 * Keeps localization spreadsheets, read and written with NPOI, in step with a translation library,
 * and exports their text as per-language binary files plus generated C# key and reader classes.
 * The modes chain private steps in order. ExtractAllExcel gathers key/text pairs from config
 * workbooks into _extracted, and UpdateConfigSheet rewrites the configstring source from them.
 * TranslateString fills language columns by CN text, and CategoricalData loads each language
 * column into _uintDictionary or _stringDictionary. CreateTbx, CreateCode and CreateBackup see
 * only what earlier calls on the same instance loaded into those maps. DiffFile replaces the maps
 * with a stored backup and compares current CN text against it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ProtoBuf;
using StringTool.Protobuf;
using StringTool.Utilities;

namespace StringTool.Models
{
    /// <summary>
    /// One instance carries all state between steps. _extracted, _uintDictionary and
    /// _stringDictionary are never cleared; ReadBackup only replaces the last two. Running two
    /// modes on the same instance therefore lets the second see the first's data, and it can hit
    /// duplicate-key exceptions in CategoricalData.
    /// </summary>
    public class ExcelTool
    {
        /// <summary>
        /// 生成代码中LanguagePack类的内容
        /// </summary>
        private const string LanguagePackExportString =
            "\r\n" +
            "    public class LanguagePack : pb::IMessage {\r\n" +
            "    private static readonly pb::MessageParser<LanguagePack> _parser = new pb::MessageParser<LanguagePack>(() => new LanguagePack());\r\n" +
            "    public static pb::MessageParser<LanguagePack> Parser { get { return _parser; } }\r\n" +
            "\r\n" +
            "    /// <summary>Field number for the \"UIntKeyDict\" field.</summary>\r\n" +
            "    public const int UIntKeyDictFieldNumber = 1;\r\n" +
            "        private static readonly pbc::MapField<uint, string>.Codec _map_uIntKeyDict_codec\r\n" +
            "            = new pbc::MapField<uint, string>.Codec(pb::FieldCodec.ForUInt32(8), pb::FieldCodec.ForString(18), 10);\r\n" +
            "        private readonly pbc::MapField<uint, string> uIntKeyDict_ = new pbc::MapField<uint, string>();\r\n" +
            "        public pbc::MapField<uint, string> UIntKeyDict\r\n" +
            "        {\r\n" +
            "            get { return uIntKeyDict_; }\r\n" +
            "        }\r\n" +
            "\r\n" +
            "        /// <summary>Field number for the \"StringKeyDict\" field.</summary>\r\n" +
            "        public const int StringKeyDictFieldNumber = 2;\r\n" +
            "        private static readonly pbc::MapField<string, string>.Codec _map_stringKeyDict_codec\r\n" +
            "            = new pbc::MapField<string, string>.Codec(pb::FieldCodec.ForString(10), pb::FieldCodec.ForString(18), 18);\r\n" +
            "        private readonly pbc::MapField<string, string> stringKeyDict_ = new pbc::MapField<string, string>();\r\n" +
            "        public pbc::MapField<string, string> StringKeyDict\r\n" +
            "        {\r\n" +
            "            get { return stringKeyDict_; }\r\n" +
            "        }\r\n" +
            "\r\n" +
            "        public void Clear()\r\n" +
            "        {\r\n" +
            "            uIntKeyDict_.Clear();\r\n" +
            "            stringKeyDict_.Clear();\r\n" +
            "        }\r\n" +
            "\r\n" +
            "        public void WriteTo(pb::CodedOutputStream output)\r\n" +
            "        {\r\n" +
            "            uIntKeyDict_.WriteTo(output, _map_uIntKeyDict_codec);\r\n" +
            "            stringKeyDict_.WriteTo(output, _map_stringKeyDict_codec);\r\n" +
            "        }\r\n" +
            "\r\n" +
            "        public int CalculateSize()\r\n" +
            "        {\r\n" +
            "            int size = 0;\r\n" +
            "            size += uIntKeyDict_.CalculateSize(_map_uIntKeyDict_codec);\r\n" +
            "            size += stringKeyDict_.CalculateSize(_map_stringKeyDict_codec);\r\n" +
            "            return size;\r\n" +
            "        }\r\n" +
            "\r\n" +
            "        public void MergeFrom(pb::CodedInputStream input)\r\n" +
            "        {\r\n" +
            "            uint tag;\r\n" +
            "            while ((tag = input.ReadTag()) != 0)\r\n" +
            "            {\r\n" +
            "                switch (tag)\r\n" +
            "                {\r\n" +
            "                    default:\r\n" +
            "                        input.SkipLastField();\r\n" +
            "                        break;\r\n" +
            "                    case 10:\r\n" +
            "                        {\r\n" +
            "                            uIntKeyDict_.AddEntriesFrom(input, _map_uIntKeyDict_codec);\r\n" +
            "                            break;\r\n" +
            "                        }\r\n" +
            "                    case 18:\r\n" +
            "                        {\r\n" +
            "                            stringKeyDict_.AddEntriesFrom(input, _map_stringKeyDict_codec);\r\n" +
            "                            break;\r\n" +
            "                        }\r\n" +
            "                }\r\n" +
            "            }\r\n" +
            "        }\r\n" +
            "\r\n" +
            "    }\r\n";

        /// <summary>
        /// 从Excel中提取出来的文本列表
        /// </summary>
        private readonly Dictionary<string, string> _extracted;
        /// <summary>
        /// 表格的语言列表
        /// </summary>
        private readonly Dictionary<int, string> _langDict;

        /// <summary>
        /// UInt的数据 Language:<Id:String>]
        /// </summary>
        private Dictionary<string, Dictionary<uint, string>> _uintDictionary;

        /// <summary>
        /// string的数据 Language:<Key:String>]
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _stringDictionary;

        /// <summary>
        /// 未本地化的内容 <Language,<key,CNText>>
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _untranslatedDictionary;

        public ExcelTool()
        {
            // _extracted maps a key from a config workbook to its CN text. _langDict maps a column
            // index of the sheet being read to its language header, and GetLanguageColumn rebuilds
            // it for each sheet.
            _extracted = new Dictionary<string, string>();
            _langDict = new Dictionary<int, string>();
            // Both export maps are keyed first by the language header text as written in the
            // sheet, for example CN. The inner key is the numeric id for basestring rows and the
            // string key for every other file. ReadBackup swaps these two fields for the backup's
            // maps, which is why they are not readonly.
            _uintDictionary = new Dictionary<string, Dictionary<uint, string>>();
            _stringDictionary = new Dictionary<string, Dictionary<string, string>>();
            // Maps a language header to key-to-CN-text for rows whose language cell is empty.
            // CreateUntranslated clears it before each run.
            _untranslatedDictionary = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// 完全模式  更新+导出
        /// </summary>
        public void FullMode(StringLib lib)
        {
            Log.Info("更新开始...");

            // Extraction has to run before the loop because UpdateConfigSheet rewrites the
            // configstring file from _extracted.
            ExtractAllExcel();

            var files = ExcelHelper.GetFiles(ToolConfig.I18nSourceDir);
            string baseString = string.Empty;
            // 遍历
            foreach (var path in files)
            {
                // The file type is chosen by a substring of the lower-cased full path, tested in
                // the order configstring, basestring, prefabstring, dslstring. A path matching
                // none of them is skipped, and a path containing two of them takes the first
                // branch that matches.
                var name = path.ToLower();
                if (name.Contains("configstring"))
                {
                    // The configstring rows are rebuilt first, so the translation pass and the
                    // categorizing pass below both read the freshly extracted keys.
                    UpdateConfigSheet(path);
                    TranslateString(path, lib.ColumnNameRow, lib.ChineseMap);
                    // CategoricalData opens the workbook again from path after TranslateString has
                    // written to that path, so the translations just matched are what gets
                    // categorized.
                    CategoricalData(path);
                }
                else if (name.Contains("basestring"))
                {
                    TranslateString(path, lib.ColumnNameRow, lib.ChineseMap);
                    CategoricalData(path);
                    // Only the basestring ids become LangKey constants. If several paths match,
                    // the last one in GetFiles order is used; if none does, CreateCode receives an
                    // empty path.
                    baseString = path;
                }
                else if (name.Contains("prefabstring"))
                {
                    TranslateString(path, lib.ColumnNameRow, lib.ChineseMap);
                    CategoricalData(path);
                }
                else if (name.Contains("dslstring"))
                {
                    TranslateString(path, lib.ColumnNameRow, lib.ChineseMap);
                    CategoricalData(path);
                }
            }

            // 导出
            Log.Info("导出开始...");

            // 生成tbx
            CreateTbx();

            // 生成代码
            CreateCode(baseString);
        }

        /// <summary>
        /// 更新模式
        /// </summary>
        public void UpdateMode(StringLib lib)
        {
            Log.Info("更新开始\n");

            ExtractAllExcel();
            var files = ExcelHelper.GetFiles(ToolConfig.I18nSourceDir);
            // 遍历
            foreach (var path in files)
            {
                var name = path.ToLower();
                if (name.Contains("configstring"))
                {
                    UpdateConfigSheet(path);
                }

                // Unlike FullMode, every file from the source directory is translated and
                // categorized here, whatever its name. Nothing is exported, so the loaded maps
                // matter only to later calls on this instance.
                TranslateString(path, lib.ColumnNameRow, lib.ChineseMap);
                CategoricalData(path);
            }
        }

        /// <summary>
        /// 导出模式
        /// </summary>
        public void ExportMode()
        {
            Log.Info("导出开始\n");

            // No extraction or translation runs here: the source workbooks are exported exactly as
            // they are on disk.
            string baseString = string.Empty;
            var files = ExcelHelper.GetFiles(ToolConfig.I18nSourceDir);
            foreach (var path in files)
            {
                // Uses the same name dispatch as FullMode. The branches differ only in that
                // basestring also records its path for LangKey generation.
                var name = path.ToLower();
                if (name.Contains("configstring"))
                {
                    CategoricalData(path);
                }
                else if (name.Contains("basestring"))
                {
                    CategoricalData(path);
                    baseString = path;
                }
                else if (name.Contains("prefabstring"))
                {
                    CategoricalData(path);
                }
                else if (name.Contains("dslstring"))
                {
                    CategoricalData(path);
                }
            }

            // 生成tbx
            CreateTbx();

            // 生成代码
            CreateCode(baseString);
        }

        /// <summary>
        /// 备份模式
        /// </summary>
        public void BackupMode()
        {
            Log.Info("开始备份...");

            var files = ExcelHelper.GetFiles(ToolConfig.I18nSourceDir);
            foreach (var path in files)
            {
                // Every source file is categorized regardless of its name, so a file outside the
                // four usual types also lands in the backup.
                CategoricalData(path);
            }

            // CreateBackup serializes both whole maps, so anything this instance loaded earlier is
            // included as well.
            CreateBackup();
            Log.Info("备份完毕 :)\n");
        }

        /// <summary>
        /// 提取未本地化的内容
        /// </summary>
        public void CreateUntranslatedExcel()
        {
            Log.Info("提取未本地化的内容\n");

            CreateUntranslated();

            Log.Info("提取完毕\n");
        }

        /// <summary>
        /// 返回本地化表与libRow相关联的列
        /// 把map的Key和Value颠倒过来
        /// </summary>
        /// <returns><本地化表的某个列,libRow表的某个列></returns>
        private Dictionary<int, int> GetIndexMap(ISheet sheet, IRow libRow)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            IRow headRow = sheet.GetRow(ToolConfig.ColumnNameRow);
            // Walks every header cell of the local sheet and keeps only the columns whose header
            // text also appears in the library's header row. For example, a local header EN at
            // column 3 and a library header EN at column 5 give the entry 3 to 5. A local Remark
            // column with no library match is left out.
            for (var i = 0; i < headRow.LastCellNum; i++)
            {
                string headName = Utility.GetValue(headRow.GetCell(i));
                // 寻找另一个表格对应列
                int libRowIndex = ExcelHelper.GetColumnIndex(libRow, headName);
                if (libRowIndex != -1)
                {
                    // Add cannot collide because each local column index i is visited once.
                    // Several local columns with the same header all map to the same library
                    // column.
                    result.Add(i, libRowIndex);
                }
            }

            return result;
        }

        /// <summary>
        /// 创建未翻译的excel
        /// </summary>
        private void CreateUntranslated()
        {
            // Clearing first keeps results from an earlier run out of this one.
            _untranslatedDictionary.Clear();
            var files = ExcelHelper.GetFiles(ToolConfig.I18nSourceDir);
            // 遍历所有的excel 筛选对比未翻译的语言内容
            foreach (var path in files)
            {
                // Each file adds to the shared per-language maps, so a key already collected from
                // an earlier file keeps that file's CN text.
                CategoricalUntranslatedData(path);
            }

            // 将未翻译的Excel写入本地
            WriteUntranslated();
        }

        /// <summary>
        /// 将未翻译的数据输出到excel
        /// </summary>
        private void WriteUntranslated()
        {
            // Nothing is written when no source file produced a language map.
            if (_untranslatedDictionary == null || _untranslatedDictionary.Count == 0)
            {
                return;
            }

            // Writes one workbook per language. A language whose map stayed empty still gets a
            // file holding only the header row.
            foreach (var lang in _untranslatedDictionary)
            {
                XSSFWorkbook workbook = new XSSFWorkbook();
                var sheet = workbook.CreateSheet();

                IRow head = sheet.CreateRow(0);
                head.CreateCell(0, CellType.String).SetCellValue("KEY");
                head.CreateCell(1, CellType.String).SetCellValue("CN");
                // Column 2 is headed with the language name but left blank in every data row,
                // ready for the translation to be filled in.
                head.CreateCell(2, CellType.String).SetCellValue(lang.Key);

                int rowIndex = 1;
                foreach (var entity in lang.Value)
                {
                    IRow row = sheet.CreateRow(rowIndex);
                    row.CreateCell(0, CellType.String).SetCellValue(entity.Key);
                    row.CreateCell(1, CellType.String).SetCellValue(entity.Value);
                    rowIndex++;
                }

                // The file name is built from the language header text; for example, a column
                // headed EN is written to Localization_EN.xlsx in LocalizationDir.
                var savePath = ToolConfig.LocalizationDir + "Localization_" + lang.Key + ".xlsx";
                ExcelHelper.WriteExcel(workbook, savePath);
            }
        }

        /// <summary>
        /// 将未翻译的字段分类
        /// </summary>
        private void CategoricalUntranslatedData(string path)
        {
            // Only the first sheet of each source workbook is examined.
            var workbook = ExcelHelper.CreateWorkbook(path);
            ISheet sheet = workbook.GetSheetAt(0);
            IRow head = sheet.GetRow(ToolConfig.ColumnNameRow);
            // 过滤有用的列
            Dictionary<int, string> langDict = new Dictionary<int, string>();
            foreach (ICell cell in head.Cells)
            {
                var text = GetValue(cell).Trim();
                // Every header other than cn, id, key, summary or remark counts as a language
                // column. Headers are compared after trimming and without regard to case.
                if (!text.Equals("cn", StringComparison.InvariantCultureIgnoreCase)
                    && !text.Equals("id", StringComparison.InvariantCultureIgnoreCase)
                    && !text.Equals("key", StringComparison.InvariantCultureIgnoreCase)
                    && !text.Equals("summary", StringComparison.InvariantCultureIgnoreCase)
                    && !text.Equals("remark", StringComparison.InvariantCultureIgnoreCase))
                {
                    langDict.Add(cell.ColumnIndex, text);
                }
            }

            // The CN column is located by its header name, while the key text is always taken from
            // column 0.
            int cnColumnIndex = ExcelHelper.GetColumnIndex(head, "cn");
            foreach (var kvp in langDict)
            {
                int rowCount = sheet.LastRowNum;
                // The per-language map is created before any row is checked. A language with no
                // gaps therefore still gets an entry, and later a header-only file.
                if (!_untranslatedDictionary.TryGetValue(kvp.Value, out var data))
                {
                    // Dictionary<string, string>是表格里的Key-CN
                    data = new Dictionary<string, string>();
                    _untranslatedDictionary.Add(kvp.Value, data);
                }

                for (int rowIndex = Constant.I18NStartRow; rowIndex < rowCount + 1; rowIndex++)
                {
                    IRow row = sheet.GetRow(rowIndex);
                    if (row == null) continue;
                    string cnText = GetValue(row.GetCell(cnColumnIndex));
                    string key = GetValue(row.GetCell(0));
                    // A row qualifies only when it has CN text and this language's cell is empty.
                    // For example, a key with CN text and an empty EN cell is added under EN,
                    // while a row with empty CN is ignored even if EN is empty too. The first CN
                    // text seen for a key wins.
                    if (!string.IsNullOrEmpty(cnText) && string.IsNullOrEmpty(GetValue(row.GetCell(kvp.Key))))
                    {
                        // 添加到对应的语言里
                        if (!data.ContainsKey(key)) data.Add(key, cnText);
                    }
                }
            }
        }

        /// <summary>
        ///  剔除重复的configString文本配置
        /// </summary> 
        public void DelDuplicateConfigString()
        {
            if (!Directory.Exists(ToolConfig.ExcelDir))
            {
                Log.Error("文件不存在:" + ToolConfig.ExcelDir);
                return;
            }

            // 遍历目录下excel
            foreach (var path in Utility.GetAllExcel(ToolConfig.ExcelDir))
            {
                // Each workbook is opened, cleaned and saved on its own, so duplicates are never
                // merged across files.
                DelDuplicateConfigFile(path);
            }
        }

        /// <summary>
        /// Opens the workbook with FileShare.ReadWrite, so a file already open elsewhere can still
        /// be read. It runs the duplicate pass on every sheet except one named main, compared
        /// trimmed and lower-cased. It saves to the same path only if some sheet changed.
        /// </summary>
        public void DelDuplicateConfigFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                var fileName = Path.GetFileName(filePath);
                bool isWrite = false;
                FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                IWorkbook workbook = WorkbookFactory.Create(fileStream);
                for (int i = 0; i < workbook.NumberOfSheets; i++)
                {
                    ISheet sheet = workbook.GetSheetAt(i);
                    // main表不处理
                    if (sheet.SheetName.ToLower().Trim() != "main")
                    {
                        // The call comes before the ||, so every sheet is processed. Written the
                        // other way round, short-circuiting would skip every sheet after the first
                        // one that changed.
                        isWrite = DelDuplicateConfigSheet(sheet, fileName) || isWrite;
                    }
                }

                if (isWrite)
                {
                    ExcelHelper.WriteExcel(workbook, filePath);
                    Log.Info("======== 剔除完成：excel=" + fileName + "\n");
                }

                workbook.Close();
                fileStream.Close();
            }
            else
            {
                Log.Error("Excel文件不存在：" + filePath);
            }
        }

        /// <summary>
        /// Within one sheet, replaces each key whose CN text was already seen with the key first
        /// seen for that text. Returns whether any key cell was rewritten.
        /// </summary>
        private bool DelDuplicateConfigSheet(ISheet sheet, string fileName)
        {
            // 1. 寻找关键列
            int rowCount = sheet.LastRowNum;
            var keyCells = new List<int>(); // 列索引
            var cnCells = new List<int>();

            IRow languageRow = sheet.GetRow(ToolConfig.ColumnNameRow);
            for (int columnIndex = 0; columnIndex < languageRow.LastCellNum; columnIndex++)
            {
                ICell cell = languageRow.GetCell(columnIndex);
                // Any header containing key_ marks a key column, and its text is taken from the
                // column immediately to its right. For example, a Key_Title header in column 2
                // pairs with text in column 3.
                if (cell != null && GetValue(cell).ToLower().Trim().Contains("key_"))
                {
                    keyCells.Add(cell.ColumnIndex);
                    cnCells.Add(cell.ColumnIndex + 1);
                }
            }

            // A sheet with no key_ column has nothing to merge and is reported as unchanged.
            if (keyCells.Count == 0)
            {
                return false;
            }

            bool isWrite = false;
            // 2.从起始I18NStartRow行开始向下遍历数据行
            var valueDict = new Dictionary<string, string>();
            // A single valueDict spans all key columns of the sheet, so a duplicate is caught even
            // when the two keys sit in different key columns.
            for (int rowIndex = Constant.I18NStartRow; rowIndex < rowCount + 1; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row != null)
                {
                    for (int i = 0; i < keyCells.Count; i++)
                    {
                        ICell keyCell = row.GetCell(keyCells[i]);
                        string key = GetValue(keyCell);
                        if (!string.IsNullOrEmpty(key))
                        {
                            var cnText = GetValue(row.GetCell(cnCells[i]));
                            // Suppose an earlier row has key a with text Start and a later row has
                            // key b with the same text. The later row's key cell is rewritten to
                            // a, and the sheet is marked for saving. A repeated key with the same
                            // text needs no change.
                            if (valueDict.TryGetValue(cnText, out var value))
                            {
                                if (value != key)
                                {
                                    if (keyCell != null) keyCell.SetCellValue(value);
                                    isWrite = true;
                                    // rowIndex + 1 turns the zero-based NPOI row index into the
                                    // row number shown in Excel.
                                    Log.Info($"======== 重复翻译：excel={fileName} Sheet={sheet.SheetName} line={rowIndex + 1} key={key}\n");
                                }
                            }
                            else
                            {
                                valueDict.Add(cnText, key);
                            }
                        }
                    }
                }
            }

            valueDict.Clear();
            return isWrite;
        }

        /// <summary>
        /// 提取所有Excel
        /// </summary>
        private void ExtractAllExcel()
        {
            if (!Directory.Exists(ToolConfig.ExcelDir))
            {
                Log.Error("文件不存在:" + ToolConfig.ExcelDir);
                return;
            }

            // 遍历目录下excel
            foreach (var path in Utility.GetAllExcel(ToolConfig.ExcelDir))
            {
                // Every non-main sheet of every workbook in ExcelDir feeds ExtractString, so keys
                // from all sheets end up in the one _extracted map, where the first occurrence
                // wins.
                if (File.Exists(path))
                {
                    IWorkbook workbook = ExcelHelper.CreateWorkbook(path);
                    for (int i = 0; i < workbook.NumberOfSheets; i++)
                    {
                        ISheet sheet = workbook.GetSheetAt(i);

                        // main表不处理
                        if (sheet.SheetName.ToLower().Trim() != "main")
                        {
                            Log.Info("======== 提取" + Path.GetFileName(path) + " Sheet = " + sheet.SheetName + " ========\n");
                            ExtractString(sheet, path);
                        }
                    }
                }
                else
                {
                    Log.Error("Excel文件不存在：" + path);
                }
            }
        }

        /// <summary>
        /// 清理掉表格中旧的翻译
        /// </summary>
        private void ClearTranslatedString(IWorkbook workbook)
        {
            // Only the first sheet is cleared, and its language columns are picked with the same
            // header rules as CategoricalUntranslatedData.
            ISheet sheet = workbook.GetSheetAt(0);
            IRow languageRow = sheet.GetRow(ToolConfig.ColumnNameRow);
            List<int> columnIndices = new List<int>();
            for (int i = 0; i < languageRow.Cells.Count; i++)
            {
                ICell cell = languageRow.Cells[i];
                // 去除CN列，并根据语言保存列索引
                string headText = GetValue(cell).Trim();
                if (!headText.Equals("cn", StringComparison.InvariantCultureIgnoreCase)
                    && !headText.Equals("id", StringComparison.InvariantCultureIgnoreCase)
                    && !headText.Equals("key", StringComparison.InvariantCultureIgnoreCase)
                    && !headText.Equals("summary", StringComparison.InvariantCultureIgnoreCase)
                    && !headText.Equals("remark", StringComparison.InvariantCultureIgnoreCase))
                {
                    columnIndices.Add(cell.ColumnIndex);
                }
            }

            // 遍历所有行
            for (int rowIndex = sheet.LastRowNum; rowIndex > Constant.I18NStartRow - 1; rowIndex--)
            {
                // The loop bound rowIndex > I18NStartRow - 1 includes I18NStartRow itself. Missing
                // rows and cells are skipped by the null checks, and existing cells are set to an
                // empty string rather than removed.
                IRow row = sheet.GetRow(rowIndex);
                for (int i = 0; i < columnIndices.Count; i++)
                {
                    int columnIndex = columnIndices[i];
                    // 清空数据
                    row?.GetCell(columnIndex)?.SetCellValue(string.Empty);
                }
            }
        }

        /// <summary>
        /// 自动翻译字符串
        /// </summary>
        /// <param name="path">excel路径</param>
        /// <param name="libColumnName">国际化文本Excel的列名列表</param>
        /// <param name="chineseMap">以中文CN为Key记录的国际化文本行集合</param>
        private void TranslateString(string path, IRow libColumnName, Dictionary<string, IRow> chineseMap)
        {
            // Without a library header row or any CN-indexed rows there is nothing to match, so
            // the file is neither changed nor rewritten.
            if (libColumnName == null || chineseMap.Count == 0)
            {
                return;
            }

            // 读取Excel
            IWorkbook workbook = ExcelHelper.CreateWorkbook(path);

            //1 清理掉表格中旧的翻译
            var name = path.ToLower();
            // basestring and prefabstring files lose all old translations first, so a language
            // cell ends up empty when the library has no translation for its CN text. configstring
            // and dslstring files keep their existing text in that case.
            if (name.Contains("basestring") || name.Contains("prefabstring"))
            {
                ClearTranslatedString(workbook);
            }

            ISheet sheet = workbook.GetSheetAt(0);
            Log.Info("自动匹配翻译文本 " + path + "...");

            // 建立映射 国际化文本Excel的列与当前Excel的列的对应关系
            Dictionary<int, int> columnRelations = GetIndexMap(sheet, libColumnName);

            // 2 通过CN，对所有的行进行筛选，评估如何使用国际化库文本替代现在的文本
            IRow languageRow = sheet.GetRow(ToolConfig.ColumnNameRow);
            int cnIndex = ExcelHelper.GetColumnIndex(languageRow, "cn");
            if (cnIndex == -1)
            {
                Log.Error("没有找到CN列");
            }

            if (sheet.LastRowNum < 6)
            {
                Log.Error($"表头错误，行数少于{Constant.I18NStartRow}");
            }

            // 从下往上，要不然会出现错误
            for (int rowIndex = sheet.LastRowNum; rowIndex >= Constant.I18NStartRow; rowIndex--)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row == null) continue;
                // The row's CN text is the lookup key into chineseMap.
                string text = GetValue(row.GetCell(cnIndex));
                // 3.2 遍历行的所有列
                for (int columnIndex = 0; columnIndex < languageRow.LastCellNum; columnIndex++)
                {
                    // 3.3 如果是ID、CN或者Key列则跳过 除此之外以CN相应文本匹配其他列 匹配到则替换
                    if (columnIndex != 0 && columnIndex != cnIndex)
                    {
                        // Column 0 and the CN column are never overwritten. Any other column is
                        // filled only when three things hold: the library row exists, the column's
                        // header appears in columnRelations, and the library cell is not empty.
                        // For example, local EN at column 3 mapped to library column 4 takes the
                        // library row's column-4 text.
                        chineseMap.TryGetValue(text, out var translationRow); //translationRow CN对应的行
                        if (translationRow != null && columnRelations.TryGetValue(columnIndex, out int translationColumn))
                        {
                            string translation = GetValue(translationRow.GetCell(translationColumn));
                            // 获取翻译文字 若不为空则进行替代
                            if (!string.IsNullOrEmpty(translation))
                            {
                                // The new value is written over the previous content of that
                                // column for this row.
                                row.CreateCell(columnIndex).SetCellValue(translation);
                            }
                        }
                    }
                }
            }

            // The whole workbook is saved back to its source path, so CategoricalData later reads
            // the file with these translations in it.
            ExcelHelper.WriteExcel(workbook, path);
        }

        /// <summary>
        /// Replaces every data row of the first sheet with one row per _extracted entry, starting
        /// at I18NStartRow: the key goes in column 0 and the text in the CN column. All other
        /// columns of the old rows, translations included, are dropped. That is why FullMode runs
        /// TranslateString on this file right afterwards.
        /// </summary>
        private void UpdateConfigSheet(string path)
        {
            Log.Info("开始更新ConfigSheet...");

            IWorkbook workbook = ExcelHelper.CreateWorkbook(path);
            ISheet sheet = workbook.GetSheetAt(0);
            int cnIndex = ExcelHelper.GetColumnIndex(sheet.GetRow(ToolConfig.ColumnNameRow), "cn");
            if (cnIndex == -1)
            {
                Log.Error("没有找到CN列");
            }

            if (sheet.LastRowNum < 6)
            {
                Log.Error($"表头错误，行数少于{Constant.I18NStartRow}");
            }

            // Rows are removed from LastRowNum down to I18NStartRow, so the header rows above the
            // data are kept.
            for (int rowIndex = sheet.LastRowNum; rowIndex >= Constant.I18NStartRow; rowIndex--)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row != null)
                {
                    sheet.RemoveRow(row);
                }
            }

            int nextRowIndex = Constant.I18NStartRow;
            foreach (KeyValuePair<string, string> kvp in _extracted)
            {
                IRow row = sheet.CreateRow(nextRowIndex++);
                row.CreateCell(0).SetCellValue(kvp.Key);
                row.CreateCell(cnIndex).SetCellValue(kvp.Value);
            }

            ExcelHelper.WriteExcel(workbook, path);

            Log.Info("ConfigString更新完毕 :)\n");
        }

        private void CreateTbx()
        {
            Log.Info("开始生成TBX文件...");

            // Writes one output per language, named StringConfig_ plus the language header text,
            // the same prefix the generated SetReadPath uses. The indexer into _stringDictionary
            // finds the language because CategoricalData adds each language to both maps together.
            foreach (var langKvp in _uintDictionary)
            {
                var outputPath = Utility.GetTbxPath("StringConfig_" + langKvp.Key);
                var generator = new ProtoGeneratorOptimized(outputPath, langKvp.Value, _stringDictionary[langKvp.Key]);
                generator.Write();
            }

            Log.Info("TBX文件生成完毕 :)\n");
        }

        private void CreateBackup()
        {
            // The backup is named after the current local time, formatted as year-month-day then
            // hour-minute-second. ReadBackup can later pick a backup by any part of that name.
            var backupPath = ToolConfig.LocalizationDir + $"Backup/{DateTime.Now:yyyy-MM-dd HHmmss}.bytes ";
            Utility.CreateDir(backupPath);
            var generator = new ProtoGeneratorBackup(backupPath, _uintDictionary, _stringDictionary);
            generator.Write();
        }

        private void CreateCode(string baseStringPath)
        {
            Log.Info("开始生成代码...");

            // LangKeyCode reads only the basestring workbook, whereas ReadProtoCode takes its
            // language list from _uintDictionary. CategoricalData must therefore have run first
            // for the generated Language enum to have members.
            LangKeyCode(baseStringPath);
            ReadProtoCode();

            Log.Info("代码生成完毕 :)\n");
        }

        private string GetValue(ICell cell)
        {
            return Utility.GetValue(cell);
        }

        /// <summary>
        /// 删除空行
        /// </summary>
        private void DeleteEmptyRow(ISheet sheet)
        {
            try
            {
                var isFinish = false;
                while (!isFinish)
                {
                    int startIndex = -1;
                    int endIndex = -1;
                    // 这里必须是当前表格实际行数，LastRowNum表示索引
                    for (int i = Constant.I18NStartRow; i < (sheet.LastRowNum + 1); i++)
                    {
                        IRow row = sheet.GetRow(i);
                        if (startIndex == -1)
                        {
                            if (!string.IsNullOrEmpty(Utility.GetValue(row?.GetCell(0))))
                            {
                                continue;
                            }

                            startIndex = i;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Utility.GetValue(row?.GetCell(0))))
                            {
                                endIndex = i;
                            }
                        }

                        if (startIndex > 0 && endIndex > startIndex)
                        {
                            sheet.ShiftRows(endIndex, sheet.LastRowNum, startIndex - endIndex);
                            Log.Info($"清理空行 {startIndex + 1}行到{endIndex + 1}行");
                            break;
                        }
                    }

                    if (startIndex == -1 && endIndex == -1)
                    {
                        isFinish = true;
                    }
                }

                Log.Info("清理空行完毕");
            }
            catch (Exception e)
            {
                Log.Info(e.Message + '\n' + e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Fills _langDict from the sheet's header row with every column except column 0 and those
        /// headed key, summary or remark, so the CN column is kept as a language. Header text is
        /// trimmed but keeps its case. For example, headers Key, CN, EN, Remark in columns 0 to 3
        /// give 1 to CN and 2 to EN.
        /// </summary>
        private void GetLanguageColumn(ISheet sheet)
        {
            _langDict.Clear();
            foreach (ICell cell in sheet.GetRow(ToolConfig.ColumnNameRow).Cells)
            {
                var text = GetValue(cell).ToLower().Trim();
                // Key列和CN列不导出
                if (cell.ColumnIndex != 0 && text != "key" && text != "summary" && text != "remark")
                {
                    _langDict.Add(cell.ColumnIndex, GetValue(cell).Trim());
                }
            }
        }

        /// <summary>
        /// Collects key/text pairs from each key_ column and its right-hand neighbour into
        /// _extracted. The first text seen for a key wins. A later row with the same key and
        /// different text is reported through Log.Output and ignored; the same key with the same
        /// text is skipped silently.
        /// </summary>
        private void ExtractString(ISheet sheet, string filePath)
        {
            int rowCount = sheet.LastRowNum;
            var keyCells = new List<int>(); // 列索引
            var cnCells = new List<int>();

            IRow languageRow = sheet.GetRow(ToolConfig.ColumnNameRow);
            for (int columnIndex = 0; columnIndex < languageRow.LastCellNum; columnIndex++)
            {
                ICell cell = languageRow.GetCell(columnIndex);
                // Headers are trimmed and lower-cased before matching, so Key_Name and KEY_NAME
                // both qualify.
                if (cell != null && GetValue(cell).ToLower().Trim().Contains("key_"))
                {
                    keyCells.Add(cell.ColumnIndex);
                    cnCells.Add(cell.ColumnIndex + 1);
                }
            }

            // 没有key列，则跳过
            if (keyCells.Count == 0)
            {
                return;
            }

            // 从I18NStartRow行开始向下遍历数据行
            for (int rowIndex = Constant.I18NStartRow; rowIndex < rowCount + 1; rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row != null)
                {
                    for (int i = 0; i < keyCells.Count; i++)
                    {
                        ICell keyCell = row.GetCell(keyCells[i]);
                        var key = GetValue(keyCell);
                        // Rows without a key are skipped, so a text cell next to an empty key is
                        // never extracted.
                        if (!string.IsNullOrEmpty(key))
                        {
                            var text = GetValue(row.GetCell(cnCells[i]));
                            if (_extracted.TryGetValue(key, out var value))
                            {
                                // 已存在
                                if (value != text)
                                {
                                    Log.Output($"文件:{filePath} SheetName = {sheet.SheetName} 【{rowIndex + 1}行】Key = {key}是重复的，且对应的文本和已存在的文本不一致，该Key跳过提取，请注意！！！");
                                }
                            }
                            else
                            {
                                _extracted.Add(key, text);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 多语言分类
        /// </summary>
        private void CategoricalData(string path)
        {
            Log.Info("====多语言分类 " + path + "====\n");

            var workbook = ExcelHelper.CreateWorkbook(path);

            // Only the first sheet is read, and _langDict is rebuilt from its header before the
            // per-language loop, so it describes this file.
            ISheet sheet = workbook.GetSheetAt(0);
            // 提取语言列
            GetLanguageColumn(sheet);

            // 提取各语言数据
            foreach (var lang in _langDict)
            {
                int rowCount = sheet.LastRowNum;
                // A language's two maps are created the first time it appears and are then shared
                // by every later file, which merges all source files into one map per language.
                if (!_uintDictionary.TryGetValue(lang.Value, out var uIntMap))
                {
                    uIntMap = new Dictionary<uint, string>();
                    _uintDictionary.Add(lang.Value, uIntMap);
                }

                if (!_stringDictionary.TryGetValue(lang.Value, out var stringMap))
                {
                    stringMap = new Dictionary<string, string>();
                    _stringDictionary.Add(lang.Value, stringMap);
                }

                // Rows in basestring files are keyed by the numeric id in column 0; rows in every
                // other file are keyed by column 0's text.
                if (path.ToLower().Contains("basestring"))
                {
                    // Id转Text
                    for (int rowIndex = Constant.I18NStartRow; rowIndex < (rowCount + 1); rowIndex++)
                    {
                        IRow row = sheet.GetRow(rowIndex);
                        if (row != null)
                        {
                            ICell keyCell = row.GetCell(0);
                            if (keyCell != null)
                            {
                                ICell textCell = row.GetCell(lang.Key);
                                try
                                {
                                    // The numeric cell value is cast to uint, so 1001.0 is stored
                                    // as 1001 and a fractional part is dropped. Dictionary.Add
                                    // throws ArgumentException on a repeated id, including one
                                    // added by an earlier file or call.
                                    uIntMap.Add((uint)keyCell.NumericCellValue, GetValue(textCell));
                                }
                                catch (Exception ex)
                                {
                                    // Only a duplicate gets the explanatory log line. Every
                                    // exception is rethrown, so the calling mode stops before any
                                    // export step.
                                    if (ex is ArgumentException)
                                    {
                                        Log.Error($"SheetName = {sheet.SheetName}，【{rowIndex + 1}行】有重复的Id = {keyCell.NumericCellValue}，停止导出，请手动处理");
                                    }

                                    throw;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Key转Text
                    for (int rowIndex = Constant.I18NStartRow; rowIndex < (rowCount + 1); rowIndex++)
                    {
                        IRow row = sheet.GetRow(rowIndex);
                        // Rows with no column-0 cell are skipped. The same key text in two rows,
                        // or in two files, makes Add throw and stops the run.
                        ICell keyCell = row?.GetCell(0);
                        if (keyCell != null)
                        {
                            ICell textCell = row.GetCell(lang.Key);
                            var key = GetValue(keyCell);
                            try
                            {
                                stringMap.Add(key, GetValue(textCell));
                            }
                            catch (Exception ex)
                            {
                                if (ex is ArgumentException)
                                {
                                    Log.Error($"SheetName = {sheet.SheetName}，【{rowIndex + 1}行】有重复的Key = {key}，停止导出，请手动处理");
                                }

                                throw;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 生成LangKey.cs
        /// </summary> 
        private void LangKeyCode(string path)
        {
            // Builds a static class of uint constants, one per distinct id in column 0 of the
            // basestring sheet. It is written as UTF-8 to LangKey.cs under ExportCodeDir.
            IWorkbook workbookBase = ExcelHelper.CreateWorkbook(path);
            ISheet sheet = workbookBase.GetSheetAt(0);

            string filePath = ToolConfig.ExportCodeDir + "LangKey.cs";
            StringBuilder codeString = new StringBuilder();
            codeString.Append("namespace Excalibur.I18N\n");
            codeString.Append("{\n");
            codeString.Append("    /// <summary>\n");
            codeString.Append("    /// 工具生成的国际化语言Key\n");
            codeString.Append("    /// </summary>\n");
            codeString.Append("    public static class LangKey\n");
            codeString.Append("    {\n");

            int summaryIndex = -1;
            // The Summary header is matched without regard to case, and only its first match is
            // used.
            foreach (var cell in sheet.GetRow(ToolConfig.ColumnNameRow).Cells)
            {
                if (cell.StringCellValue.Equals("summary", StringComparison.InvariantCultureIgnoreCase))
                {
                    summaryIndex = cell.ColumnIndex;
                    break;
                }
            }

            if (summaryIndex < 0)
            {
                Log.Error(path + " 没有找到Summary列");
            }

            HashSet<uint> writtenIds = new HashSet<uint>();
            // 静态扫描baseString，取第一列id和Summary列
            int rowCount = sheet.LastRowNum;
            for (int rowIndex = Constant.I18NStartRow; rowIndex < (rowCount + 1); rowIndex++)
            {
                IRow row = sheet.GetRow(rowIndex);
                if (row != null)
                {
                    ICell keyCell = row.GetCell(0);
                    if (keyCell != null)
                    {
                        // For example, an id cell of 1001 yields the line public const uint
                        // Key_1001 = 1001; with a doc comment above it when the row's Summary cell
                        // has text.
                        var uintId = (uint)keyCell.NumericCellValue;
                        var key = $"Key_{uintId}";
                        // writtenIds stops repeated ids from producing duplicate constant names,
                        // which C# would reject. The first row with a given id supplies the
                        // summary.
                        if (!writtenIds.Contains(uintId))
                        {
                            writtenIds.Add(uintId);
                            var summary = GetValue(row.GetCell(summaryIndex));
                            if (!string.IsNullOrEmpty(summary))
                            {
                                codeString.Append($"       /// <summary>\n");
                                // A new /// prefix follows each newline inside a summary, so a
                                // multi-line summary stays a valid doc comment.
                                codeString.Append($"       /// {summary.Replace("\n", "\n       /// ")}\n");
                                codeString.Append($"       /// </summary>\n");
                            }

                            codeString.Append($"       public const uint {key.Trim()} = {uintId};\n");
                            codeString.Append('\n');
                        }
                    }
                }
            }

            codeString.Append("    }\n");
            codeString.Append("}\n");
            codeString.Append('\n');

            // 写入文件
            FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            try
            {
                // FileMode.Create truncates any existing file. The Dispose in finally still
                // releases the stream if the write throws.
                var buffer = Encoding.UTF8.GetBytes(codeString.ToString());
                fileStream.Write(buffer, 0, buffer.Length);
                fileStream.Flush();
                fileStream.Close();
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        /// <summary>
        /// 生成代码
        /// </summary>
        private void ReadProtoCode()
        {
            // 流的读写
            var className = "I18NStringReader";
            // Generates I18NStringReader.cs, which holds a Language enum, a static reader class
            // and the LanguagePack message class, all inside namespace DataManager.
            string filePath = ToolConfig.ExportCodeDir + className + ".cs";
            StringBuilder codeString = new StringBuilder();
            codeString.Append("using System;\n");
            codeString.Append("using ProtoBuf;\n");
            codeString.Append("using System.Collections.Generic;\n");
            codeString.Append("using System.IO;\n");
            codeString.Append("#if UNITY_EDITOR\n");
            codeString.Append("using UnityEngine;\n");
            codeString.Append("#endif\n");
            codeString.Append("using pb = global::Google.Protobuf;\n");
            codeString.Append("using pbc = global::Google.Protobuf.Collections;\n");
            codeString.Append('\n');

            codeString.Append("namespace DataManager\n");
            codeString.Append("{\n");
            codeString.Append("    public enum Language\n");
            codeString.Append("    {\n");
            foreach (var langKvp in _uintDictionary)
            {
                // Enum members are the language headers upper-cased, in _uintDictionary's
                // enumeration order; for example, headers CN and en become CN and EN.
                codeString.Append("        " + langKvp.Key.ToUpper() + ",\n");
            }

            codeString.Append("    }\n");
            codeString.Append('\n');

            codeString.Append("    /// <summary>\n");
            codeString.Append("    /// 导表工具生成的类\n");
            codeString.Append("    /// </summary>\n");
            codeString.Append("    [ProtoContract]\n");
            codeString.Append("    public static class " + className + "\n");
            codeString.Append("    {\n");
            codeString.Append("        /// <summary>\n");
            codeString.Append("        /// 语言目录\n");
            codeString.Append("        /// </summary>\n");
            codeString.Append("        private static readonly Dictionary<Language, string> Inventory = new Dictionary<Language, string>\n");
            codeString.Append("        {\n");
            foreach (var langKvp in _uintDictionary)
            {
                // Inventory pairs each enum member with the header text as written, since the data
                // file names use that text rather than the upper-cased form.
                codeString.Append("            {" + "Language." + langKvp.Key.ToUpper() + ", \"" + langKvp.Key + "\"},\n");
            }

            codeString.Append("        };\n");
            codeString.Append('\n');
            codeString.Append("        private static readonly Dictionary<int, string> Paths = new Dictionary<int, string>();\n");
            codeString.Append('\n');
            codeString.Append("        /// <summary>\n");
            codeString.Append("        /// 设置读取路径\n");
            codeString.Append("        /// </summary>\n");
            codeString.Append("        public static void SetReadPath(string dataDir)\n");
            codeString.Append("        {\n");
            codeString.Append("            foreach (var item in Inventory)\n");
            codeString.Append("            {\n");
            // SetReadPath has to be called before Read. Paths starts empty, and Read returns null
            // for any language without a path.
            codeString.Append("                Paths[(int)item.Key] = $\"{dataDir}StringConfig_{item.Value}.tbx\";\n");
            codeString.Append("            }\n");
            codeString.Append("        }\n");
            codeString.Append('\n');
            codeString.Append("        /// <summary>\n");
            codeString.Append("        /// 读取指定语言包\n");
            codeString.Append("        /// </summary>\n");
            codeString.Append("        public static LanguagePack Read(Language lang)\n");
            codeString.Append("        {\n");
            codeString.Append("            Paths.TryGetValue((int)lang, out var path);\n");
            codeString.Append("            if (path == null) return null;\n");
            // Read parses the whole stream with LanguagePack.Parser and closes the stream before
            // returning the pack.
            codeString.Append("            var stream = GameBox.Facades.AssetExpress.Instance.FileUtils.ReadAllStream(path);\n");
            codeString.Append("            var pack = LanguagePack.Parser.ParseFrom(stream);\n");
            codeString.Append("            stream.Close(); stream.Dispose(); stream = null;\n");
            codeString.Append("            return pack;\n");
            codeString.Append("        }\n");
            codeString.Append("    }\n");
            codeString.Append('\n');
            // LanguagePackExportString declares map field 1 (id to text) and map field 2 (key to
            // text). Protobuf tags are field number times 8 plus wire type. So 10 = 1*8+2 and 18 =
            // 2*8+2 for the two length-delimited map fields. Inside an entry, key tag 8 = 1*8+0
            // marks a varint id, key tag 10 marks a string key, and value tag 18 marks the text.
            codeString.Append(LanguagePackExportString);
            codeString.Append("}\n");

            // 写入文件
            FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            try
            {
                var buffer = Encoding.UTF8.GetBytes(codeString.ToString());
                fileStream.Write(buffer, 0, buffer.Length);
                fileStream.Flush();
                fileStream.Close();
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        /// <summary>
        /// 差异文件创建
        /// </summary>
        /// <param name="fileName"></param>
        public void DiffFile(string fileName)
        {
            // ReadBackup replaces both export maps with the backup's contents. After this call the
            // instance no longer holds the data loaded from the current sheets.
            ReadBackup(fileName);
            // Either map being empty counts as failure. When ReadBackup finds nothing, the maps
            // keep whatever this instance loaded earlier.
            if (_uintDictionary.Count == 0 || _stringDictionary.Count == 0)
            {
                Log.Error("没有读取到备份数据");
                return;
            }

            // 语言差异表格
            string[] files = ExcelHelper.GetFiles(ToolConfig.I18nSourceDir);

            // Both diff maps collect across all source files. An id or key changed in several
            // files keeps the text from the last file processed.
            Dictionary<uint, string> uintDiff = new Dictionary<uint, string>();
            Dictionary<string, string> strDiff = new Dictionary<string, string>();

            for (int i = 0; i < files.Length; i++)
            {
                string path = files[i];
                Diff(path, uintDiff, strDiff);
            }

            CreateDiffFile(uintDiff, strDiff);
        }

        /// <summary>
        /// 读取备份文件，用于和当前的文件比对差异
        /// </summary>
        private void ReadBackup(string fileName)
        {
            // Looks in the Backup folder under LocalizationDir and loads the first file, in
            // GetFiles order, whose path contains fileName. A partial timestamp can therefore
            // select a backup, but it may also match more than one.
            string[] files = ExcelHelper.GetFiles(Path.Combine(ToolConfig.LocalizationDir, "Backup"));
            if (files.Length == 0)
            {
                Log.Error("请先备份");
                return;
            }

            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                if (file.Contains(fileName))
                {
                    // The backup is deserialized with protobuf-net into LocalizationBackup. A map
                    // missing from it leaves the corresponding current map unchanged.
                    var localizationBackup = Serializer.Deserialize<LocalizationBackup>(new MemoryStream(File.ReadAllBytes(file)));

                    // 读取数据
                    if (localizationBackup?.UIntKeyDict != null)
                    {
                        _uintDictionary = localizationBackup.UIntKeyDict;
                    }

                    if (localizationBackup?.StringKeyDict != null)
                    {
                        _stringDictionary = localizationBackup.StringKeyDict;
                    }

                    Log.Info("对比文件:" + file);
                    return;
                }
            }

            Log.Error("没有找到目标文件");
        }

        /// <summary>
        /// 差异比对
        /// </summary>
        private void Diff(string path, Dictionary<uint, string> uintDiff, Dictionary<string, string> strDiff)
        {
            Log.Info("====多语言差异比对 " + path + "====");

            var workbook = ExcelHelper.CreateWorkbook(path);
            ISheet sheet = workbook.GetSheetAt(0);
            string name = path.ToLower();
            // 提取语言列
            GetLanguageColumn(sheet);

            // 提取各语言数据
            foreach (var lang in _langDict)
            {
                // Only the CN column is compared, so the diff reports changed source text, not
                // changed translations. _langDict is still left describing this file's columns,
                // and CreateDiffFile later builds its header from it.
                if (lang.Value.Trim().Equals("cn", StringComparison.InvariantCultureIgnoreCase))
                {
                    int rowCount = sheet.LastRowNum;
                    // A file is skipped entirely when CN is missing from either backup map.
                    if (_uintDictionary.TryGetValue(lang.Value, out var uIntMap) &&
                        _stringDictionary.TryGetValue(lang.Value, out var strMap))
                    {
                        if (name.Contains("basestring"))
                        {
                            // Id转Text
                            for (int rowIndex = Constant.I18NStartRow; rowIndex < rowCount + 1; rowIndex++)
                            {
                                IRow row = sheet.GetRow(rowIndex);
                                if (row != null)
                                {
                                    ICell keyCell = row.GetCell(0);
                                    if (keyCell != null)
                                    {
                                        ICell textCell = row.GetCell(lang.Key);
                                        var text = GetValue(textCell);

                                        // 先判断Key是否存在
                                        if (uIntMap.TryGetValue((uint)keyCell.NumericCellValue, out var value))
                                        {
                                            if (value != text)
                                            {
                                                // 差异化
                                                uintDiff[(uint)keyCell.NumericCellValue] = text;
                                                Log.Info($"有变化的Id ={keyCell}");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Key转Text
                            for (int rowIndex = Constant.I18NStartRow; rowIndex < rowCount + 1; rowIndex++)
                            {
                                IRow row = sheet.GetRow(rowIndex);
                                ICell keyCell = row?.GetCell(0);
                                if (keyCell != null)
                                {
                                    ICell textCell = row.GetCell(lang.Key);
                                    var key = GetValue(keyCell);
                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        var text = GetValue(textCell);
                                        if (strMap.TryGetValue(key, out var value))
                                        {
                                            if (value != text)
                                            {
                                                // 差异化
                                                strDiff[key] = text;
                                                Log.Info("有变化的Key =" + key);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 创建excel
        /// </summary>
        private void CreateDiffFile(Dictionary<uint, string> uintDiff, Dictionary<string, string> strDiff)
        {
            // The header comes from _langDict as the last Diff call left it, that is, the language
            // columns of the last source file read.
            XSSFWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            IRow head = sheet.CreateRow(0);
            int cellIndex = 0;
            Dictionary<string, int> headIndexMap = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            // Old-text columns come first, then one New column per language; languages CN and EN
            // give CN, EN, NewCN, NewEN in columns 0 to 3. Header lookup ignores case, and a label
            // repeated ignoring case makes Add throw.
            foreach (var label in _langDict.Values)
            {
                head.CreateCell(cellIndex, CellType.String).SetCellValue(label);
                headIndexMap.Add(label, cellIndex);
                cellIndex++;
            }

            foreach (var label in _langDict.Values)
            {
                var newLabel = "New" + label;
                head.CreateCell(cellIndex, CellType.String).SetCellValue(newLabel);
                headIndexMap.Add(newLabel, cellIndex);
                cellIndex++;
            }

            int rowIndex = 1;
            foreach (KeyValuePair<uint, string> kvp in uintDiff)
            {
                IRow row = sheet.CreateRow(rowIndex);
                foreach (var label in _langDict.Values)
                {
                    _uintDictionary.TryGetValue(label, out var tableDict);
                    // For each changed id, every language's backup text goes into that language's
                    // column and the new CN text goes into NewCN, while the other New columns stay
                    // empty. Without a CN header, nothing is written to the row.
                    if (headIndexMap.TryGetValue(label, out var textIndex) &&
                        headIndexMap.TryGetValue("NewCN", out var newTextIndex) &&
                        tableDict != null)
                    {
                        if (tableDict.TryGetValue(kvp.Key, out var tableText))
                        {
                            row.CreateCell(textIndex, CellType.String).SetCellValue(tableText);
                        }

                        row.CreateCell(newTextIndex, CellType.String).SetCellValue(kvp.Value);
                    }
                }

                rowIndex++;
            }

            foreach (KeyValuePair<string, string> kvp in strDiff)
            {
                IRow row = sheet.CreateRow(rowIndex);
                foreach (var label in _langDict.Values)
                {
                    _stringDictionary.TryGetValue(label, out var tableDict);
                    if (headIndexMap.TryGetValue(label, out var textIndex) &&
                        headIndexMap.TryGetValue("NewCN", out var newTextIndex) &&
                        tableDict != null)
                    {
                        // Key-based entries follow the id-based rows and fill the same columns,
                        // with old text from _stringDictionary and the new CN text in NewCN.
                        if (tableDict.TryGetValue(kvp.Key, out var tableText))
                        {
                            row.CreateCell(textIndex, CellType.String).SetCellValue(tableText);
                        }

                        row.CreateCell(newTextIndex, CellType.String).SetCellValue(kvp.Value);
                    }
                }

                rowIndex++;
            }

            var path = ToolConfig.LocalizationDir + "Diff.xlsx";
            ExcelHelper.WriteExcel(workbook, path);
        }


        /// <summary>
        /// 在Excel中查找对应表格，然后拷贝内容到国际化库文本中
        /// 注意，应保证下列国际化库文本存在对应的Excel表格：
        /// BaseString、DslString、PrefabString
        /// </summary>
        public void CopySheetI18nString()
        {
            // Each sheet of I18NString.xlsx in ExcelDir is matched to the source file whose name
            // without extension equals the sheet name exactly, case included.
            IWorkbook workbook = ExcelHelper.CreateWorkbook(Path.Combine(ToolConfig.ExcelDir, "I18NString.xlsx"));

            string[] files = ExcelHelper.GetFiles(ToolConfig.I18nSourceDir);
            for (int index = 0; index < workbook.NumberOfSheets; index++)
            {
                ISheet sheet = workbook.GetSheetAt(index);
                // A fresh workbook is made for each sheet, so the matched file is overwritten with
                // a one-sheet copy of it. Sheets with no matching file produce no output.
                XSSFWorkbook xssfWorkbook = new XSSFWorkbook();
                // 根据表格名字搜索Excel
                for (int i = 0; i < files.Length; i++)
                {
                    string path = files[i];
                    if (sheet.SheetName == Path.GetFileNameWithoutExtension(path))
                    {
                        sheet.CopyTo(xssfWorkbook, sheet.SheetName, true, true);
                        ExcelHelper.WriteExcel(xssfWorkbook, path);
                        Log.Info("......copy:" + path);
                        // The search stops at the first matching file.
                        break;
                    }
                }
            }
        }
    }
}
