/*
 * Describes a connector for XML serialization: identifier and capacity are attributes, and item
 * elements fill a list. The item Type is written and read by its full name, and a name that cannot
 * be loaded becomes a CrawlerException.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Crawler
{
	[Serializable]
	public class ConnectorDescription
	{
		private string id;
		private Type itemType;
		/// <summary>
		/// Stays 20 when the XML has no capacity attribute.
		/// </summary>
		private int capacity = 20;
		private List<PropertyItem> items = new List<PropertyItem> ();

		[XmlAttribute ("id")]
		public string Identifier {
			get { return id; }
			set { id = value; }
		}

		[XmlIgnore ()]
		public Type ItemType {
			get { return itemType; }
			set { itemType = value; }
		}

		[XmlAttribute ("type")]
		public string ItemTypeName {
			get { return itemType.FullName; }
			set {
				try { itemType = ReflectionServices.GetType (value); } catch (Exception e) {
					throw new CrawlerException (string.Format ("Cannot load Connector item type {0}.", value), e);
				}
			}
		}

		[XmlAttribute ("capacity", DataType = "int")]
		public int Capacity {
			get { return capacity; }
			set { capacity = value; }
		}

		[XmlElement ("Item")]
		public List<PropertyItem> Items {
			// There is no setter, so deserialized Item elements are added to this existing list.
			get { return items; }
		}
	}
}
