/*
 * Holds the run settings in static members, which are filled at startup from positional arguments
 * or environment variables. Directory arguments are turned into absolute paths, and I18nSourceDir
 * is derived under LocalizationDir.
 */
using System;
using System.IO;
using System.Linq;
using StringTool.Utilities;

namespace StringTool
{
	/// <summary>
	/// All settings are static and stay unset until Init, InitEnv or Debug assigns them.
	/// </summary>
	public class ToolConfig
	{
		public static int Mode;
		public static string ExcelDir { get; private set; }
		public static string ExportTbxDir { get; private set; }
		public static string ExportCodeDir { get; private set; }
		public static string DslDir { get; private set; }
		public static string StringLibPath { get; private set; }
		public static string LocalizationDir { get; private set; }
		public static string I18nSourceDir { get; private set; }
		public static string BackupFileName { get; private set; }
		public static string SelectFileName { get; private set; }
		public const int ExportBeginRow = 7;
		public const int ColumnNameRow = 1;

		public static void Init(string[] args)
		{
			Log.Info($"args.length = {args.Length}\n");
			try
			{
				// The argument order is fixed: mode, excel dir, localization dir, string lib path,
				// code dir, tbx dir, dsl dir and backup name, then an optional selected file.
				// Fewer than eight entries, or a mode that is not an integer, makes this throw,
				// and the exception goes to Log.Error.
				Mode = int.Parse(args[0]);

				ExcelDir = Path.GetFullPath(args[1]);

				LocalizationDir = Path.GetFullPath(args[2]);

				StringLibPath = Path.GetFullPath(args[3]);

				ExportCodeDir = Path.GetFullPath(args[4]);

				ExportTbxDir = Path.GetFullPath(args[5]);

				DslDir = Path.GetFullPath(args[6]);

				BackupFileName = args[7];

				// InitEnv always passes nine entries, so an unset variable leaves SelectFileName
				// null, while an unset directory variable makes GetFullPath throw.
				if (args.Length > 8)
				{
					SelectFileName = args[8];
				}

				I18nSourceDir = Path.Combine(LocalizationDir, "I18nSource");
			}
			catch (Exception e)
			{
				Log.Error(e.Message + "\n" + e.StackTrace);
				throw;
			}
		}

		/// <summary>
		/// Reads the same settings, in Init's order, from environment variables named like the
		/// members, and hands them to Init.
		/// </summary>
		public static void InitEnv()
		{
			Init(new[] { nameof(Mode), nameof(ExcelDir), nameof(LocalizationDir), nameof(StringLibPath), nameof(ExportCodeDir), nameof(ExportTbxDir), nameof(DslDir), nameof(BackupFileName), nameof(SelectFileName) }
				.Select(Environment.GetEnvironmentVariable).ToArray());
		}

		/// <summary>
		/// Assigns fixed values directly, without Init's path resolution, and leaves SelectFileName
		/// unset. ExportTbxDir keeps its trailing separator, which GetTbxPath needs.
		/// </summary>
		public static void Debug()
		{
			Mode = 11;

			ExcelDir = @"F:\Project\Excalibur\client\Resource\Source\table";

			ExportCodeDir = @"F:\Project\Excalibur\client\Excalibur\Assets\Scripts\Excalibur\I18N\Language\";

			ExportTbxDir = @"F:\Project\Excalibur\client\Resource\Exported\Config\";

			DslDir = @"F:\Project\Excalibur\client\Resource\Source\Config";

			StringLibPath = @"F:\Project\Excalibur\client\Resource\Source\Localization\StringLib.xlsx";

			LocalizationDir = @"F:\Project\Excalibur\client\Resource\Source\Localization\";

			I18nSourceDir = Path.Combine(LocalizationDir, "I18nSource");

			BackupFileName = "2023-06-14 163557";
		}
	}
}
