/*
 * Holds the process GUID, exposed to XmlSerializer as a hex-encoded uid attribute, and Validate
 * rejects a missing one.
 */
using System;
using System.Xml.Serialization;

namespace Crawler
{
    [Serializable]
    public class ProcessConfiguration
    {
        private Guid uid;

        [XmlIgnore]
        public Guid Uid
        {
            get
            {
                return uid;
            }
            set
            {
                uid = value;
            }
        }

        [XmlAttribute("uid", DataType="hexBinary")]
        public byte[] UidHex
        {
            get
            {
                return uid.ToByteArray();
            }
            set
            {
                // new Guid(byte[]) needs exactly 16 bytes and throws ArgumentException for any
                // other length.
                uid = new Guid(value);
            }
        }

        public void Validate()
        {
            // An unset uid field keeps its default, Guid.Empty, so a file without a uid attribute
            // fails here.
            if (Guid.Empty.Equals(uid))
            {
                throw new CrawlerException("A Crawler.net process requires a " +
                    "globally unique identifier specified in its configuration file.");
            }
        }
    }
}
