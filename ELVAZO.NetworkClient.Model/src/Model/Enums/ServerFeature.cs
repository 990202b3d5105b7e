namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Vom Server unterstützte Merkmale: Bit n entspricht Stelle n im FEA-Telegramm.
    /// </summary>
    [System.Flags]
    public enum ServerFeature : long
    {
        AdvancedCustomization = 1L << 0,
        /// <summary>
        /// Wird vom Client gesetzt, kein Serverbit.
        /// </summary>
        ELVAZOCalled = 1L << 62
    }
}
