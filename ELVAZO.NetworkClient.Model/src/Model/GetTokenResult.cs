/*
 * Plain result holder for a success flag, a token and a message.
 */
namespace ELVAZO.NetworkClient.Model
{
	public class GetTokenResult
	{
		public bool Success { get; set; }

		public string Token { get; set; }

		public string Message { get; set; }
	}
}
