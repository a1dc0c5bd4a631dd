using System;
using System.IO;
using NPOI.SS.UserModel;

namespace StringTool.Utilities
{
	public static class ExcelHelper
	{
		/// <summary>
		/// Loads the whole workbook into memory and closes the file again; null when the file does
		/// not exist.
		/// </summary>
		public static IWorkbook CreateWorkbook(string path)
		{
			if(!File.Exists(path)) return null;
			using(FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return WorkbookFactory.Create(stream);
			}
		}

		/// <summary>
		/// This replaces the file. It shares access, since a caller may still hold its own read
		/// stream on the same file.
		/// </summary>
		public static void WriteExcel(IWorkbook workbook, string path)
		{
			using(FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
			{
				workbook.Write(stream, true);
			}
		}

		/// <summary>
		/// The index of the header cell whose trimmed text equals name, ignoring case; -1 when there
		/// is none.
		/// </summary>
		public static int GetColumnIndex(IRow row, string name)
		{
			foreach(ICell cell in row.Cells)
			{
				if(string.Equals(Utility.GetValue(cell).Trim(), name, StringComparison.OrdinalIgnoreCase))
					return cell.ColumnIndex;
			}
			return -1;
		}

		/// <summary>
		/// Full paths of the files directly in dir, whatever their extension; empty when dir does not
		/// exist.
		/// </summary>
		public static string[] GetFiles(string dir)
		{
			return Directory.Exists(dir) ? Directory.GetFiles(dir) : Array.Empty<string>();
		}

		public static string GetValue(this ICell cell)
		{
			return Utility.GetValue(cell);
		}
	}
}
