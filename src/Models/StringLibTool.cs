/*
 * Loads the string library workbook, then either exposes its rows by cn value or merges
 * localization spreadsheets into it and writes it back. ReadLib must run first: it sets _lib and
 * fills _keyMap with each cn value's row index, which UpdateLib uses to find or append target
 * rows. For each import file, ImportExcel rebuilds _columnIndexMap, which matches import column
 * positions to library columns by header name. UpdateRowData then copies only non-empty cells in
 * mapped columns. _keyMap is never cleared, so entries from an earlier ReadLib stay in it.
 */
using System.Collections.Generic;
using NPOI.SS.UserModel;
using StringTool.Utilities;

namespace StringTool.Models
{
    public class StringLibTool
    {
        private IWorkbook _lib;
        /// <summary>
        /// Maps cn value to library row index. The first occurrence wins; ReadLib logs and skips
        /// later duplicates.
        /// </summary>
        private Dictionary<string, int> _keyMap = new Dictionary<string, int>(1024);
        /// <summary>
        /// Maps import column position to library column position, and is rebuilt for each import
        /// file.
        /// </summary>
        private Dictionary<int,int> _columnIndexMap = new Dictionary<int, int>(8);

        public void ImportData()
        {
            ReadLib(ToolConfig.StringLibPath);
            ImportExcel();
            // Writes back to the same path it read from, after every import file has been merged.
            ExcelHelper.WriteExcel(_lib,ToolConfig.StringLibPath);
        }

        public StringLib GetStringLib()
        {
            ReadLib(ToolConfig.StringLibPath);
            Dictionary<string,IRow> chineseMap = new Dictionary<string, IRow>();
            ISheet sheet = _lib.GetSheetAt(0);
            IRow columnNameRow = sheet.GetRow(ToolConfig.ColumnNameRow);
            int cnIndex = ExcelHelper.GetColumnIndex(columnNameRow, GlobalConst.Cn);
            int maxRowIndex = sheet.LastRowNum;
            // Rows before I18NStartRow are skipped, and the bound includes LastRowNum because it
            // is the zero-based index of the last row.
            for (int i = Constant.I18NStartRow; i < maxRowIndex+1; i++)
            {
                IRow row = sheet.GetRow(i);
                if(row==null)continue;
                string key = row.GetCell(cnIndex).GetValue();
                if (string.IsNullOrEmpty(key))
                    continue;
                // Dictionary.Add throws if two library rows share a cn value, whereas ReadLib only
                // logs such duplicates.
                chineseMap.Add(key,row);
            }

            return new StringLib {ColumnNameRow = columnNameRow, ChineseMap = chineseMap};
        }

        private void ImportExcel()
        {
            var files = ExcelHelper.GetFiles(ToolConfig.LocalizationDir);
            foreach (var filePath in files)
            {
                // Only files whose path contains the prefix are imported; other files in the
                // directory are ignored.
                if(!filePath.Contains(GlobalConst.LocalizationFileNamePrefix))continue;
                _columnIndexMap.Clear();
                IWorkbook importData = ExcelHelper.CreateWorkbook(filePath);
                ISheet importSheet = importData.GetSheetAt(0);
                ISheet librarySheet = _lib.GetSheetAt(0);
                IRow importDataHeader = importSheet.GetRow(0);
                IRow librarySheetHeader = librarySheet.GetRow(ToolConfig.ColumnNameRow);
                for (int cellIndex = 0; cellIndex < importDataHeader.LastCellNum; cellIndex++)
                {
                    string columnName = importDataHeader.GetCell(cellIndex).GetValue();
                    int columnIndex = ExcelHelper.GetColumnIndex(librarySheetHeader, columnName);
                    // Import columns whose header has no match in the library header are dropped,
                    // so their cells are never copied.
                    if(columnIndex==-1)continue;
                    _columnIndexMap.Add(cellIndex,columnIndex);
                }

                // A file needs a cn column and at least two mapped columns, e.g. cn plus one
                // language. A file where only one column maps is logged and skipped.
                if (ExcelHelper.GetColumnIndex(importDataHeader, GlobalConst.Cn) == -1 || _columnIndexMap.Count<=1)
                {
                    Log.Error("导入文件格式错误");
                    continue;
                }
                
                UpdateLib(importData);
            }
        }

        private void ReadLib(string libPath)
        {
            _lib = ExcelHelper.CreateWorkbook(libPath);
            // Returns without filling _keyMap when the workbook cannot be created.
            if (_lib == null)
            {
                Log.Error("库文件读取错误");
                return;
            }

            ISheet sheet = _lib.GetSheetAt(0);
            IRow row = sheet.GetRow(ToolConfig.ColumnNameRow);
            int maxRowIndex = sheet.LastRowNum;
            int cnIndex = ExcelHelper.GetColumnIndex(row, GlobalConst.Cn);
            // 前七行是说明 从第八行开始
            for (int i = Constant.I18NStartRow; i < maxRowIndex+1;i++)
            {
                // A missing row yields null through the null-conditional and is skipped like an
                // empty key.
                string cn = sheet.GetRow(i)?.GetCell(cnIndex).GetValue();
                if(string.IsNullOrEmpty(cn))continue;
                if (_keyMap.ContainsKey(cn))
                {
                    Log.Error("库中存在重复的Key = " + cn);
                    continue;
                }

                _keyMap.Add(cn,i);
            }
        }

        private void UpdateLib(IWorkbook importData)
        {
            if(importData==null) return;
            ISheet importSheet = importData.GetSheetAt(0);
            int maxRowIndex = importSheet.LastRowNum;
            int cnIndex = ExcelHelper.GetColumnIndex(importSheet.GetRow(0), GlobalConst.Cn);
            ISheet librarySheet = _lib.GetSheetAt(0);
            int librarySheetRowCount = librarySheet.LastRowNum;
            // Row 0 is the import header, so data starts at row 1.
            for (int i = 1; i < maxRowIndex + 1; i++)
            {
                IRow row = importSheet.GetRow(i);
                if(row==null)continue;
                for (int cellIndex = cnIndex; cellIndex < row.LastCellNum; cellIndex++)
                {
                    string key = row.GetCell(cnIndex).GetValue();
                    if(string.IsNullOrEmpty(key))continue;//如果找不到key，则不添加，并且理论上应该在编辑器上避免这种情况发生
                   
                    
                    IRow target;
                    if (_keyMap.TryGetValue(key, out int rowIndex))
                    {
                        target = librarySheet.GetRow(rowIndex);
                    }
                    else
                    {
                        // New keys are appended after the library's current last row. With
                        // LastRowNum 50, the first new key goes to row 51 and the next to 52.
                        // _keyMap records them, so a repeated key later updates that row.
                        librarySheetRowCount++;
                        target = librarySheet.CreateRow(librarySheetRowCount);
                        _keyMap.Add(key, librarySheetRowCount);
                    }
                    
                    UpdateRowData(row, target);
                }
            }
        }

        private void UpdateRowData(IRow row, IRow target)
        {
            int cellCount = row.LastCellNum;
            for (int i = 0; i < cellCount; i++)
            {
                string value = row.GetCell(i)?.GetValue();
                // Empty cells never overwrite library values, so an import cannot clear an
                // existing entry.
                if (string.IsNullOrEmpty(value) || !_columnIndexMap.TryGetValue(i, out int columnIndex))
                    continue;
                
                ICell cell = target.GetCell(columnIndex);
                if (cell == null)
                {
                    // Creates the cell when the target row lacks it, as on a newly appended row.
                    target.CreateCell(columnIndex).SetCellValue(value);
                }
                else
                {
                    cell.SetCellValue(value);
                }
            }
        }
    }
}
