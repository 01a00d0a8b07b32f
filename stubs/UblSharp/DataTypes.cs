// Stand-in for the UblSharp library's UBL 2.1 data types (CoreComponentTypes, UnqualifiedDataTypes), written from
// RalleNo's UBLGenerator calls: a value with the attributes it sets, the conversions it uses, XmlSerializer text.
using System;
using System.Globalization;
using System.Xml.Serialization;
using UblSharp.CoreComponentTypes;

namespace UblSharp
{
    internal static class Ns
    {
        public const string Inv = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    }

    internal static class Make
    {
        // A member is created on its first read, so callers can fill nested members at once.
        public static T Get<T>(ref T field) where T : class, new() => field ?? (field = new T());
    }
}

namespace UblSharp.CoreComponentTypes
{
    // Base of every UBL simple value: Value, written as the element's text.
    public abstract class ValueBase<T>
    {
        [XmlIgnore]
        public T Value { get; set; }

        [XmlText]
        public string XmlValue
        {
            get => Format(Value);
            set => Value = Parse(value);
        }

        protected virtual string Format(T value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        protected virtual T Parse(string text) => (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }
}

namespace UblSharp.UnqualifiedDataTypes
{
    public class AmountType : ValueBase<decimal>
    {
        [XmlAttribute]
        public string currencyID { get; set; }
    }

    /// <summary>
    /// The library's QuantityType, like the UBL schema's, also carries a unitCode attribute; this
    /// stub has none, so every quantity is written with no unit.
    /// </summary>
    public class QuantityType : ValueBase<decimal>
    {
    }

    public class PercentType : ValueBase<decimal>
    {
        public static implicit operator PercentType(decimal value) => new PercentType { Value = value };
    }

    public class IndicatorType : ValueBase<bool>
    {
        public static implicit operator IndicatorType(bool value) => new IndicatorType { Value = value };

        protected override string Format(bool value) => value ? "true" : "false";
    }

    public class IdentifierType : ValueBase<string>
    {
        [XmlAttribute]
        public string schemeID { get; set; }

        public static implicit operator IdentifierType(string value) => new IdentifierType { Value = value };
    }

    public class CodeType : ValueBase<string>
    {
        [XmlAttribute]
        public string name { get; set; }

        public static implicit operator CodeType(string value) => new CodeType { Value = value };
    }

    /// <summary>
    /// UBL's TextType and NameType also take languageID and languageLocaleID attributes, which the
    /// library exposes; these stubs have none, so no text or name can be tagged with a language.
    /// </summary>
    public class TextType : ValueBase<string>
    {
        public static implicit operator TextType(string value) => new TextType { Value = value };
    }

    public class NameType : ValueBase<string>
    {
        public static implicit operator NameType(string value) => new NameType { Value = value };
    }

    /// <summary>
    /// UBL's BinaryObjectType also allows filename, format, encodingCode, characterSetCode and uri
    /// attributes, which the library exposes; this stub writes only mimeCode.
    /// </summary>
    public class BinaryObjectType : ValueBase<byte[]>
    {
        [XmlAttribute]
        public string mimeCode { get; set; }

        protected override string Format(byte[] value) => value == null ? null : Convert.ToBase64String(value);

        protected override byte[] Parse(string text) => Convert.FromBase64String(text);
    }

    // Dates and times come as text: "yyyy-MM-dd" or a DateTime written in the current culture.
    public class DateType : ValueBase<DateTime>
    {
        public static implicit operator DateType(string value) => new DateType { Value = ParseDate(value) };

        protected override string Format(DateTime value) => value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        protected override DateTime Parse(string text) => ParseDate(text);

        internal static DateTime ParseDate(string text)
        {
            string[] exact = { "yyyy-MM-dd", "HH:mm:ss", "yyyyMMdd" };
            if (DateTime.TryParseExact(text, exact, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
            {
                return d;
            }
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
            {
                return d;
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class TimeType : ValueBase<DateTime>
    {
        public static implicit operator TimeType(string value) => new TimeType { Value = DateType.ParseDate(value) };

        protected override string Format(DateTime value) => value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);

        protected override DateTime Parse(string text) => DateType.ParseDate(text);
    }
}
