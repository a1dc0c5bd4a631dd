/*
 * Helpers for finding spreadsheet files, creating directories, building output paths and reading
 * NPOI cells as text. The directory scans return full paths or FileInfo objects, and GetValue
 * turns any cell type into a string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NPOI.SS.UserModel;


namespace StringTool.Utilities
{
	public class Utility
	{
		#region Excel

		/// <summary>
		/// Returns true when a spreadsheet's file name occurs inside any given string. Because this
		/// is a substring test, Item.xlsx also matches an entry ending in OldItem.xlsx.
		/// </summary>
		public static bool CheckExcel(string excelDir, string[] files)
		{
			if(!Directory.Exists(excelDir))
			{
				Log.Error("目录不存在 : " + excelDir);
				return true;
			}
			List<string> res = GetAllExcel(excelDir);
			int count = res.Count;
			for(int i = 0; i < count; i++)
			{
				string p = res[i];
				if(File.Exists(p))
				{
					for(int j = 0; j < files.Length; j++)
					{
						if(files[j].Contains(Path.GetFileName(p)))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		#endregion

		public static void CreateDir(string fullPath)
		{
			if(File.Exists(fullPath)) return;
			// For a/b/c/f.txt the parent splits into a, b and c, and a/b and then a/b/c are
			// created if missing. The first segment itself is never created.
			string[] strArray = fullPath.Substring(0, fullPath.LastIndexOf(Path.DirectorySeparatorChar)).Split(Path.DirectorySeparatorChar);
			if(strArray.Length <= 1) return;
			string path = strArray[0];
			for(int i = 1; i < strArray.Length; i++)
			{
				path = path + Path.DirectorySeparatorChar + strArray[i];
				if(!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
					Log.Info("创建文件:" + path);
				}
			}
		}

		public static List<string> GetAllExcel(string dir)
		{
			List<string> res = new List<string>();
			DirectoryInfo folder = new DirectoryInfo(dir);
			var files = folder.GetFiles("*");
			foreach(FileInfo file in files)
			{
				string path = folder.FullName + Path.DirectorySeparatorChar + file.Name;
				// Skips lock files whose names contain ~$. Extensions are matched by substring, so
				// a.xlsx.bak is kept too.
				if(file.Name.Contains("~$")) continue;
				if(file.Name.Contains(".xlsm") || file.Name.Contains(".xlsx")) res.Add(path);
			}
			return res;
		}

		public static string GetTbxPath(string fileName)
		{
			// This is plain concatenation: with the dir C:\out\ and the name Item, the result is
			// C:\out\Item.tbx.
			return ToolConfig.ExportTbxDir + fileName + ".tbx";
		}


		public static void GetFiles(List<FileInfo> refFiles, string folder, string suffix, bool recursive = false)
		{
			if(!Directory.Exists(folder))
				return;
			DirectoryInfo di = new DirectoryInfo(folder);
			var files = di.GetFiles("*");
			var dirs = di.GetDirectories();
			foreach(var file in files)
			{
				if(file.Name.EndsWith(suffix))
				{
					refFiles.Add(file);
				}
			}

			if(!recursive) return;

			foreach(var dir in dirs)
			{
				GetFiles(refFiles, dir.FullName, suffix, true);
			}
		}

		public static string GetValue(ICell cell)
		{
			if(cell == null) return string.Empty;
			string value;
			// A formula cell is read as its cached result, by that result's type.
			switch(cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
			{
			case CellType.Blank:
				value = string.Empty;
				break;
			case CellType.Numeric:
				value = cell.NumericCellValue.ToString(CultureInfo.InvariantCulture);
				break;
			case CellType.String:
				value = cell.StringCellValue;
				break;
			case CellType.Unknown:
				value = string.Empty;
				break;
			case CellType.Boolean:
				value = cell.BooleanCellValue.ToString();
				break;
			case CellType.Error:
				value = cell.ErrorCellValue.ToString();
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}

			// Every two-character backslash-n in the text becomes a real newline, whatever the
			// cell type.
			return value.Replace("\\n", "\n");
		}
	}
}
