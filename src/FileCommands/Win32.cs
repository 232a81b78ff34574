/*
 * Declares native entry points from shell32 and user32: adding a path to the shell's recent
 * documents, peeking the message queue and repainting a window. AutosaveHelper uses the repaint
 * call to refresh the main window after setting the status text.
 */
using System;
using System.Runtime.InteropServices;

namespace ValleTia.FileCommands
{
	public class Win32
	{
		public static uint SHARD_PATHW = 3;

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		public static extern void SHAddToRecentDocs(uint uFlags, [MarshalAs(UnmanagedType.LPWStr)] string str);

		[DllImport("user32.dll")]
		public static extern bool PeekMessage([In, Out] ref Win32.MSG msg, IntPtr hwnd, int msgMin, int msgMax, int remove);

		[DllImport("user32.dll")]
		public static extern bool RedrawWindow(IntPtr hWnd, [In] IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

		/// <summary>
		/// The field order and types follow the native MSG layout so PeekMessage can fill this
		/// struct by reference.
		/// </summary>
		public struct MSG
		{
			public IntPtr hwnd;
			public int message;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public int pt_x;
			public int pt_y;
		}
	}
}
