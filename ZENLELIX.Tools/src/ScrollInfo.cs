/*
 * Sequential layout keeps the seven int fields in their declared order when the struct is
 * marshalled to native code.
 */
using System.Runtime.InteropServices;

namespace ZENLELIX.Tools
{
	[StructLayout(LayoutKind.Sequential)]
	public struct ScrollInfo {
		public int cbSize;
		public int fMask;
		public int nMin;
		public int nMax;
		public int nPage;
		public int nPos;
		public int nTrackPos;
	}
}
