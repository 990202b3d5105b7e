/*
 * Contract for a resource whose Status is read-only and changes only through SetStatus. Content is
 * handed over as a byte array or a stream, and a failure can be kept in Exception.
 */
using System;
using System.IO;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient {
	public interface IAsyncResource {
		string Source { get; set; }
		string Name { get; set; }
		string TempDir { get; set; }
		DateTime? Modified { get; set; }
		AsyncResourceStatus Status { get; }
		bool FromCache { get; set; }

		event EventHandler StateChangedEvent;

		void SetStatus(AsyncResourceStatus status);
		void SetData(byte[] data);
		void SetStream(Stream stream);

		Exception Exception { get; set; }
	}
}
