/*
 * Pairs an AutodiscoverMode state with an Autodiscovery data object.
 */
namespace ELVAZO.NetworkClient.Model.Autodiscover
{
	public class AutodiscoverResult
	{
		public ELVAZO.NetworkClient.Model.Enums.AutodiscoverMode State { get; set; }

		public Autodiscovery Data { get; set; }
	}
}
