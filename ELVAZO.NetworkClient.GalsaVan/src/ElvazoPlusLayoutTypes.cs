/*
 * Enumerations naming the record kinds and field value kinds of layout sections.
 */
namespace ELVAZO.NetworkClient.GalsaVan
{
	internal enum ElvazoPlusLayoutRecordType
	{
		General = 0,
		Header = 1,
		Position = 2
	}

	public enum ElvazoPlusLayoutFieldType
	{
		None = 0,
		Alpha = 1,
		Date = 2,
		Numeric = 3
	}
}
