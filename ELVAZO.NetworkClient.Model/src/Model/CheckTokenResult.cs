/*
 * Plain result holder for a success flag, a response message and an issued timestamp.
 */
using System;

namespace ELVAZO.NetworkClient.Model
{
	public class CheckTokenResult
	{
		public bool Success { get; set; }

		public string ResponseMessage { get; set; }

		public DateTime IssuedTimestamp { get; set; }
	}
}
