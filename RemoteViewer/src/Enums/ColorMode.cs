/*
 * Pixel formats of frames; UpdateRequest turns one into bytes per pixel through ColorModeUtil.
 */
namespace RemoteViewer.Enums
{
    public enum ColorMode
    {
        GrayScale8Bit = 1,
        RGB565 = 2,
        RGB888 = 3,
        JPEG = 4,
    }
}
