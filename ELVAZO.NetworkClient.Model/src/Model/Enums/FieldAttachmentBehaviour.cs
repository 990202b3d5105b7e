namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Anordnung eines Feldes: Rasterposition ("A1") oder an einem Referenzfeld.
    /// Die englischen Namen sind Aliase der deutschen: AttachTop/AttachRight haben kein Referenzfeld.
    /// </summary>
    public enum FieldAttachmentBehaviour
    {
        Normal = 0,
        WindowSized = 1,
        RechtsOhneAbstand = 2,
        RechtsMitAbstand = 3,
        UntenMitTextwechselUeberschrift = 4,
        UntenOhneTextwechselUeberschrift = 5,
        AttachTop = Normal,
        AttachRight = WindowSized,
        AttachLeftAndStay = RechtsOhneAbstand,
        AttachLeft = RechtsMitAbstand,
        AttachBottom = UntenMitTextwechselUeberschrift,
        AttachBottomAndStay = UntenOhneTextwechselUeberschrift
    }
}
