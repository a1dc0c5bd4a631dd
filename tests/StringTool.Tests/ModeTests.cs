/*
 * Drives the built tool end to end. Each test builds a fresh Workspace in its own temporary folder
 * and seeds it with sheets. It then runs the program as a child process, with the mode number as
 * the first argument. Finally it checks the exit code, the console output, cells of the written
 * workbooks, the tbx language packs or the rewritten text files. Tests share no state, so their
 * order does not matter. Cell reads the first sheet, and row 7 is the first data row under the
 * headers on row 1.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using StringTool.Protobuf;
using Xunit;

namespace StringTool.Tests
{
    public class ModeTests
    {
        /// <summary>
        /// Relative to the workspace root; these are source sheets that the Workspace constructor
        /// already seeds.
        /// </summary>
        private const string Base = "Loc/I18nSource/basestring.xlsx";
        private const string Prefab = "Loc/I18nSource/prefabstring.xlsx";

        [Fact]
        public void Update_RebuildsConfigSheetAndTakesTranslationsFromTheLibrary()
        {
            var w = new Workspace();
            Assert.Equal(0, w.Run(w.Args(1)).Code);
            Assert.Equal("item_1", w.Cell("Loc/I18nSource/configstring.xlsx", 7, 0));
            Assert.Equal("Sword", w.Cell("Loc/I18nSource/configstring.xlsx", 7, 2));
            // Column 4 is en because the seeded basestring sheet has a blank header in column 2.
            // The library maps 确定 to OK, so the en text of id 1001 changes from Old to OK.
            Assert.Equal("OK", w.Cell(Base, 7, 4));
            // Base sheets are cleared first, so text the library lacks is dropped; cn stays.
            Assert.Equal(new[] { "", "取消" }, new[] { w.Cell(Base, 9, 4), w.Cell(Base, 9, 3) });
        }

        [Fact]
        public void Export_WritesOnePackPerLanguageAndTheReaderCode()
        {
            var w = new Workspace();
            // The p_sum cells are formulas that Sheet evaluates before saving. The export gets
            // their results, 3 for =1+2 and True for =1>0, not the formula text.
            w.Sheet(Prefab, "prefabstring", 1, new[] { "key", "cn", "en" }, new object[] { "p_ok", "好的", "" }, new object[] { "p_sum", "=1+2", "=1>0" });
            Assert.Equal(0, w.Run(w.Args(2)).Code);
            var en = w.Pack("en");
            // Rows keyed by numeric id land in UIntKeyDict and rows keyed by text land in
            // StringKeyDict.
            Assert.Equal(new[] { "Old", "True" }, new[] { en.UIntKeyDict[1001], en.StringKeyDict["p_sum"] });
            Assert.Equal(new[] { "好的", "3" }, new[] { w.Pack("cn").StringKeyDict["p_ok"], w.Pack("cn").StringKeyDict["p_sum"] });
            // The two-line summary of id 1001 becomes two doc-comment lines above its constant.
            Assert.Contains("/// 确定\n       /// 按钮\n       /// </summary>\n       public const uint Key_1001 = 1001;", File.ReadAllText(w.Path("code/LangKey.cs")));
            Assert.Contains("{Language.EN, \"en\"}", File.ReadAllText(w.Path("code/I18NStringReader.cs")));
        }

        [Fact]
        public void Settings_ComeFromTheEnvironmentWithoutArguments_AndMissingOnesStop()
        {
            var w = new Workspace();
            var names = new[] { "Mode", "ExcelDir", "LocalizationDir", "StringLibPath", "ExportCodeDir", "ExportTbxDir", "DslDir", "BackupFileName" };
            // Each setting name is paired with the argument at the same position in Args(2), so
            // the environment carries the same values as a normal run.
            var settings = names.Zip(w.Args(2)).ToDictionary(p => p.First, p => p.Second);
            Assert.Equal(0, w.Start(settings).Code);
            Assert.Equal("Old", w.Pack("en").UIntKeyDict[1001]);

            // Without Mode in the environment, or with too few arguments, the tool prints an
            // export error.
            settings.Remove("Mode");
            Assert.Contains("[EXPORT ERROR]", w.Start(settings).Output);
            Assert.Contains("[EXPORT ERROR]", w.Run("2", "table/", "Loc/").Output);
        }

        [Fact]
        public void Full_ExportsTheTextJustTakenFromTheLibrary()
        {
            var w = new Workspace();
            // Both asserted texts come from the library: item_1 is copied from table/Item.xlsx,
            // and 1001 replaces the Old text the sheet held.
            Assert.Equal(0, w.Run(w.Args(3)).Code);
            var en = w.Pack("en");
            Assert.Equal("Sword", en.StringKeyDict["item_1"]);
            Assert.Equal("OK", en.UIntKeyDict[1001]);
        }

        [Fact]
        public void Dsl_KeysEachLiteralAndKeepsTheKeysOfEarlierRuns()
        {
            var w = new Workspace();
            const string dsl = "Loc/I18nSource/dslstring.xlsx";
            // DSL_1 was taken out of the sheet, so the next free key is DSL_3.
            w.Sheet(dsl, "dslstring", 1, new[] { "key", "cn", "en" }, new object[] { "DSL_2", "旧的", "Old" });
            // The asserts show only "宝剑" replaced by a key, with "sword" left as it was, and the
            // untouched text kept in quest_old.dsl.
            File.WriteAllText(w.Path("dsl/quest.dsl"), "show(\"宝剑\", \"sword\");\n");
            Assert.Equal(0, w.Run(w.Args(4)).Code);
            Assert.Equal("show(\"DSL_3\", \"sword\");\n", File.ReadAllText(w.Path("dsl/quest.dsl")));
            Assert.Equal("show(\"宝剑\", \"sword\");\n", File.ReadAllText(w.Path("dsl/quest_old.dsl")));

            // A second run only keys the new file and appends DSL_4 after the earlier rows, so
            // existing keys stay stable.
            File.WriteAllText(w.Path("dsl/talk.dsl"), "say(\"新的对话\");\n");
            Assert.Equal(0, w.Run(w.Args(4)).Code);
            Assert.Equal("say(\"DSL_4\");\n", File.ReadAllText(w.Path("dsl/talk.dsl")));
            Assert.Equal(new[] { "DSL_2", "旧的", "DSL_3", "宝剑", "DSL_4", "新的对话" },
                new[] { w.Cell(dsl, 7, 0), w.Cell(dsl, 7, 1), w.Cell(dsl, 8, 0), w.Cell(dsl, 8, 1), w.Cell(dsl, 9, 0), w.Cell(dsl, 9, 1) });
        }

        [Fact]
        public void Untranslated_ListsTextWithoutTranslation_AndImportBringsItIntoTheLibrary()
        {
            var w = new Workspace();
            Assert.Equal(0, w.Run(w.Args(6)).Code);
            const string export = "Loc/Localization_en.xlsx";
            // p_ok is the only row with an empty en, so row 2 is empty. The header puts CN in
            // column 1.
            Assert.Equal(new[] { "CN", "p_ok", "好的", "" }, new[] { w.Cell(export, 0, 1), w.Cell(export, 1, 0), w.Cell(export, 1, 1), w.Cell(export, 2, 0) });

            // The headers differ in case and include a blank column. p_ok is appended on row 9,
            // after the two library rows on 7 and 8.
            w.Sheet(export, "en", 0, new[] { "KEY", null, "CN", "en" }, new object[] { "p_ok", null, "好的", "Fine" });
            Assert.Equal(0, w.Run(w.Args(5)).Code);
            Assert.Equal(new[] { "p_ok", "好的", "Fine" }, Enumerable.Range(0, 3).Select(c => w.Cell("Loc/StringLib.xlsx", 9, c)));

            File.Delete(w.Path(export));
            // This sheet has no CN header, and import stops with the format error message.
            w.Sheet("Loc/Localization_fr.xlsx", "fr", 0, new[] { "key", "fr" }, new object[] { "p_ok", "Bien" });
            Assert.Contains("导入文件格式错误", w.Run(w.Args(5)).Output);
        }

        [Fact]
        public void BackupThenDiff_ListsTextChangedSinceTheBackup()
        {
            var w = new Workspace();
            // Diff without a backup stops with a message.
            Assert.Contains("请先备份", w.Run(w.Args(9)).Output);
            Assert.Equal(0, w.Run(w.Args(8)).Code);
            var file = Directory.GetFiles(w.Path("Loc/Backup")).Single();
            LocalizationBackup backup;
            using (var stream = File.OpenRead(file)) backup = Serializer.Deserialize<LocalizationBackup>(stream);
            Assert.Equal("确定", backup.UIntKeyDict["cn"][1001]);
            Assert.Equal("好的", backup.StringKeyDict["cn"]["p_ok"]);

            w.Sheet(Base, "basestring", 1, new[] { "id", "summary", "cn", "en" }, new object[] { 1001.0, "", "确认", "Old" }, new object[] { 1002.0, "", "取消", "Stale" });
            // The backup is chosen by the first ten characters of its file name. Only 1001 changed
            // its cn text, and Diff row 1 holds its old cn, en and new cn.
            Assert.Equal(0, w.Run(w.Args(9, Path.GetFileName(file).Substring(0, 10))).Code);
            Assert.Equal(new[] { "Newcn", "确定", "Old", "确认" },
                new[] { w.Cell("Loc/Diff.xlsx", 0, 2), w.Cell("Loc/Diff.xlsx", 1, 0), w.Cell("Loc/Diff.xlsx", 1, 1), w.Cell("Loc/Diff.xlsx", 1, 2) });
        }

        [Fact]
        public void CopySheets_ReplacesTheSourceWorkbookOfTheSameName()
        {
            var w = new Workspace();
            // The sheet named prefabstring here replaces the source workbook of that name.
            w.Sheet("table/I18NString.xlsx", "prefabstring", 1, new[] { "key", "cn" }, new object[] { "p_new", "新的" });
            Assert.Equal(0, w.Run(w.Args(10)).Code);
            Assert.Equal("p_new", w.Cell(Prefab, 7, 0));
        }

        [Fact]
        public void RemoveDuplicates_PointsLaterKeysAtTheFirstKeyOfTheSameText()
        {
            var w = new Workspace();
            var rows = new[] { new object[] { 1.0, "item_1", "宝剑" }, new object[] { 2.0, "item_2", "宝剑" } };
            w.Sheet("table/Item.xlsx", "item", 1, new[] { "id", "key_name", "name" }, rows);
            w.Sheet("Select.xlsx", "item", 1, new[] { "id", "key_name", "name" }, rows);
            // Both rows have the same name text. Mode 11 points the later row of table/Item.xlsx
            // at item_1 but leaves Select.xlsx alone. Mode 12 applies the same change to the named
            // file and reports a missing one.
            Assert.Equal(0, w.Run(w.Args(11)).Code);
            Assert.Equal("item_1", w.Cell("table/Item.xlsx", 8, 1));
            Assert.Equal("item_2", w.Cell("Select.xlsx", 8, 1));

            Assert.Equal(0, w.Run(w.Args(12, "bk", "Select.xlsx")).Code);
            Assert.Equal("item_1", w.Cell("Select.xlsx", 8, 1));
            Assert.Contains("Excel文件不存在", w.Run(w.Args(12, "bk", "Missing.xlsx")).Output);
        }
    }
}
