namespace Shared.Enums
{
    /// <summary>
    /// Stored in CustomMode.SoundMode; the same index as the sound picker and Android's ringer mode.
    /// </summary>
    public enum SoundModeEnum
    {
        Off = 0,
        VibratesOnly = 1,
        On = 2
    }
}
