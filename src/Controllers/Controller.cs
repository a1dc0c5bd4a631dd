/*
 * Dispatches a numeric mode to one spreadsheet operation. It creates a fresh tool object for each
 * call, so no tool state carries over between runs. Modes that merge into spreadsheets first load
 * the string library through StringLibTool.GetStringLib.
 */
using StringTool.Models;
using StringTool.Utilities;

namespace StringTool.Controllers
{
    public class Controller
    {
        private static Controller _instance;

        /// <summary>
        /// The controller is created on first access and reused afterwards.
        /// </summary>
        public static Controller Instance => _instance ?? (_instance = new Controller());

        public void Execute(int mode)
        {
            // A mode with no case, such as 7, does no work but still reaches the log print below.
            switch (mode)
            {
                case 1:
                    new ExcelTool().UpdateMode(new StringLibTool().GetStringLib());
                    break;
                case 2:
                    new ExcelTool().ExportMode();
                    break;
                case 3:
                    new ExcelTool().FullMode(new StringLibTool().GetStringLib());
                    break;
                case 4:
                    new DslTool().DslExecute();
                    break;
                case 5:
                    new StringLibTool().ImportData();
                    break;
                case 6:
                    new ExcelTool().CreateUntranslatedExcel();
                    break;
                case 8:
                    new ExcelTool().BackupMode();
                    break;
                case 9:
                    new ExcelTool().DiffFile(ToolConfig.BackupFileName);
                    break;
                
                case 10://特殊工具，拷贝配置码库的数据到底表数据
                    new ExcelTool().CopySheetI18nString();
                    break;
                case 11://删除溯源表中重复的配置字符串
                    new ExcelTool().DelDuplicateConfigString();
                    break;
                case 12:
                    Log.Info("selectPath = "+ToolConfig.SelectFileName);
                    new ExcelTool().DelDuplicateConfigFile(ToolConfig.SelectFileName);
                    break;
            }

            // Called once after whichever branch ran, including when none ran.
            Log.Print();
        }
    }
}
