/*
 * WriteString filters text so that characters outside the XML 1.0 character ranges become a
 * configurable placeholder, while properly paired UTF-16 surrogates pass through unchanged.
 */
using System.Text;
using System.IO;
using System.Xml;
namespace Add.Utilities
{
/// <summary>
/// Кастомная реализация XmlTextWriter, которая игнорирует некорректные символы из текста.
/// </summary>
    public class XmlTextWriterIgnoringInvalidChars : XmlTextWriter
    {
        private bool IsLegalXmlChar(char c)
        {
            if (c >= 0x0020 && c <= 0xD7FF)
            {
                return true;
            }
            else if (c < 0x0020)
            {
                return (
                    c == '\t' ||
                    c == '\n' ||
                    c == '\r');
            }
            else
            {
                return (
                    (c >= 0xE000 && c <= 0xFFFD) ||
                    (c >= 0x10000 && c <= 0x10FFFF));
            }
        }

        // Character that this class will use instead of any character
        // that is not valid to put into XML.
        private char _placeholder = ' ';

        public XmlTextWriterIgnoringInvalidChars(TextWriter w, char placeholder) : base(w)
        {
            _placeholder = placeholder;
        }

        public override void WriteString(string text)
        {
            var sb = new StringBuilder(text.Length);

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // A high surrogate followed by a low one is copied as a pair and i moves past
                // both; a lone surrogate goes to IsLegalXmlChar, which rejects the 0xD800–0xDFFF
                // range, so it becomes the placeholder.
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    sb.Append(c).Append(text[++i]);
                }
                else
                {
                    sb.Append(IsLegalXmlChar(c) ? c : _placeholder);
                }
            }

            base.WriteString(sb.ToString());
        }
    }
}
