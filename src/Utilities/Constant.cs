namespace StringTool.Utilities
{
	public static class Constant
	{
		/// <summary>
		/// The first data row of an I18N sheet; rows 0 to 6 are header rows.
		/// </summary>
		public const int I18NStartRow = ToolConfig.ExportBeginRow;
	}
}
