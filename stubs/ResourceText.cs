// Stand-in for the code's hidden string and language tables. Nothing is decoded: each call hands
// back its key as text.
namespace ResourceText
{
    public static class StringTable
    {
        public static string Get(int id) => id.ToString();

        public static string GetString(int id) => id.ToString();

        public static string GetLangText(int id) => id.ToString();

        public static string mmbgKnhHtd(int id) => id.ToString();
    }
}

public static class Language
{
    public static string GetLangValue(string key) => key;

    public static string _(string key) => key;
}
