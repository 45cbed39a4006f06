/*
 * Holds the glyph strings of an icon font so they can be shown as text; each field is one
 * character from the Unicode private-use range. The fields come in four sets numbered 1 to 3, plus
 * three single glyphs.
 */
namespace MineTra.Fonts
{
    public class IconFonts
    {
        public IconFonts()
        {
        }

        /// <summary>
        /// The $ prefix does nothing here because the strings have no placeholders. The fields are
        /// static and writable, not const.
        /// </summary>
        public static string ScanAnimation_1 = $"\ue91d";
        public static string ScanAnimation_2 = $"\ue91e";
        public static string ScanAnimation_3 = $"\ue91f";

        public static string ScanBluetoothAnimation_1 = $"\ue93a";
        public static string ScanBluetoothAnimation_2 = $"\ue93b";
        public static string ScanBluetoothAnimation_3 = $"\ue93c";

        public static string ScanNfcAnimation_1 = $"\ue93d";
        public static string ScanNfcAnimation_2 = $"\ue93e";
        public static string ScanNfcAnimation_3 = $"\ue93f";

        public static string ScanBluetoothNfcAnimation_1 = $"\ue937";
        public static string ScanBluetoothNfcAnimation_2 = $"\ue938";
        public static string ScanBluetoothNfcAnimation_3 = $"\ue939";

        public static string NfcIcon = $"\ue942";
        public static string BluetoothIcon = $"\ue935";

        public static string MenuIcon = $"\ue946";
    }
}
