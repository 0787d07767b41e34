/// <summary>
/// The logo the receipt layouts print above a signed receipt, as the dot rows of
/// EscPOSPrinter.PrintBitmap. No logo ships, so it is a blank picture of no rows, which prints
/// nothing.
/// </summary>
internal static class LogoProvider
{
    public static byte[] GetData() => new byte[0];

    public static int GetWidth() => 0;

    public static int GetHeight() => 0;
}
