/*
 * Holds the external interface URI and checks its port range and loopback host whenever it is set,
 * including when XmlSerializer fills it from the address attribute.
 */
using System;
using System.Xml.Serialization;

namespace Crawler
{
    [Serializable]
    public class ExternalInterfaceConfiguration
    {
        private Uri address;

        [XmlIgnore]
        public Uri AddressUri
        {
            set
            {
                // Ports 0 to 1023 are rejected; a URI without an explicit port takes its scheme
                // default, so an http URI without one reports 80 and fails.
                if ((value.Port < 1024) || (value.Port > 65535))
                {
                    throw new CrawlerException("Port specified is not in allowed range.");
                }

                if (!value.IsLoopback)
                {
                    throw new CrawlerException("Only loopback addresses are allowed.");
                }
                this.address = value;
            }
            get
            {
                return address;
            }
        }

        [XmlAttribute("address", DataType="anyURI")]
        public string Address
        {
            set
            {
                AddressUri = new Uri(value);
            }
            get
            {
               return address.ToString();     
            }
        }
    }
}
