/*
 * Windows helpers that build a device id ending in _WINDOWS and raise this process's window to the
 * foreground. BringAppWindowToFront finds the window once by walking the top-level windows until
 * one belongs to the current process, then caches the handle. It then briefly joins thread input
 * queues so that SetForegroundWindow is honoured. Win32 holds the user32 and kernel32 imports
 * these steps call.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Settings;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using System.Diagnostics;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
	[UsedImplicitly]
	public class WindowsPlatformMethods : PlatformMethods
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		/// <summary>
		/// Cached window handle; it stays zero until a lookup finds one, so a failed lookup is
		/// retried on the next call.
		/// </summary>
		private IntPtr window = IntPtr.Zero;

		public WindowsPlatformMethods(IBuildConfig buildconfig = null) : base(buildconfig)
		{
		}

		protected override string GetDeviceId()
		{			
			return $"{SystemInfo.deviceUniqueIdentifier}_WINDOWS";
		}

		public override void BringAppWindowToFront()
		{
			InitWindow();

			if (window == IntPtr.Zero)
			{
				Log.Error("Cannot find current process window.");
				return;
			}

			IntPtr currentWindow = Win32.GetForegroundWindow();
			// Nothing to do when this window already has the foreground.
			if (window == currentWindow)
			{
				return;
			}

			uint currentThreadId = Win32.GetCurrentThreadId();
			uint foregroundThreadId = Win32.GetWindowThreadProcessId(currentWindow, out _);
			uint appThreadId = Win32.GetWindowThreadProcessId(window, out _);

			// Attaching to the foreground window's input thread lets this thread take the
			// foreground, which Windows otherwise restricts; each attach is skipped when the two
			// threads are the same.
			if (currentThreadId != foregroundThreadId)
			{
				Win32.AttachThreadInput(currentThreadId, foregroundThreadId, true);
			}
			if (appThreadId != currentThreadId)
			{
				Win32.AttachThreadInput(appThreadId, currentThreadId, true);
			}

			Win32.SetForegroundWindow(window);
			Win32.ShowWindow(window, Win32.SW_SHOW);

			// Detaches under the same conditions as the attach above, so the input queues are
			// joined only for the duration of the focus change.
			if (currentThreadId != foregroundThreadId)
			{
				Win32.AttachThreadInput(currentThreadId, foregroundThreadId, false);
			}
			if (appThreadId != currentThreadId)
			{
				Win32.AttachThreadInput(appThreadId, currentThreadId, false);
			}
		}

		private void InitWindow()
		{
			if (window != IntPtr.Zero)
			{
				return;
			}

			window = FindCurrentWindowHandle();
		}

		/// <summary>
		/// Returns the first top-level window the enumeration yields whose owning process id equals
		/// this process's id, or zero when none matches.
		/// </summary>
		private static IntPtr FindCurrentWindowHandle()
		{
			int id = Process.GetCurrentProcess().Id;

			foreach (var wnd in EnumerateWindows())
			{
				Win32.GetWindowThreadProcessId(wnd, out uint pid);
				if (pid == id)
				{
					return wnd;
				}
			}

			return IntPtr.Zero;
		}

		private static IEnumerable<IntPtr> EnumerateWindows()
		{
			IntPtr wnd = IntPtr.Zero;

			while (true)
			{
				// With no parent and no class or title filter, FindWindowEx returns the top-level
				// window after wnd; starting from zero and feeding each result back walks all of
				// them until zero comes back.
				wnd = Win32.FindWindowEx(IntPtr.Zero, wnd, null, null);
				if (wnd == IntPtr.Zero)
				{
					break;
				}
				// Yielding lazily lets FindCurrentWindowHandle stop the walk at the first match.
				yield return wnd;
			}
		}
	}

	//external Declarations
	internal static class Win32
	{
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern uint GetCurrentThreadId();
		
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();
		
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
		public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern IntPtr FindWindowEx(IntPtr parentWindow, IntPtr previousChildWindow, string windowClass, string windowTitle);
		
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError=true)]
		public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
		
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern bool AttachThreadInput (uint idAttach, uint idAttachTo, bool fAttach);
		
		/// <summary>
		/// ShowWindow command that activates the window and shows it at its current size and
		/// position.
		/// </summary>
		public static readonly int SW_SHOW = 5;
		
		public static readonly uint LSFW_UNLOCK = 2;
	}
}
