/*
 * Holds app-wide constants and one shared en-US culture, all static, so any code can read them
 * without an instance.
 */
namespace Seldania
{
    
    public class Globals
    {
        public const string OneSignalTagKeyUserId = "u";
        public const int MIN_LENGTH_PASSWORD = 8;
        public const int MAX_LENGTH_NAME = 40;
        public const int MAX_SIZE_PHOTO_UPLOAD = 300;

        public static System.Globalization.CultureInfo CULTURE_EN = new System.Globalization.CultureInfo("en-US");
    }
}
