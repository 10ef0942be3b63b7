/*
 * Enables visual styles and runs Form1 as the main window; the app ends when it closes.
 */
using System;
using System.Windows.Forms;

namespace ChannelAddresses
{
	internal static class Program
	{
		public const string sAppName = "Channel Address Refresh";

		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
	}
}
