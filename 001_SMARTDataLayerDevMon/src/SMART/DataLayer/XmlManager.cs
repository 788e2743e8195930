/*
 * Converts objects of type T to and from XML with XmlSerializer, producing either UTF-8 bytes or a
 * string. Serialization and byte-array deserialization catch any exception and return null or
 * default(T), so callers must check the result.
 */
namespace SMART.DataLayer {
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    public static class XmlManager<T> {
        public enum EncodingType { Utf8, Default }

        public static byte[] Serialize(T obj) {
            return Serialize(obj, EncodingType.Utf8);
        }

        public static byte[] Serialize(T obj, EncodingType encodingType) {
            TextWriter writer = GetStringWriter(encodingType);
            XmlWriter xmlWriter = null;

            try {
                xmlWriter = XmlWriter.Create(writer);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(xmlWriter, obj);
                // The text is turned into UTF-8 bytes whichever EncodingType was chosen. With
                // Default, the declaration still says utf-16, because a plain StringWriter reports
                // UTF-16.
                return Encoding.UTF8.GetBytes(writer.ToString());
            } catch(Exception) {
                return null;
            } finally {
                if(xmlWriter != null)
                    xmlWriter.Close();
                writer.Close();
            }
        }


        public static string SerializeAsString(T obj) {
            TextWriter writer = GetStringWriter(EncodingType.Default);
            XmlWriter xmlWriter = null;

            try {
                xmlWriter = XmlWriter.Create(writer);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(xmlWriter, obj);
                return writer.ToString();
            } catch(Exception) {
                return null;
            } finally {
                if(xmlWriter != null)
                    xmlWriter.Close();
                writer.Close();
            }
        }


        /// <summary>
        /// Reports UTF-8 without a byte order mark, so the XML declaration says utf-8.
        /// </summary>
        private class Utf8StringWriter : StringWriter {
            public override Encoding Encoding {
                get { return new UTF8Encoding(false); }
            }
        }
        private static TextWriter GetStringWriter(EncodingType encodingType) {
            switch(encodingType) {
                case EncodingType.Utf8:
                    return new Utf8StringWriter();
                default:
                    return new StringWriter();
            }
        }






        /// <summary>
        /// A null string throws ArgumentNullException here, outside any try, so it is not turned
        /// into default(T).
        /// </summary>
        public static T Deserialize(string xml) {
            return Deserialize(Encoding.UTF8.GetBytes(xml));
        }
        public static T Deserialize(byte[] obj) {
            StreamReader reader = null;
            try {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                reader = new StreamReader(new MemoryStream(obj));
                // Malformed XML or a type mismatch returns default(T), which is null for a
                // reference T.
                return (T)xmlSerializer.Deserialize(reader);
            } catch(Exception) {
                return default(T);
            } finally {
                if(reader != null)
                    reader.Close();
            }
        }

    }
}
