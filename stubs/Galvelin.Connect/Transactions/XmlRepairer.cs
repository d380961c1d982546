// Stand-in for the Galvelin.Connect transaction model: XmlRepairer and EncodingHelper, which repair
// downloaded XML that does not parse: the bytes are decoded with the encoding they really have
// (byte order mark, UTF-8 when valid, else Windows-1252/Latin-1), stray byte order marks, text
// before the first '<' and characters XML does not allow are removed, bare '&' are escaped, and the
// XML is given back as UTF-8 with a matching encoding declaration.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Galvelin.Connect.Services.Common.Contracts;

namespace Galvelin.Connect.Services.Common.Contracts
{
    public interface IEncodingHelper
    {
        /// <summary>The encoding the bytes are written in.</summary>
        Encoding DetectEncoding(byte[] content);

        /// <summary>The bytes decoded with their encoding, without a byte order mark.</summary>
        string GetString(byte[] content);
    }
}

namespace Galvelin.Connect.Services.Common
{
    public class EncodingHelper : IEncodingHelper
    {
        public Encoding DetectEncoding(byte[] content)
        {
            if (content == null || content.Length == 0)
            {
                return new UTF8Encoding(false);
            }

            if (StartsWith(content, 0xEF, 0xBB, 0xBF))
            {
                return IsUtf8(content, 3) ? new UTF8Encoding(true) : GetSingleByteEncoding();
            }

            if (StartsWith(content, 0xFF, 0xFE, 0x00, 0x00))
            {
                return new UTF32Encoding(false, true);
            }

            if (StartsWith(content, 0xFF, 0xFE))
            {
                return new UnicodeEncoding(false, true);
            }

            if (StartsWith(content, 0xFE, 0xFF))
            {
                return new UnicodeEncoding(true, true);
            }

            return IsUtf8(content, 0) ? new UTF8Encoding(false) : GetSingleByteEncoding();
        }

        public string GetString(byte[] content)
        {
            if (content == null || content.Length == 0)
            {
                return string.Empty;
            }

            Encoding encoding = DetectEncoding(content);
            int preambleLength = 0;
            byte[] preamble = encoding.GetPreamble();
            if (preamble.Length > 0 && StartsWith(content, preamble))
            {
                preambleLength = preamble.Length;
            }

            return encoding.GetString(content, preambleLength, content.Length - preambleLength);
        }

        private static bool IsUtf8(byte[] content, int offset)
        {
            try
            {
                new UTF8Encoding(false, true).GetString(content, offset, content.Length - offset);
                return true;
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
        }

        private static Encoding GetSingleByteEncoding()
        {
            try
            {
                return Encoding.GetEncoding(1252);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding("iso-8859-1");
            }
        }

        private static bool StartsWith(byte[] content, params byte[] prefix)
        {
            if (content.Length < prefix.Length)
            {
                return false;
            }

            for (int i = 0; i < prefix.Length; i++)
            {
                if (content[i] != prefix[i])
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// The outcome of a repair.
    /// </summary>
    public enum XmlRepairStatusEnum
    {
        /// <summary>The content already parsed; it is given back unchanged.</summary>
        NotRequired,

        /// <summary>The repaired content parses.</summary>
        Repaired,

        /// <summary>No repair made the content parse; the original content is given back.</summary>
        NotRepaired
    }

    public class XmlRepairResponse
    {
        public XmlRepairResponse(XmlRepairStatusEnum status, byte[] content)
        {
            Status = status;
            Content = content;
        }

        public XmlRepairStatusEnum Status { get; }

        /// <summary>The repaired content (UTF-8), or the original content when not repaired.</summary>
        public byte[] Content { get; }
    }

    public class XmlRepairer
    {
        private static readonly Regex BareAmpersand = new Regex(@"&(?!(?:[A-Za-z_][A-Za-z0-9_.\-]*|#[0-9]+|#x[0-9A-Fa-f]+);)", RegexOptions.Compiled);
        private static readonly Regex EncodingDeclaration = new Regex(@"^(<\?xml[^>]*?encoding\s*=\s*)([""'])[^""']*\2", RegexOptions.Compiled);

        private readonly IEncodingHelper _encodingHelper;

        public XmlRepairer(IEncodingHelper encodingHelper)
        {
            _encodingHelper = encodingHelper ?? throw new ArgumentNullException(nameof(encodingHelper));
        }

        /// <summary>
        /// Repairs XML that does not parse (see the file comment). Null content is not repaired.
        /// </summary>
        public XmlRepairResponse TryRepair(byte[] content)
        {
            if (content == null || content.Length == 0)
            {
                return new XmlRepairResponse(XmlRepairStatusEnum.NotRepaired, content);
            }

            if (Parses(content))
            {
                return new XmlRepairResponse(XmlRepairStatusEnum.NotRequired, content);
            }

            string text = _encodingHelper.GetString(content);
            text = RemoveInvalidCharacters(text.Replace("\uFEFF", string.Empty));
            int start = text.IndexOf('<');
            if (start < 0)
            {
                return new XmlRepairResponse(XmlRepairStatusEnum.NotRepaired, content);
            }

            text = text.Substring(start);
            text = BareAmpersand.Replace(text, "&amp;");
            if (text.StartsWith("<?xml", StringComparison.Ordinal))
            {
                text = EncodingDeclaration.Replace(text, "$1$2utf-8$2", 1);
            }

            byte[] repaired = new UTF8Encoding(false).GetBytes(text);
            return Parses(repaired)
                ? new XmlRepairResponse(XmlRepairStatusEnum.Repaired, repaired)
                : new XmlRepairResponse(XmlRepairStatusEnum.NotRepaired, content);
        }

        private static string RemoveInvalidCharacters(string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    result.Append(c).Append(text[i + 1]);
                    i++;
                }
                else if (XmlConvert.IsXmlChar(c))
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        private static bool Parses(byte[] content)
        {
            try
            {
                using (var stream = new MemoryStream(content))
                {
                    XDocument.Load(stream);
                }

                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
