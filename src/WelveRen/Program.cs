/*
 * Starts the Windows Forms application and allows only one running copy per settings-folder
 * suffix. An optional single argument of the form /I:<suffix> picks the suffix; any other command
 * line shows the syntax and exits. A named global mutex made from the executable's file name plus
 * the suffix tells whether that copy is already running. If it is, the code looks for the other
 * process's main window by title and brings it to the front instead of starting a second copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using WelveRen;

namespace WelveRen
{
	static class Program
	{
		/// <summary>
		/// Win32 user32 functions used to find the running copy's window, find its process and
		/// bring it forward.
		/// </summary>
		[DllImport("USER32.DLL")] public static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("USER32.DLL")] public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("USER32.DLL")] public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWindChildAfter, string lpClassName, string lpWindowName);
		[DllImport("USER32.DLL")] public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		[DllImport("USER32.DLL")] public static extern unsafe uint GetWindowThreadProcessId(IntPtr hWnd, uint* lpdwProcessID);

		const int SW_SHOWNORMAL = 1;

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			string suffix = "";

			if (Environment.GetCommandLineArgs().Length > 1)
			{
				if (Environment.GetCommandLineArgs().Length > 2)
				{
					ShowSyntax();
					Application.Exit();
					return;
				}

				string arg = Environment.GetCommandLineArgs()[1];
				// The "/I:" prefix is matched case-insensitively, and a length under 4 rejects an
				// empty suffix. For example, "/i:2" gives suffix "2".
				if ((arg.Length < 4) || !(arg.ToUpper().StartsWith("/I:")))
				{
					ShowSyntax();
					Application.Exit();
					return;
				}
				suffix = arg.Substring(3);
			}

			Application.ThreadException += new ThreadExceptionEventHandler(WelveRen.WelveRen_UIThreadException);

			// The "Global\" prefix makes the mutex visible across sessions. Suffix "2" appends
			// directly to the file name with no separator. The using block keeps the mutex held
			// while Application.Run runs.
			using (Mutex mutex = new Mutex(false, @"Global\" + Path.GetFileName(Application.ExecutablePath) + suffix))
			{
				// A zero timeout tests ownership without blocking. False means another process
				// holds the mutex.
				if (!mutex.WaitOne(TimeSpan.Zero, false))
				{
					int[] dwPId = new int[1];
					// A form is created only to read its title. The suffix is then appended to
					// build the window title to search for.
					string applicationName = new WelveRen(suffix).Text;

					if (suffix != "")
					{
						applicationName += " - " + suffix;
					}

					IntPtr hWnd = FindWindow(null, applicationName);
					string myProcessName = Process.GetCurrentProcess().ProcessName;
					bool firstWindowFound = false;
					// Walks every top-level window with that exact title, passing the previous
					// handle to FindWindowEx. It stops at the first window owned by a different
					// process with this process's name. If no window matches, hWnd ends as zero.
					while (!IntPtr.Zero.Equals(hWnd))
					{
						unsafe
						{
							// Pins the array so GetWindowThreadProcessId can write the owner's
							// process id into it.
							fixed (int* pdwPId = &dwPId[0])
							{
								GetWindowThreadProcessId(hWnd, (uint*)pdwPId);
							}
						}
						foreach (Process process in Process.GetProcesses())
						{
							if (process.ProcessName == myProcessName)
							{
								if (process.Id != Process.GetCurrentProcess().Id)
								{
									if (dwPId[0] == process.Id)
									{
										firstWindowFound = true;
										break;
									}
								}
							}
						}
						if (firstWindowFound) break;
						// loop through all windows
						hWnd = FindWindowEx(IntPtr.Zero, hWnd, null, applicationName);
					}

					if (!IntPtr.Zero.Equals(hWnd))
					{
						ShowWindow(hWnd, SW_SHOWNORMAL);
						SetForegroundWindow(hWnd);
					}
					else
					{
						MessageBox.Show("Unable to switch to already running appliction" + Environment.NewLine + "Open from taskbar or system tray", "Application already running", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					return;
				}
				Application.Run(new WelveRen(suffix));
			}
		}
		private static void ShowSyntax()
		{
			MessageBox.Show("Bad command line parameter. Syntax:" + Environment.NewLine
				+ "\"ObreNix Messenger300.exe\" /I:<settings folder suffix>" + Environment.NewLine
				+ "    E.g. \"ObreNix Messenger300.exe\" /I:2",
				"Program Initialisation");
		}
	}
}
