namespace SOLLAVIK.ISR.Common
{
    /// <summary>
    /// Windows virtual-key codes.
    /// </summary>
    public enum NativeKey
    {
        /// <summary>VK_SNAPSHOT</summary>
        PrintScreen = 0x2C
    }
}
