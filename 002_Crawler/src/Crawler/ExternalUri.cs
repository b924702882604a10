/*
 * Wraps a System.Uri so XmlSerializer can store it as anyURI element text and so strings convert
 * to it implicitly; a "reference" scheme marks the address as local.
 */
namespace Crawler
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    [Serializable]
    public class ExternalUri
    {
        private Uri uri;

        [XmlIgnore]
        public Uri Url
        {
            get { return uri; }
        }

        /// <summary>
        /// XmlSerializer reads and writes through this property because Url is ignored; the setter
        /// parses the text, so a malformed string throws.
        /// </summary>
        [XmlText(DataType = "anyURI")]
        public string UriString
        {
            get {return uri.ToString();}
            set { uri = new Uri(value); }
        }

        public ExternalUri(Uri uri) 
        {
            this.uri = uri;
        }

        public ExternalUri(string uri)
        {
            this.uri = new Uri(uri);
        }

        /// <summary>
        /// Leaves uri null so XmlSerializer can construct the object; until UriString is set,
        /// ToString, Local and LocalName throw.
        /// </summary>
        public ExternalUri()
        {
        }

        public override string ToString()
        {
            return uri.ToString();
        }
        public static implicit operator ExternalUri(string serializedFormat)
        {
            return new ExternalUri(serializedFormat);
        }

        public bool Local
        {
            get
            {
                return uri.Scheme=="reference";
            }
        }

        public string LocalName
        {
            get
            {
                // Only the path part is kept, so query and fragment are dropped.
                return uri.AbsolutePath;
            }
        }
    }
}
