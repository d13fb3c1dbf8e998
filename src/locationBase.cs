using System;
using System.Xml;

namespace com.lordevan.Rows {
	/// <summary>
	/// Basic location information that mimics the standards form of the
	/// Location.xsd file.
	/// </summary>
	/// <typeparam name="T">
	/// T must have a default constructor and implement the ILocationBase
	/// interface.
	/// </typeparam>
	public class locationBase<T> where T : ILocationBase, new() {
		/// <summary>
		/// Manually deserializes an XML object of type T.
		/// </summary>
		/// <param name="xml">
		/// The XML string of T to deserialize.
		/// </param>
		/// <param name="namespaceManager">
		/// The XML namespace manager to use for navigating the XML string.
		/// Use CaltevexUtilities.GetCaltevexNamespaceManager().
		/// </param>
		/// <returns>
		/// An object of type T, or throws an exception.
		/// </returns>
		public T Deserialize(
			string xml,
			XmlNamespaceManager namespaceManager,
			CaltevexUtilities ensUtil
		) {
			XmlDocument doc = null;
			string prefix = "/";

			try {
				// GetXmlDocument failures propagate to the caller unchanged; there is no partial
				// result.
				doc = ensUtil.GetXmlDocument(xml);
				// The paths are built from whatever the root element is called, so any root works.
				// For example, root "Pickup" gives "/Pickup/Party".
				prefix = "/" + doc.DocumentElement.Name;
			} catch( Exception ) { throw; }

			T retObject = new T();
			// Unprefixed XPath names match only elements in no namespace. Party and Remarks are
			// each optional; a missing node leaves that member at its default.
			XmlNode partyNode = doc.SelectSingleNode(prefix + "/Party", namespaceManager);
			XmlNode remarksNode = doc.SelectSingleNode(prefix + "/Remarks", namespaceManager);

			if( partyNode != null ) retObject.Party = new party().Deserialize(partyNode.OuterXml, namespaceManager, ensUtil);
			if( remarksNode != null ) retObject.Remarks = remarksNode.InnerText;

			return retObject;
		}
	}
}
