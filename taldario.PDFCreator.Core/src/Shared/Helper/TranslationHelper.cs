using System.IO;
using taldario.DataStorage;
using taldario.DataStorage.Storage;

namespace taldario.PDFCreator.Shared.Helper
{
    /// <summary>
    /// A language file "&lt;language&gt;.ini" in the translation folder
    /// translates texts by section and name. English texts are built in.
    /// </summary>
    public class TranslationHelper
    {
        private static readonly TranslationHelper TranslationHelperInstance = new TranslationHelper();
        private Data _translations = Data.CreateDataStorage();

        private TranslationHelper()
        {
        }

        public static TranslationHelper Instance
        {
            get { return TranslationHelperInstance; }
        }

        /// <summary>
        /// Without a folder, or without a file for the language, the built-in texts are used.
        /// </summary>
        public void InitTranslator(string language, string translationFolder)
        {
            var translations = Data.CreateDataStorage();
            var languageFile = translationFolder == null ? null : Path.Combine(translationFolder, language + ".ini");
            if (languageFile != null && File.Exists(languageFile))
            {
                var iniStorage = new IniStorage();
                iniStorage.SetData(translations);
                iniStorage.ReadData(languageFile);
            }
            _translations = translations;
        }

        public string GetTranslation(string section, string name, string defaultText)
        {
            string text;
            return _translations.Values.TryGetValue(section + "\\" + name, out text) ? text : defaultText;
        }
    }
}
