using System;
using System.Windows.Forms;
namespace FMRegisterUtility
{
	/// <summary>
	/// This is the main entry point to the application, and contains the main logic for the application
	/// </summary>
	internal class Program
	{
		/// <param name="args">This parameter should be provided by Windows when the application is run.</param>
		private static void Main(string[] args)
		{
			// Errors go to a message box when the program starts without arguments and to the
			// console otherwise. This keeps command-line runs from waiting on a dialog.
			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				new Switcher().Run(args);
			}
			catch (Exception ex)
			{
				if (args.Length == 0)
				{
					Switcher.MessageBox(ex.ToString(), null);
				}
				else
				{
					Console.WriteLine(ex.ToString());
				}
			}
		}
	}
}
