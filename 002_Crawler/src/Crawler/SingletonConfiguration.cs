/*
 * Reads the CrawlerConfiguration XML file into its Process, Logging and ExternalInterface sections
 * and checks them before returning. Import builds a restricted reader over the file, lets
 * XmlSerializer fill the sections through their properties, then runs Validate, which requires
 * Process and calls each present section's own checks. The ExternalInterface section is checked
 * earlier, by its address setter during deserialization.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Crawler
{
    [Serializable]
    [XmlRoot("CrawlerConfiguration")]
    public class SingletonConfiguration
    {
        private ProcessConfiguration processConfiguration;
        private LoggingConfiguration loggingConfiguration;
        private ExternalInterfaceConfiguration interfaceConfiguration;
        
        [XmlElement("Process", typeof(ProcessConfiguration))]
        public ProcessConfiguration Process
        {
            get
            {
                return processConfiguration;
            }
            set
            {
                processConfiguration = value;
            }
        }

        [XmlElement("Logging", typeof(LoggingConfiguration))]
        public LoggingConfiguration Logging
        {
            get
            {
                return loggingConfiguration;
            }
            set
            {
                loggingConfiguration = value;
            }
        }

        [XmlElement("ExternalInterface", 
            typeof(ExternalInterfaceConfiguration))]
        public ExternalInterfaceConfiguration ExternalInterface
        {
            get
            {
                return interfaceConfiguration;
            }
            set
            {
                interfaceConfiguration = value;
            }
        }

        #region Methods
        private void Validate()
        {
            // A file without a Process element leaves this field null, while Logging and
            // ExternalInterface may be absent.
            if (processConfiguration == null)
            {
                throw new CrawlerException("Crawler.net <Process> configuration " +
                "section is absent from the configuration file. The <Process> " +
                "section is compulsory.");
            }
            // Now call subsections' validation routines
            processConfiguration.Validate();
            if (loggingConfiguration != null)
            {
                loggingConfiguration.Validate();
            }
        }

        public static SingletonConfiguration Import(string filename)
        {
            XmlSerializer deserializer = new
            XmlSerializer(typeof(SingletonConfiguration));

            SingletonConfiguration result;

            XmlReaderSettings settings = new XmlReaderSettings();
            // Prohibiting DTDs makes any document with a DOCTYPE fail to read, and a null resolver
            // keeps external resources from being fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;

            using(Stream inpstm =
                new FileStream(filename, FileMode.Open, FileAccess.Read))
            using(XmlReader reader = XmlReader.Create(inpstm, settings))
            {
                 // Malformed XML or content that does not map to these types makes Deserialize
                 // throw InvalidOperationException, and a CrawlerException from a section setter
                 // arrives wrapped in one.
                 result = (SingletonConfiguration)
                    deserializer.Deserialize(reader);
            }

            result.Validate();

            return result;
        }
        #endregion
    }
}
