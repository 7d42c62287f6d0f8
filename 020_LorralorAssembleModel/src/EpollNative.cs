/*
 * P/Invoke bindings to the Linux epoll calls in libc.so.6, with explicit layouts matching the
 * native epoll_event and its data union.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal static class EpollNative
{
	[StructLayout(LayoutKind.Explicit)]
	public struct EpollEvent
	{
		[FieldOffset(0)]
		public int Events;

		/// <summary>
		/// Data starts at offset 4, right after the 4-byte event mask, with no padding before the
		/// 8-byte union.
		/// </summary>
		[FieldOffset(4)]
		public EpollData Data;
	}

	[StructLayout(LayoutKind.Explicit)]
	public struct EpollData
	{
		[FieldOffset(0)]
		public IntPtr Ptr;

		[FieldOffset(0)]
		public int Fd;

		[FieldOffset(0)]
		public uint U32;

		[FieldOffset(0)]
		public ulong U64;
	}

	[DllImport("libc.so.6", EntryPoint = "epoll_create")]
	public static extern int EpollCreate(int size);

	[DllImport("libc.so.6", EntryPoint = "epoll_ctl")]
	public static extern int EpollCtl(int epfd, int op, int fd, IntPtr eventPtr);

	[DllImport("libc.so.6", EntryPoint = "epoll_wait")]
	public static extern int EpollWait(int epfd, IntPtr events, int maxEvents, int timeout);
}
