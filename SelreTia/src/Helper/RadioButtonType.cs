namespace SelreTia.Helper
{
    /// <summary>
    /// Bedeutung der Tag-Werte der An/Aus-RadioButtons (Tag "0" = Aus, Tag "1" = An).
    /// </summary>
    public enum RadioButtonType
    {
        Off = 0,
        On = 1
    }
}
