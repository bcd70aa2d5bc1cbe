using System;
using System.Drawing.Imaging;
using JalreNex;

namespace Go
{
	/// <summary>
	/// Puts an enhanced metafile (a flowchart picture) on the Windows clipboard. The .NET clipboard
	/// cannot hand a Metafile to other programs, so the clipboard calls are made directly.
	/// </summary>
	public static class ClipboardMetafileHelper
	{
		/// <summary>
		/// Puts a copy of the metafile on the clipboard, owned by hWnd. The Metafile is spent:
		/// GetHenhmetafile leaves it unusable, so it is disposed here. True if the clipboard took it.
		/// </summary>
		public static bool PutEnhMetafileOnClipboard( IntPtr hWnd, Metafile mf )
		{
			bool		bResult = false;
			IntPtr		hEMF = mf.GetHenhmetafile();
			if( hEMF != IntPtr.Zero )
			{
				// the clipboard owns the copy once SetClipboardData succeeds
				IntPtr		hEMFCopy = Win32.CopyEnhMetaFile( hEMF, null );
				if( hEMFCopy != IntPtr.Zero )
				{
					if( Win32.OpenClipboard( hWnd ) )
					{
						if( Win32.EmptyClipboard() )
							bResult = Win32.SetClipboardData( Win32.CF_ENHMETAFILE, hEMFCopy ) == hEMFCopy;
						Win32.CloseClipboard();
					}
				}
				Win32.DeleteEnhMetaFile( hEMF );
			}
			mf.Dispose();
			return bResult;
		}
	}
}
