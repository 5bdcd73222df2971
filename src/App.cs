/*
 * Keeps the WPF application to one running instance. If the named mutex already exists, this
 * process broadcasts a registered show message to all top-level windows and shuts down. Otherwise
 * it stores the arguments, attaches crash and session-end handlers, and opens the main window from
 * its XAML.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using RSS_čtečka.Okna;
using RSS_čtečka.Třídy;

namespace RSS_čtečka
{
	public class App : Application
	{
		private Mutex mutex;
		private static string[] args;
		private static bool probíháVypnutí;

		public static string[] Args => args;

		public static bool ProbíháVypnutí => probíháVypnutí;

		protected override void OnStartup(StartupEventArgs e)
		{
			// The out value is true only when this call created the mutex, so false means another
			// instance already holds it.
			mutex = new Mutex(true, "{319C74CF-3C96-4DC1-9E5B-10E5E9DA32C3}", out bool existujeAplikace);
			if (!existujeAplikace)
			{
				// Cleared so that OnExit does not release a mutex this process does not own.
				mutex = null;
				StatickéMetody.PostMessage((IntPtr)StatickéMetody.HWND_BROADCAST, StatickéMetody.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
				probíháVypnutí = true;
				Current.Shutdown();
			}
			else
			{
				args = e.Args;
				DispatcherUnhandledException += NeošetřenáVýjimka;
				SessionEnding += UkončováníRelace;
				base.OnStartup(e);
			}
		}

		private void NeošetřenáVýjimka(object source, DispatcherUnhandledExceptionEventArgs e)
		{
			// Each crash gets its own file next to the executable, named by the current UTC file
			// time.
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\crash" + DateTime.Now.ToFileTimeUtc() + ".txt";
			using StreamWriter streamWriter = new StreamWriter(path);
			streamWriter.WriteLine(e.Exception.Message);
			streamWriter.Write("\n");
			streamWriter.WriteLine(e.Exception.StackTrace);
		}

		private void UkončováníRelace(object sender, SessionEndingCancelEventArgs e)
		{
			probíháVypnutí = true;
			if (Current.MainWindow is HlavníOkno hlavníOkno)
			{
				// The upload result decides whether the session end is cancelled.
				e.Cancel = hlavníOkno.ProveďSynchronizaci_Upload(false);
				hlavníOkno.Close();
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			if (mutex != null)
			{
				mutex.ReleaseMutex();
			}
			base.OnExit(e);
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			StartupUri = new Uri("Okna/HlavníOkno.xaml", UriKind.Relative);
		}

		[STAThread]
		[DebuggerNonUserCode]
		public static void Main()
		{
			App app = new App();
			app.InitializeComponent();
			app.Run();
		}
	}
}
