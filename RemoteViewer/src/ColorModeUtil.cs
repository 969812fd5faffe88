/*
 * Translates the ColorMode enum into display labels, integer codes and per-pixel byte sizes. The
 * three static methods are independent lookups with no shared state.
 */
namespace RemoteViewer
{
    public class ColorModeUtil
    {
        /// <summary>
        /// Produces display labels; a value outside the four cases gives "Unknown" instead of
        /// throwing.
        /// </summary>
        public static string EnumToString(RemoteViewer.Enums.ColorMode mode)
        {
            switch (mode)
            {
                case RemoteViewer.Enums.ColorMode.GrayScale8Bit:
                {
                    return "8-bit: Grayscale";
                }

                case RemoteViewer.Enums.ColorMode.RGB565:
                {
                    return "16-bit: RGB (5-6-5)";
                }

                case RemoteViewer.Enums.ColorMode.RGB888:
                {
                    return "24-bit: RGB";
                }

                case RemoteViewer.Enums.ColorMode.JPEG:
                {
                    return "JPEG";
                }

                default:
                {
                    return "Unknown";
                }
            }
        }

        /// <summary>
        /// Maps codes 1 to 4 onto the modes. Any other code, including 0 and negatives, falls back
        /// to GrayScale8Bit, so this method never throws.
        /// </summary>
        public static RemoteViewer.Enums.ColorMode ColorModeFromInt(int intMode)
        {
            switch (intMode)
            {
                case 1:
                {
                    return RemoteViewer.Enums.ColorMode.GrayScale8Bit;
                }

                case 2:
                {
                    return RemoteViewer.Enums.ColorMode.RGB565;
                }

                case 3:
                {
                    return RemoteViewer.Enums.ColorMode.RGB888;
                }

                case 4:
                {
                    return RemoteViewer.Enums.ColorMode.JPEG;
                }

                default:
                {
                    return RemoteViewer.Enums.ColorMode.GrayScale8Bit;
                }
            }
        }

        /// <summary>
        /// Gives the byte width of one pixel; JPEG reports 3, the same as RGB888.
        /// </summary>
        public static int BytesPerPixel(RemoteViewer.Enums.ColorMode mode)
        {
            switch (mode)
            {
                case RemoteViewer.Enums.ColorMode.GrayScale8Bit:
                {
                    return 1;
                }

                case RemoteViewer.Enums.ColorMode.RGB565:
                {
                    return 2;
                }

                case RemoteViewer.Enums.ColorMode.RGB888:
                {
                    return 3;
                }

                case RemoteViewer.Enums.ColorMode.JPEG:
                {
                    return 3;
                }

                default:
                {
                    // A mode outside the four known ones is treated as a protocol violation rather
                    // than given a guessed size.
                    throw new ProtocolException(RemoteViewer.Enums.ProtocolError.ProtocolError);
                }
            }
        }
    }
}
