/*
 * Translate UI text through the framework's language strings, keyed by plugin, section and a key
 * built from the text itself. The one-argument Translate passes the text itself as the default
 * value, and the two-argument form passes the caller's default.
 */
using System.Text;
using Add.Interfaces.Windows;
using Add.Localization.Interfaces;

namespace Add.Interfaces
{
    public class FrameWorkLocalization : ITranslator
    {
        private readonly IFrameWork _frameWork;
        private readonly string _pluginName;
        private readonly string _sectionName;
        private readonly bool _fixedUnderscore;

        public FrameWorkLocalization(IFrameWork frameWork, string pluginName, string sectionName, bool fixedUnderscore = false)
        {
            _frameWork = frameWork;
            _pluginName = pluginName;
            _sectionName = sectionName;
            _fixedUnderscore = fixedUnderscore;
        }
        #region ITranslator Members

        public string Translate(string stringToTraslate)
        {
            return _frameWork.GetLngString(_pluginName, _sectionName, StringToKey(stringToTraslate), stringToTraslate);
        }

        public string Translate(string stringToTraslate, string defaultValue)
        {
            return _frameWork.GetLngString(_pluginName, _sectionName, StringToKey(stringToTraslate), defaultValue);            
        }

        #endregion

        private string StringToKey(string str)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                // Letters and digits stay, spaces become '_', and every other character becomes
                // '_' plus its decimal code, so "Save file?" gives "Save_file_63". With
                // fixedUnderscore set, an '_' stays as it is; otherwise it turns into "_95".
                if (_fixedUnderscore && str[i] == '_')
                    sb.Append(str[i]);
                else if (char.IsLetterOrDigit(str, i))
                    sb.Append(str[i]);
                else if (str[i] == ' ')
                    sb.Append('_');
                else
                    sb.AppendFormat("_{0}", char.ConvertToUtf32(str, i));
            }
            return sb.ToString();
        }
    }
}
