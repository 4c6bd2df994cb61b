using System.Resources;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// The program's texts by key, from Resources/Strings.resx; an unknown key gives the key.
    /// </summary>
    public class LanguageProvider
    {
        private static readonly LanguageProvider _instance = new LanguageProvider();
        private readonly ResourceManager _resources = new ResourceManager("MELVOLIN.Welraren.Resources.Strings", typeof(LanguageProvider).Assembly);

        public static LanguageProvider Instance
        {
            get { return _instance; }
        }

        public string this[string key]
        {
            get { return _resources.GetString(key) ?? key; }
        }
    }
}
