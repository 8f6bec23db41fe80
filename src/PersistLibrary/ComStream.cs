using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace PersistLibrary
{
	//**********************************************************************
	// Class : ComStream
	//**********************************************************************
	public class ComStream
	{
		public const int GMEM_MOVEABLE = 0x0002;

		// Allocates a global memory block; a movable block (GMEM_MOVEABLE) gives a handle, not a pointer.
		[DllImport("kernel32.dll")]
		public static extern IntPtr GlobalAlloc(int uFlags, int dwBytes);

		// Frees a block from GlobalAlloc; gives IntPtr.Zero on success.
		[DllImport("kernel32.dll")]
		public static extern IntPtr GlobalFree(IntPtr hMem);

		// Creates an IStream over a global memory block, which grows as the stream is written.
		// fDeleteOnRelease frees the block when the stream is released.
		[DllImport("ole32.dll")]
		public static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out IStream ppstm);
	}

	//**********************************************************************
	// Class : UnsafeNativeMethods
	//**********************************************************************
	public class UnsafeNativeMethods
	{
		[ComImport, Guid("7FD52380-4E07-101B-AE2D-08002B2F49FB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IPersistStreamInit
		{
			void GetClassID(out Guid pClassID);
			[PreserveSig] int IsDirty();
			void Load(IStream pstm);
			void Save(IStream pstm, bool fClearDirty);
			void GetSizeMax(out long pcbSize);
			void InitNew();
		}
	}
}
