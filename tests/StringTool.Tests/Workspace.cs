using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ProtoBuf;
using StringTool.Protobuf;

namespace StringTool.Tests
{
    /// <summary>
    /// A temporary folder laid out as the tool reads it, and the built program started on it as a
    /// child process: Log.Error ends the whole process.
    /// </summary>
    internal sealed class Workspace
    {
        public readonly string Root = Directory.CreateTempSubdirectory("stringtool").FullName;

        public Workspace()
        {
            foreach (var dir in new[] { "table", "Loc/I18nSource", "code", "tbx", "dsl" })
                Directory.CreateDirectory(Path(dir));
            Sheet("table/Item.xlsx", "item", 1, new[] { "id", "key_name", "name" }, new object[] { 1.0, "item_1", "宝剑" });
            // A blank header column, an empty row in the data range and a summary over two lines.
            Sheet("Loc/I18nSource/basestring.xlsx", "basestring", 1, new[] { "id", "summary", null, "cn", "en" },
                new object[] { 1001.0, "确定\n按钮", null, "确定", "Old" }, null, new object[] { 1002.0, "", null, "取消", "Stale" });
            Sheet("Loc/I18nSource/configstring.xlsx", "configstring", 1, new[] { "key", "cn", "en" });
            Sheet("Loc/I18nSource/prefabstring.xlsx", "prefabstring", 1, new[] { "key", "cn", "en" }, new object[] { "p_ok", "好的", "" });
            Sheet("Loc/I18nSource/dslstring.xlsx", "dslstring", 1, new[] { "key", "cn", "en" });
            Sheet("Loc/StringLib.xlsx", "lib", 1, new[] { "key", "cn", "en" }, new object[] { "a", "宝剑", "Sword" }, new object[] { "b", "确定", "OK" });
        }

        public string Path(string relative) => System.IO.Path.Combine(Root, relative);

        public string[] Args(int mode, string backup = "bk", params string[] select) =>
            new[] { mode.ToString(), "table/", "Loc/", "Loc/StringLib.xlsx", "code/", "tbx/", "dsl/", backup }.Concat(select).ToArray();

        /// <summary>
        /// Headers on headRow; data from row 7, or from row 1 under headers on row 0. A null row or
        /// cell is left out, and a text starting with = is a formula.
        /// </summary>
        public void Sheet(string file, string name, int headRow, string[] head, params object[][] rows)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet(name);
            for (int i = 0; i < 7; i++) sheet.CreateRow(i);
            var all = rows.Prepend(head).ToArray();
            for (int r = 0; r < all.Length; r++)
            {
                if (all[r] == null) continue;
                var row = sheet.CreateRow(r == 0 ? headRow : r + (headRow == 0 ? 0 : 6));
                for (int c = 0; c < all[r].Length; c++)
                {
                    if (all[r][c] is double number) row.CreateCell(c).SetCellValue(number);
                    else if (all[r][c] is string text && text.StartsWith("=")) row.CreateCell(c).SetCellFormula(text.Substring(1));
                    else if (all[r][c] != null) row.CreateCell(c).SetCellValue((string)all[r][c]);
                }
            }
            XSSFFormulaEvaluator.EvaluateAllFormulaCells(workbook);
            using (var stream = File.Create(Path(file))) workbook.Write(stream);
        }

        public string Cell(string file, int row, int column)
        {
            using (var stream = File.OpenRead(Path(file)))
                return WorkbookFactory.Create(stream).GetSheetAt(0).GetRow(row)?.GetCell(column)?.ToString() ?? "";
        }

        public LanguagePack Pack(string language)
        {
            using (var stream = File.OpenRead(Path($"tbx/StringConfig_{language}.tbx")))
                return Serializer.Deserialize<LanguagePack>(stream);
        }

        public (int Code, string Output) Run(params string[] args) => Start(new Dictionary<string, string>(), args);

        /// <summary>
        /// Standard input is closed so that Log.Error cannot wait for a key.
        /// </summary>
        public (int Code, string Output) Start(Dictionary<string, string> environment, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Root, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(typeof(ToolConfig).Assembly.Location);
            foreach (var arg in args) info.ArgumentList.Add(arg);
            foreach (var pair in environment) info.Environment[pair.Key] = pair.Value;
            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }
    }
}
