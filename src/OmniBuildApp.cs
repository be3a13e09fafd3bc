/*
 * Starts the OmniBuild window only when a process named omniView is running and no second copy of
 * this program is. The command line is scanned first, and the thread count it yields is passed to
 * the OmniBuild form. Application.Run blocks until that form closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace Cognex.OmniBuild
{
	internal static class OmniBuildApp
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Process[] runningProcess = Process.GetProcessesByName("omniView");
			int numThreads = 0;
			int perThreadQSize = 0;

			// A flag that is last on the line has no value after it and is ignored, while a value
			// that is not an integer makes Int32.Parse throw.
			for (int i = 0; i < args.Length; ++i)
			{
				string arg = args[i].ToLower();

				if (arg == "-numthreads")
				{
					if ((i + 1) < args.Length)
					{
						numThreads = Int32.Parse(args[i + 1]);
						i++;
					}
				}
				else if (arg == "q")
				{
					if ((i + 1) < args.Length)
					{
						perThreadQSize = Int32.Parse(args[i + 1]);
						i++;
					}
				}
			}

			if (runningProcess.Length == 0)
			{
				MessageBox.Show("There is no instance of omniView running");
				Application.Exit();
				return;
			}

			// only one instance of OmniBuild should be running at anytime
			string executablePath = Application.ExecutablePath;
			string[] splitString = executablePath.Split(new string[] {"\\", "/"}, StringSplitOptions.RemoveEmptyEntries);
			string applicationProcessName = splitString[splitString.Length - 1];

			// Process names carry no extension, so ".exe", in any letter case, is cut off; a path
			// without it makes LastIndexOf return -1 and Remove throw.
			applicationProcessName = applicationProcessName.Remove(applicationProcessName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase));

			Process[] availableProcesses = Process.GetProcessesByName(applicationProcessName);

			// The list includes this process, so one match means it runs alone and two or more
			// mean another copy is up.
			if (availableProcesses.Length > 1)
			{
				MessageBox.Show("There is already another instance of " + applicationProcessName + " running");
				Application.Exit();
				return;
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new OmniBuild(numThreads));
		}
	}
}
