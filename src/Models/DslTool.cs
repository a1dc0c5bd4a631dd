/*
 * Moves quoted text out of DSL script files and into keys kept in a spreadsheet. Each workbook
 * whose path contains dslstring is handled in turn. The existing key-to-text rows on its first
 * sheet are loaded into a shared text-to-key dictionary. Every DSL file whose name lacks _old is
 * then scanned for quoted literals, and each literal is swapped for its key, with DSL_n keys
 * minted for new text. The dictionary is then written back into the sheet. The two fields carry
 * state between these steps, so the steps must run in that order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using StringTool.Utilities;

namespace StringTool.Models
{
    public class DslTool
    {
        /// <summary>
        /// Holds the DSL files found under ToolConfig.DslDir; ReplaceAllDsl walks this list.
        /// </summary>
        private readonly List<FileInfo> _fileInfos = new List<FileInfo>();
        /// <summary>
        /// Maps text, with its quotes stripped, to its key. Because text is the dictionary key, one
        /// text gets one key, while the sheet's key column holds the values.
        /// </summary>
        private readonly Dictionary<string, string> _stringDict = new Dictionary<string, string>();

        public void DslExecute()
        {
            string[] excelPaths = ExcelHelper.GetFiles(ToolConfig.I18nSourceDir);

            foreach (string path in excelPaths)
            {
                // The match is case-insensitive and covers the whole path, so a folder name
                // containing dslstring also qualifies.
                if (path.ToLower().Contains("dslstring"))
                {
                    IWorkbook excel = ExcelHelper.CreateWorkbook(path);
                    // The text-to-key dictionary is reset here for each workbook and filled
                    // with the keys its sheet already holds.
                    ImportDsl();
                    ReadDslSheet(excel);
                    ReplaceAllDsl();
                    UpdateDslSheet(path, excel);
                }
            }  
        }

        private void ImportDsl()
        {
            Utility.GetFiles(_fileInfos, ToolConfig.DslDir, ".dsl", true);
            _stringDict.Clear();
        }

        private void ReadDslSheet(IWorkbook excel)
        {
            var sheet = excel.GetSheetAt(0);
            // Finds the CN text column from the header row; column 0 holds the key.
            int cnIndex = ExcelHelper.GetColumnIndex(sheet.GetRow(ToolConfig.ColumnNameRow), GlobalConst.Cn);
            for (int i = Constant.I18NStartRow; i <= sheet.LastRowNum; i++)
            {
                var row = sheet.GetRow(i);
                string key = row?.GetCell(0).GetValue();
                if (!string.IsNullOrEmpty(key))
                {
                    // If two rows hold the same CN text, the later row's key wins, because the
                    // indexer overwrites the earlier entry.
                    _stringDict[row.GetCell(cnIndex).GetValue()] = key;
                }
            }
        }

        private void ReplaceAllDsl()
        {
            if (_fileInfos == null || _fileInfos.Count == 0)
            {

                Log.Warning("没有检索到DSL文件");
                return;
            }

            Log.Info($"检索到的DSL文件数 = {_fileInfos.Count}");

            foreach (var fileInfo in _fileInfos)
            {
                // Skips the _old backups that ReplaceDsl writes, so a backup is never itself
                // rewritten.
                if (!fileInfo.Name.ToLower().Contains("_old"))
                {
                    ReplaceDsl(fileInfo);
                }
            }
        }

        private void UpdateDslSheet(string filePath, IWorkbook excel)
        {
            try
            {

                if (excel == null)
                {
                    return;
                }

                var sheet = excel.GetSheetAt(0);
                Log.Info($"开始更新DslSheet······" + "\n");
                // Nothing is written to disk when the dictionary is empty.
                if (_stringDict.Count == 0)
                {
                    Log.Info("匹配到的Key数目为0，无需更新");
                    return;
                }
                else
                {
                    Log.Info($"匹配到的Key数目 = {_stringDict.Count}" + "\n");
                }

                if (sheet == null)
                {
                    Log.Warning("Sheet = dslstring为null，停止更新");
                    return;
                }

                int cnIndex = -1;
                foreach (var cell in sheet.GetRow(ToolConfig.ColumnNameRow).Cells)
                {
                    if (Utility.GetValue(cell).ToLower().Trim() == "cn")
                    {
                        cnIndex = cell.ColumnIndex;
                        break;
                    }
                }
                if (cnIndex == -1)
                {
                    Log.Error("没有找到CN列");
                }
                if (sheet.LastRowNum < 6)
                {
                    Log.Error("行数少于7");
                }

                // 找到已经存在的Key
                Dictionary<string, int> addedRows = new Dictionary<string, int>();
                // Records the row of each sheet key that is still a value in the dictionary, so
                // that row is rewritten in place rather than appended. A key appearing in two rows
                // makes Add throw; the catch below logs it and the workbook is not saved.
                for (int i = sheet.LastRowNum; i >= Constant.I18NStartRow; i--)
                {
                    var row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }
                    var cell = row.GetCell(0);
                    if (cell == null)
                    {
                        continue;
                    }
                    string keyValue = Utility.GetValue(cell);
                    if (_stringDict.Any(kv => kv.Value == keyValue))
                    {
                        addedRows.Add(keyValue, row.RowNum);
                    }
                }

                // 把新的Key加进去
                int offset = sheet.LastRowNum;
                // offset starts at the last used row and is raised before each CreateRow. For
                // example, with LastRowNum 20, two new keys land in rows 21 and 22.
                foreach (KeyValuePair<string, string> pair in _stringDict)
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        IRow row;
                        if (addedRows.TryGetValue(pair.Value, out int rowNum))
                        {
                            row = sheet.GetRow(rowNum);
                            if (row == null)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            offset++;
                            row = sheet.CreateRow(offset);
                        }
                        // Existing rows get their key and CN cells recreated, which refreshes the
                        // CN text from the dictionary.
                        row.CreateCell(0).SetCellValue(pair.Value);
                        row.CreateCell(cnIndex).SetCellValue(pair.Key);
                    }

                }

                // Saves over the workbook the sheet was read from.
                ExcelHelper.WriteExcel(excel, filePath);

                Log.Info($"更新DslSheet完成······" + "\n");
            }
            catch (Exception e)
            {
                Log.Error(e.Message + "\n" + e.StackTrace);
            }

        }

        private void ReplaceDsl(FileInfo fileInfo)
        {
            Log.Info("======== 替换" + fileInfo.Name + "中 ========\n");

            // 先把DSL里待替换的字符串存起来
            using (FileStream fs = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    Dictionary<string, string> targetDict = new Dictionary<string, string>();
                    // The bare name is used below to build the backup name name_old.dsl.
                    string fileName = fileInfo.Name.Replace(".dsl", "");
                    // A match ends at its literal's own closing quote, so two literals on one line
                    // get a key each.
                    var regex = new Regex(GlobalConst.RegexConst.RegexArg);

                    // count picks up from the dictionary size, which has grown with keys minted in
                    // earlier files. For example, 10 sheet keys plus 3 minted earlier start count
                    // at 13, so the first new text here tries DSL_14.
                    int count = _stringDict.Count;

                    while (!sr.EndOfStream)
                    {
                        string fileString = sr.ReadLine();

                        if (string.IsNullOrEmpty(fileString))
                            continue;

                        foreach (Match match in regex.Matches(fileString))
                        {
                            // s keeps its quotes; it is the exact text later replaced in the file.
                            string s = match.ToString();

                            // A literal already seen earlier in this file is mapped and logged
                            // only once.
                            if (!targetDict.TryGetValue(s, out string foundValue))
                            {
                                // Stripping the quotes lets the text be looked up as it appears in
                                // the sheet's CN column.
                                string value = s.Replace("\"", "");
                                if (_stringDict.TryGetValue(value, out string newValue))
                                {
                                    targetDict.Add(s, "\"" + newValue + "\"");
                                }
                                else
                                {
                                    // Keys are numbered on from the dictionary size, which
                                    // already holds the keys in the sheet, skipping any key
                                    // in use, so new text never shares a key.
                                    do
                                    {
                                        count++;
                                        newValue = $"DSL_{count}";
                                    } while (_stringDict.ContainsValue(newValue));
                                    _stringDict.Add(value, newValue);
                                    targetDict.Add(s, "\"" + newValue + "\"");
                                }

                                Log.Info("替换字符串" + s + " => Key分配 = " + newValue + "\n");
                            }
                        }
                    }

                    // The read pass only collects replacements; closing here releases the file
                    // before it is read whole and overwritten below.
                    fs.Close();
                    sr.Close();

                    // 生成新的DSL
                    if (targetDict.Count == 0)
                    {
                        // A file with no literals gets no backup and is left as it is.
                        return;
                    }

                    var dslString = File.ReadAllText(fileInfo.FullName);

                    File.WriteAllText(fileInfo.FullName.Replace(fileInfo.Name, fileName + "_old.dsl"), dslString);

                    foreach (var oldStr in targetDict)
                    {

                        // Each quoted literal is replaced at every occurrence in the whole text,
                        // so one pass per distinct literal is enough.
                        dslString = dslString.Replace(oldStr.Key, oldStr.Value);
                    }

                    // After this write, the pre-replacement text survives only in the _old.dsl
                    // copy.
                    File.WriteAllText(fileInfo.FullName, dslString);
                }

            }
        }

    }
}
