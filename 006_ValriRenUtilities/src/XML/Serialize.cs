using System;
using System.IO;
using System.Xml.Serialization;

namespace ValriRen.Utilities.XML
{
    /// <summary>
    /// XML serialization of public classes to files and strings. A failure does not throw: reads give
    /// default(T) and writes give false.
    /// </summary>
    public class Serialize
    {
        #region Methods

        /// <summary>
        /// The object the XML file holds; default(T) when the file is missing or not valid.
        /// </summary>
        public T FromDisk<T>(string filename)
        {
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Writes the object as XML, replacing the file.
        /// </summary>
        public bool ToDisk(string filename, object o)
        {
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(o.GetType()).Serialize(stream, o);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The object the XML text holds; default(T) when the text is not valid.
        /// </summary>
        public T FromString<T>(string xml)
        {
            try
            {
                using (StringReader reader = new StringReader(xml))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// The object as XML text.
        /// </summary>
        public bool ToString(out string xml, object o)
        {
            xml = string.Empty;
            try
            {
                using (StringWriter writer = new StringWriter())
                {
                    new XmlSerializer(o.GetType()).Serialize(writer, o);
                    xml = writer.ToString();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A deep copy, made by writing the object as XML and reading it back.
        /// </summary>
        public T CloneObject<T>(T o)
        {
            string xml;
            return ToString(out xml, o) ? FromString<T>(xml) : default(T);
        }

        #endregion
    }
}
