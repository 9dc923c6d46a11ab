using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Elysium.K2.Util
{
    /// <summary>
    /// An XML document held in memory, validated against the schema sets of XmlUtil.
    /// </summary>
    public class XmlFile
    {
        private readonly byte[] bytes;

        public XmlFile(string path)
        {
            bytes = File.ReadAllBytes(path);
        }

        public XmlFile(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                bytes = ms.ToArray();
            }
        }

        private XmlFile(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public static XmlFile Serialize(object o)
        {
            using (var ms = new MemoryStream())
            {
                new XmlSerializer(o.GetType()).Serialize(ms, o);
                return new XmlFile(ms.ToArray());
            }
        }

        public T Deserialize<T>()
        {
            using (var ms = new MemoryStream(bytes))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(ms);
            }
        }

        /// <summary>
        /// The root element must be in namespace ns and the document must pass the lenient or
        /// strict schemas; otherwise an XmlException carries every error, one per line.
        /// </summary>
        public void ValidateByNamespace(bool strict, string ns)
        {
            var errors = XmlUtil.Validate(new MemoryStream(bytes), strict);
            if (errors.Count == 0)
            {
                var doc = new XmlDocument();
                doc.Load(new MemoryStream(bytes));
                if (doc.DocumentElement.NamespaceURI != ns)
                {
                    errors.Add(string.Format("root element {0} is not in namespace {1}", doc.DocumentElement.Name, ns));
                }
            }
            if (errors.Count != 0)
            {
                throw new XmlException(string.Join(Environment.NewLine, errors));
            }
        }

        public byte[] GetBytes()
        {
            return bytes;
        }
    }
}
