/*
 * Turns a routine, or a variable of a routine, into one string and back again. ToString escapes
 * every part with Uri.EscapeDataString, which escapes '/', '?', '#' and '&', so the string
 * constructors can split on those separators and unescape each piece. VariableMoniker appends '&'
 * and the escaped variable name to the routine's string, and later splits at the last '&'. A null
 * part is written as empty and reads back as "", so null doesn't survive a round trip. Input that
 * doesn't fit the form raises UrlDeserializationException.
 */
using System;

namespace IBM.Data.Tools.db2vcxml
{
    /// <summary>
    /// Names one routine for the debug engine and the debug project:
    /// DB2SQL:type/schema/name/specificSchema/specificName/version?connectionString#providerName, each part escaped.
    /// </summary>
    public class Moniker
    {
        public enum RoutineType { SP, Trigger, Statement, UDF }

        public const RoutineType SPType = RoutineType.SP;
        public const RoutineType TriggerType = RoutineType.Trigger;
        public const RoutineType StatementType = RoutineType.Statement;
        public const RoutineType UDFType = RoutineType.UDF;

        private const string Prefix = "DB2SQL:";

        public RoutineType Type;
        public string Name;
        public string Schema;
        public string SpecificName;
        public string SpecificSchema;
        public string Version;
        public string ConnectionString;
        public string ProviderName;

        /// <summary>
        /// Takes specificSchema and version last, though the string form puts them right after
        /// schema and name.
        /// </summary>
        public Moniker(RoutineType type, string name, string schema, string specificName, string connectionString,
                       string providerName, string specificSchema, string version)
        {
            Type = type;
            Name = name;
            Schema = schema;
            SpecificName = specificName;
            ConnectionString = connectionString;
            ProviderName = providerName;
            SpecificSchema = specificSchema;
            Version = version;
        }

        public Moniker(string url)
        {
            if (url == null || !url.StartsWith(Prefix, StringComparison.Ordinal))
                throw new UrlDeserializationException(url);
            // Worked case: "DB2SQL:SP/S/N/SS/SN/V?cs#prov" leaves "SP/S/N/SS/SN/V?cs#prov", which
            // splits into 8 pieces, type through provider. An escaped part can't add pieces,
            // because its separators were escaped before the split and are unescaped only after
            // it.
            string[] p = url.Substring(Prefix.Length).Split('/', '?', '#');
            // IsDefined with a string checks member names case-sensitively, so "sp" or "0" is
            // rejected and the Parse below can't fail.
            if (p.Length != 8 || !Enum.IsDefined(typeof(RoutineType), p[0]))
                throw new UrlDeserializationException(url);
            Type = (RoutineType)Enum.Parse(typeof(RoutineType), p[0]);
            // Schema precedes Name in the string, unlike the constructor's argument order.
            Schema = Uri.UnescapeDataString(p[1]);
            Name = Uri.UnescapeDataString(p[2]);
            SpecificSchema = Uri.UnescapeDataString(p[3]);
            SpecificName = Uri.UnescapeDataString(p[4]);
            Version = Uri.UnescapeDataString(p[5]);
            ConnectionString = Uri.UnescapeDataString(p[6]);
            ProviderName = Uri.UnescapeDataString(p[7]);
        }

        private static string Escape(string s) { return Uri.EscapeDataString(s ?? ""); }

        public override string ToString()
        {
            return Prefix + Type + "/" + Escape(Schema) + "/" + Escape(Name) + "/" + Escape(SpecificSchema) + "/" + Escape(SpecificName) + "/" +
                   Escape(Version) + "?" + Escape(ConnectionString) + "#" + Escape(ProviderName);
        }
    }

    /// <summary>A variable of a routine: the routine's moniker, '&amp;', the escaped variable name.</summary>
    public class VariableMoniker
    {
        private Moniker m_moniker;

        public string VariableName;

        public VariableMoniker(Moniker.RoutineType type, string name, string schema, string specificName, string connectionString,
                               string providerName, string variableName, string specificSchema, string version)
        {
            m_moniker = new Moniker(type, name, schema, specificName, connectionString, providerName, specificSchema, version);
            VariableName = variableName;
        }

        public VariableMoniker(string url)
        {
            // Once escaped, the routine part holds no raw '&', so the last '&' is the separator;
            // with none, or with null input, reading fails.
            int i = url == null ? -1 : url.LastIndexOf('&');
            if (i < 0)
                throw new UrlDeserializationException(url);
            // Validated again by Moniker's constructor, whose exception then carries only this
            // routine part.
            m_moniker = new Moniker(url.Substring(0, i));
            VariableName = Uri.UnescapeDataString(url.Substring(i + 1));
        }

        public Moniker Moniker { get { return m_moniker; } }

        public override string ToString() { return m_moniker + "&" + Uri.EscapeDataString(VariableName ?? ""); }
    }

    /// <summary>A moniker string that can't be read.</summary>
    public class MonikerException : Exception
    {
        public MonikerException(string message) : base(message) { }
    }

    /// <summary>A moniker string that can't be read as a routine URL.</summary>
    public class UrlDeserializationException : MonikerException
    {
        public UrlDeserializationException(string url) : base(url) { }
    }
}
