using System;

namespace Lorralor.Assemble.Model.Communication;

public interface II2CPort : IDisposable
{
	bool IsOpen { get; }

	int ReadTimeout { get; set; }

	string BusPath { get; }

	int Address { get; }

	void Write(byte[] buf, int position, int length);

	/// <summary>
	/// Returns the number of bytes actually read, which may be less than size.
	/// </summary>
	int Read(byte[] buf, int position, int size);

	void DiscardInBuffer();

	void Disconnect();

	/// <summary>
	/// Begins an atomic transaction. May be used to preserve data validity in a separate thread.
	/// </summary>
	void BeginTransaction();

	/// <summary>
	/// Ends an atomic transaction.
	/// </summary>
	void EndTransaction();
}
