/*
 * Converts objects of any XmlSerializer-compatible type to and from XML text and bytes. Serialize
 * writes through an XmlWriter into an in-memory string writer, whose reported encoding decides the
 * encoding named in the XML declaration, then returns the text as UTF-8 bytes. SerializeAsString
 * returns the text itself. The string Deserialize overloads turn text into bytes and pass them to
 * the byte overload, which does the actual reading. Every path catches all exceptions:
 * serialization returns null without logging, while deserialization logs the error and returns
 * default(T), so callers must check for null.
 */
using SMART.Models;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SMART.Models
{
    public static class XmlManager<T>
    {
        public enum EncodingType { Utf8, Default }

        /// <summary>
        /// StringWriter reports UTF-16 by default, and XmlWriter copies the writer's encoding name
        /// into the declaration. This override makes the declaration say utf-8, matching the UTF-8
        /// bytes Serialize returns, and UTF8Encoding(false) marks no byte-order mark.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get
                {
                    return new UTF8Encoding(false);
                }
            }
        }

        public static byte[] Serialize(T obj)
        {
            return Serialize(obj, EncodingType.Utf8);
        }
        public static byte[] Serialize(T obj, EncodingType encodingType)
        {
            var stringWriter = GetStringWriter(encodingType);
            XmlWriter xmlWriter = null;

            try
            {
                // XmlWriter.Create with default settings writes an XML declaration and no
                // indentation.
                xmlWriter = XmlWriter.Create(stringWriter);
                var xs = new XmlSerializer(typeof(T));
                xs.Serialize(xmlWriter, obj);
                return Encoding.UTF8.GetBytes(stringWriter.ToString());
            }
            catch (Exception)
            {
                // Any serializer failure ends here and returns null without being logged.
                return null;
            }
            finally
            {
                // The XmlWriter is closed before the StringWriter it wraps. The result has already
                // been copied out by the return statement, so closing does not affect it.
                if (xmlWriter != null)
                    xmlWriter.Close();
                stringWriter.Close();
            }
        }

        public static string SerializeAsString(T obj)
        {
            // Uses a plain StringWriter, so the declaration names utf-16, which matches the .NET
            // string that is returned.
            var stringWriter = GetStringWriter(EncodingType.Default);
            XmlWriter xmlWriter = null;

            try
            {
                xmlWriter = XmlWriter.Create(stringWriter);
                var xs = new XmlSerializer(typeof(T));
                xs.Serialize(xmlWriter, obj);
                return stringWriter.ToString();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (xmlWriter != null)
                    xmlWriter.Close();
                stringWriter.Close();
            }
        }

        private static TextWriter GetStringWriter(EncodingType encodingType)
        {
            switch (encodingType)
            {
                case EncodingType.Utf8:
                    return new Utf8StringWriter();
                default:
                    return new StringWriter();
            }
        }
        public static T Deserialize(string xml)
        {
            return Deserialize(xml, EncodingType.Utf8);
        }
        public static T Deserialize(string xml, EncodingType encodingType)
        {
            // The Default path encodes with ASCII, so every character above 127 becomes a question
            // mark before parsing; an é in the text reads back as ?. The Utf8 path keeps every
            // character.
            if (encodingType == EncodingType.Utf8)
                return Deserialize(Encoding.UTF8.GetBytes(xml));
            else
                return Deserialize(Encoding.ASCII.GetBytes(xml));
        }
        public static T Deserialize(byte[] obj)
        {
            StreamReader reader = null;
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                // StreamReader detects a byte-order mark and otherwise reads UTF-8. A null array
                // throws inside the try and ends as default(T).
                reader = new StreamReader(new MemoryStream(obj));
                return (T)serializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                Alerts.LogHelper.LogError(ex);
                // default(T) is null for reference types, so callers see null for any malformed or
                // mismatched XML.
                return default(T);
            }
            finally
            {
                // Closing the reader also closes the MemoryStream it wraps.
                if (reader != null)
                    reader.Close();
            }
        }
    }
}
