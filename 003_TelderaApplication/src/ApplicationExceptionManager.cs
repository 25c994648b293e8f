/*
 * Routes unhandled exceptions to the log: those raised on Windows Forms UI threads arrive through
 * Application.ThreadException, and those on other threads through AppDomain.UnhandledException.
 * Init subscribes to both and Dispose removes both handlers.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using log4net;

namespace Teldera.Application
{
	public class ApplicationExceptionManager : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ApplicationExceptionManager));

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			log.Error("An unhandled exception occurs in a worker thread: " + e.ExceptionObject);
		}

		private static void ApplicationForms_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			log.Error("An unhandled exception occurs", e.Exception);
		}

		#region IDisposable Members

		public void Dispose()
		{
			System.Windows.Forms.Application.ThreadException -= ApplicationForms_ThreadException;
			AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
		}

		#endregion

		/// <summary>
		/// Must run before the first window or control is created, because
		/// SetUnhandledExceptionMode throws once one exists. Entry calls it before
		/// ApplicationController builds the view.
		/// </summary>
		public void Init()
		{
			System.Windows.Forms.Application.ThreadException += ApplicationForms_ThreadException;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			/* 
			 * Catch all unhandled exception in main thread if mode is UnhandledExceptionMode.CatchException,
			 * instead of relying on the AppDomain's UnhandledException event.
			 */
			System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
		}
	}
}
