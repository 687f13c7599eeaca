/*
 * Shared string defaults: EmptyString is copied from Blank.Empty at type initialization, and
 * NullString starts as null.
 */
namespace msclr
{
    internal struct StringDefaults
    {
        public static string EmptyString = StringDefaults.Blank.Empty;
        public static string NullString = null;

        public struct Blank
        {
            public static readonly string Empty = "";
        }
    }
}
