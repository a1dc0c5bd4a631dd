/*
 * Writes timestamped, colour-coded lines to the console, and buffers Output lines until Print
 * shows and clears them. Error also dumps that buffer and runs the registered callback. Unless
 * Mode is 3 it then waits for a key, and finally it ends the process.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace StringTool.Utilities
{
	public class Log
	{
		/// <summary>
		/// Set through SetErrorCallback and invoked at most once, inside Error, before the process
		/// ends.
		/// </summary>
		private static Action _errorCallback;
		private static readonly StringBuilder StrBuilder;

        static Log()
        {
	        StrBuilder = new StringBuilder();
        }

        public static void SetErrorCallback(Action callback)
		{
			_errorCallback = callback;
		}

		public static void Output(string str)
		{
			// The timestamp is 24-hour time with milliseconds, for example 14:05:09:042.
			string time = DateTime.Now.ToString("HH:mm:ss:fff");
			StrBuilder.Append("[" + time + "] " + str + "\n");
		}

		public static void Print()
		{
			Console.ForegroundColor = ConsoleColor.Green;
			Console.WriteLine($"=======    执行完毕    ========\n{StrBuilder}");
			StrBuilder.Clear();
		}

		public static void Info(string str)
		{
			string time = DateTime.Now.ToString("HH:mm:ss:fff");
			Console.ForegroundColor = ConsoleColor.White;
			Console.WriteLine("[" + time + "] " + str);
		}

		public static void Warning(string str)
		{
			Console.ForegroundColor = ConsoleColor.DarkYellow;
			string time = DateTime.Now.ToString("HH:mm:ss:fff");
			Console.WriteLine("[" + time + "] " + str);
		}

		public static void Error(string str)
		{
			Console.ForegroundColor = ConsoleColor.DarkRed;
			string time = DateTime.Now.ToString("HH:mm:ss:fff");
			Console.WriteLine("[EXPORT ERROR] [" + time + "] " + str);
			Console.WriteLine($"[EXPORT ERROR] Output => \n{StrBuilder}");
			_errorCallback?.Invoke();
			StrBuilder.Clear();
			if (ToolConfig.Mode != 3)
				Console.ReadKey();
			// Kill ends the process here, so Error does not return to its caller.
			Process.GetCurrentProcess().Kill();
			Environment.Exit(0);
		}
	}
}
