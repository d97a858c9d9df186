using System.Globalization;

namespace ZaldeRix
{
    /// <summary>
    /// Localizes the texts of the SDK for the language set in <see cref="Language"/> (a Windows
    /// LCID). A text without a translation is returned as it is.
    /// </summary>
    public static class PixLocalizer
    {
        private static int m_Language = CultureInfo.CurrentUICulture.LCID;

        public static int Language
        {
            get { return m_Language; }
            set { m_Language = value; }
        }

        public static string Loc(string text)
        {
            return text;
        }
    }
}
