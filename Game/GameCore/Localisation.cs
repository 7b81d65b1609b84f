/*
 * Chooses the UI language from the operating system language and returns tutorial texts, common
 * strings and font entries for it, with all text uppercased.
 */
using UnityEngine;
using System.Linq;

namespace GameCore
{
    public class Localisation
    {

        public static Supportedlanguages GetCurrentLanguage()
        {
            // Any exception while reading the system language falls back to English.
            try
            {
                // Russian, Belarusian and Ukrainian systems get Russian; every other language gets
                // English.
                if (Application.systemLanguage == SystemLanguage.Russian ||
                    Application.systemLanguage == SystemLanguage.Belarusian ||
                    Application.systemLanguage == SystemLanguage.Ukrainian)
                {
                    return Supportedlanguages.Ru;
                }
            }
            catch (System.Exception)
            {
                return Supportedlanguages.En;
            }

            return Supportedlanguages.En;
        }

        public static string[] GetTutorialTexts(Tutorials tutorial)
        {
            // A language or tutorial key missing from the tables throws KeyNotFoundException.
            return TutorialsTexts.TextsData[Localisation.GetCurrentLanguage()][tutorial].Select(c => c.ToUpper()).ToArray();
        }

        public static string GetTutorialName(Tutorials tutorial)
        {
            return TutorialsTexts.TutorialNames[Localisation.GetCurrentLanguage()][tutorial].ToUpper();
        }

        public static string GetString(CommonStrings cs)
        {
            return CommonStringsData.TextsData[Localisation.GetCurrentLanguage()][cs].ToUpper();
        }

        public static FontCollectionItem GetFont()
        {
            // First throws InvalidOperationException when no font entry exists for the current
            // language.
            return FontCollections.instance.Fonts.First(c=>c.Lang==Localisation.GetCurrentLanguage());
        }

        public static FontCollectionItem GetFont2()
        {
            return FontCollections.instance.Fonts2.First(c => c.Lang == Localisation.GetCurrentLanguage());
        }
    }
}
