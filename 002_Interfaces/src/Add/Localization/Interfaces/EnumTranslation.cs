/*
 * Builds a lookup from every value of an enum type to translated text. Each value is looked up
 * under a key made from the prefix and the value's name. When no translation exists, the value's
 * Description attribute text is used, or else its name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;

namespace Add.Localization.Interfaces
{
    /// <summary>
    /// Enum Translator
    /// </summary>
    public static class EnumTranslation
    {
        /// <summary>
        /// Gets the translation for all values.
        /// </summary>
        /// <typeparam name="T">Enumerator Type</typeparam>
        /// <param name="translator">The translator.</param>
        /// <param name="valuePrefix">Prefix used to generate The Translation Key</param>
        public static Dictionary<T, string> GetTranslation<T>(ITranslator translator, string valuePrefix) where T: struct
        {
            if (translator == null)
            {
                throw new ArgumentNullException("translator");
            }

            // The struct constraint still admits non-enum value types, so this runtime check is
            // the real guard.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            Dictionary<T, string> translations = new Dictionary<T, string>();

            Type enumType = typeof(T);

            foreach (T enumValue in Enum.GetValues(enumType).OfType<T>())
            {
                string enumValueName = Enum.GetName(enumType, enumValue);

                System.ComponentModel.DescriptionAttribute descriptionAttribute = enumType.GetField(enumValueName).GetCustomAttributes(false).OfType<System.ComponentModel.DescriptionAttribute>().SingleOrDefault();

                // For example, prefix "COLOR" and value Red give "COLOR_Red"; a null prefix gives
                // "_Red".
                string translationKey = string.Format("{0}_{1}", valuePrefix, enumValue);
                string translationDefaultValue = descriptionAttribute == null ? enumValue.ToString() : descriptionAttribute.Description;

                // The indexer overwrites rather than throwing. Aliased members that share one
                // underlying value therefore collapse into a single entry.
                translations[enumValue] = translator.Translate(translationKey, translationDefaultValue);

            }

            return translations;


        }
    }
}
