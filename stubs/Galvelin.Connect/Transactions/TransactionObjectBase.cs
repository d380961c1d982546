// Stand-in for the Galvelin.Connect transaction model: TransactionObjectBase, the base of every
// object of a transaction. Each object is backed by its XML element: the fields are read from the
// element's children and a set field changes only that child, so elements no caller reads are
// written back unchanged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Galvelin.Common.Primitives;

namespace Galvelin.Connect
{
    public abstract class TransactionObjectBase
    {
        protected TransactionObjectBase(XElement element)
        {
            Element = element ?? throw new ArgumentNullException(nameof(element));
        }

        /// <summary>The XML element behind this object.</summary>
        internal XElement Element { get; }

        /// <summary>The object's name, which is its element name (for example "Claim").</summary>
        public virtual string ObjectName => Element.Name.LocalName;

        protected Sourceable<string, string> GetString(string name) => XmlFields.GetString(Element, name);

        protected Sourceable<string, decimal?> GetDecimal(string name) => XmlFields.GetDecimal(Element, name);

        protected Sourceable<string, DateTime?> GetDateTime(string name) => XmlFields.GetDateTime(Element, name);

        protected void SetString(string name, Sourceable<string, string> value) => XmlFields.SetString(Element, name, value);

        protected void SetDecimal(string name, Sourceable<string, decimal?> value) => XmlFields.SetDecimal(Element, name, value);

        protected IEnumerable<XElement> Children(string name) => XmlFields.Children(Element, name);

        protected XElement Child(string name) => XmlFields.Child(Element, name);
    }

    /// <summary>
    /// Reading and writing the text of child elements, matched by local name.
    /// </summary>
    internal static class XmlFields
    {
        public const string DATE_TIME_FORMAT = "dd/MM/yyyy HH:mm";

        private static readonly string[] DateTimeFormats =
        {
            "dd/MM/yyyy HH:mm", "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy", "d/M/yyyy H:mm", "d/M/yyyy",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd"
        };

        public static IEnumerable<XElement> Children(XElement parent, string name)
            => parent.Elements().Where(e => e.Name.LocalName == name);

        public static XElement Child(XElement parent, string name) => Children(parent, name).FirstOrDefault();

        public static string GetText(XElement parent, string name) => Child(parent, name)?.Value;

        /// <summary>
        /// Sets the text of the child; a missing child is appended, and null text removes it.
        /// </summary>
        public static void SetText(XElement parent, string name, string text)
        {
            XElement child = Child(parent, name);
            if (text == null)
            {
                child?.Remove();
                return;
            }

            if (child == null)
            {
                parent.Add(new XElement(parent.Name.Namespace + name, text));
            }
            else
            {
                child.Value = text;
            }
        }

        public static Sourceable<string, string> GetString(XElement parent, string name)
        {
            string text = GetText(parent, name);
            return new Sourceable<string, string>(text, text);
        }

        public static Sourceable<string, decimal?> GetDecimal(XElement parent, string name)
        {
            string text = GetText(parent, name);
            return new Sourceable<string, decimal?>(text, ParseDecimal(text));
        }

        public static Sourceable<string, int?> GetInt(XElement parent, string name)
        {
            string text = GetText(parent, name);
            int? value = int.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : (int?)null;
            return new Sourceable<string, int?>(text, value);
        }

        public static Sourceable<string, DateTime?> GetDateTime(XElement parent, string name)
        {
            string text = GetText(parent, name);
            return new Sourceable<string, DateTime?>(text, ParseDateTime(text));
        }

        public static void SetString(XElement parent, string name, Sourceable<string, string> value)
            => SetText(parent, name, value.Value ?? value.Source);

        public static void SetDecimal(XElement parent, string name, Sourceable<string, decimal?> value)
            => SetText(parent, name, value.Source ?? value.Value?.ToString(CultureInfo.InvariantCulture));

        public static void SetInt(XElement parent, string name, Sourceable<string, int?> value)
            => SetText(parent, name, value.Source ?? value.Value?.ToString(CultureInfo.InvariantCulture));

        public static void SetDateTime(XElement parent, string name, Sourceable<string, DateTime?> value)
            => SetText(parent, name, value.Source ?? value.Value?.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture));

        public static decimal? ParseDecimal(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            return decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : (decimal?)null;
        }

        public static DateTime? ParseDateTime(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            return DateTime.TryParseExact(text.Trim(), DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value)
                ? value
                : (DateTime?)null;
        }
    }
}
