// Stands in for Dorbevio.API (the SiLA framework maker's in-house utility library, not to be had):
// the logger, the ISO 8601 duration converter, the XML serializer and the two web-service
// attributes that the SiLA contracts (Dorbevio.SilaPrinciples.Contracts, VelnoriaSilaDriver.Common.Contracts)
// use, with only the members they call.
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Dorbevio.API.Tracing.Logging
{
    public interface ILog
    {
        void WriteDebug(string format, params object[] args);
        void WriteErrorException(Exception exception);
        void WriteErrorException(string message, Exception exception);
    }

    /// <summary>Writes through System.Diagnostics.Trace, each line headed by the logger's type.</summary>
    public static class LogProvider
    {
        public static ILog GetLoggerFor(Type type) { return new TraceLog(type.Name); }

        public static ILog GetLoggerFor(object owner) { return GetLoggerFor(owner.GetType()); }

        private class TraceLog : ILog
        {
            private readonly string name;
            public TraceLog(string name) { this.name = name; }
            public void WriteDebug(string format, params object[] args) { Trace.WriteLine(name + ": " + string.Format(format, args)); }
            public void WriteErrorException(Exception exception) { WriteErrorException(null, exception); }
            public void WriteErrorException(string message, Exception exception) { Trace.TraceError("{0}: {1}{2}", name, message, exception); }
        }
    }
}

namespace Dorbevio.API.Utilities.Utility.Converter
{
    /// <summary>TimeSpan to and from xs:duration strings (e.g. PT0.5S); a null or empty string is zero.</summary>
    public static class TimeSpanEx
    {
        public static TimeSpan ToTimeSpan(this string isoDuration)
        {
            return string.IsNullOrEmpty(isoDuration) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(isoDuration);
        }

        public static string ToIso8601(this TimeSpan timeSpan) { return XmlConvert.ToString(timeSpan); }
    }
}

namespace Dorbevio.API.Utilities.Utility.Serializer
{
    public static class XmlSerializerEx
    {
        public static string Serialize(object value)
        {
            var writer = new StringWriter();
            new XmlSerializer(value.GetType()).Serialize(writer, value);
            return writer.ToString();
        }

        public static object Deserialize(string xml, Type type)
        {
            return new XmlSerializer(type).Deserialize(new StringReader(xml));
        }
    }
}

namespace Dorbevio.API.Utilities.Utility.WebService.Attributes
{
    /// <summary>Annotation text of a SiLA operation (carried for its WSDL).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WsdlDocumentationAttribute : Attribute
    {
        public WsdlDocumentationAttribute(string documentation) { Documentation = documentation; }
        public string Documentation { get; private set; }
    }

    /// <summary>Marks a SiLA contract whose parameters are all required.</summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class RequiredParametersBehaviorAttribute : Attribute
    {
    }
}
