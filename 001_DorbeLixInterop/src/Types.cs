/*
 * Native status codes; the CurrentLanguage setter throws on anything but DORBELIX_OK.
 */
namespace DorbeLix.Interop
{
    public class Types
    {
        public const int DORBELIX_FAILED = -1;
        public const int DORBELIX_OK = 0;
        public const int DORBELIX_INVALID_LANGUAGEID = 20;

    }
}
