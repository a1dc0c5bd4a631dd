/*
 * Reads settings from command-line arguments, or from environment variables when none are given,
 * then runs the controller in the configured mode.
 */
using System;
using StringTool.Controllers;
using StringTool.Utilities;

namespace StringTool
{
	internal static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 0)
			{
				ToolConfig.Init(args);
			}
			else
			{
				ToolConfig.InitEnv();
			}

			try
			{
				Controller.Instance.Execute(ToolConfig.Mode);
			}
			catch (Exception e)
			{
				Log.Error(e.Message + "\n" + e.StackTrace);
				return 1;
			}

			return 0;
		}
	}
}
