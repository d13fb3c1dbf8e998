using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class commonContact
    {

        private string contactNameField;

        private string contactIdentifierField;

        private string telephoneField;

        private string telephone2Field;

        private string mobilePhoneField;

        private string textMessagingIdField;

        private string emailField;

        private string faxField;

        private gpsCoordinates gpsCoordinatesField;

        private contactType contactTypeField;

        public string ContactName
        {
            get
            {
                return this.contactNameField;
            }
            set
            {
                this.contactNameField = value;
            }
        }

        public string ContactIdentifier
        {
            get
            {
                return this.contactIdentifierField;
            }
            set
            {
                this.contactIdentifierField = value;
            }
        }

        public string Telephone
        {
            get
            {
                return this.telephoneField;
            }
            set
            {
                this.telephoneField = value;
            }
        }

        public string Telephone2
        {
            get
            {
                return this.telephone2Field;
            }
            set
            {
                this.telephone2Field = value;
            }
        }

        public string MobilePhone
        {
            get
            {
                return this.mobilePhoneField;
            }
            set
            {
                this.mobilePhoneField = value;
            }
        }

        public string TextMessagingId
        {
            get
            {
                return this.textMessagingIdField;
            }
            set
            {
                this.textMessagingIdField = value;
            }
        }

        public string Email
        {
            get
            {
                return this.emailField;
            }
            set
            {
                this.emailField = value;
            }
        }

        public string Fax
        {
            get
            {
                return this.faxField;
            }
            set
            {
                this.faxField = value;
            }
        }

        public gpsCoordinates GPSCoordinates
        {
            get
            {
                return this.gpsCoordinatesField;
            }
            set
            {
                this.gpsCoordinatesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public contactType ContactType
        {
            get
            {
                return this.contactTypeField;
            }
            set
            {
                this.contactTypeField = value;
            }
        }

        #region "Methods"

        public commonContact Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
        {
            XmlDocument doc = null;
            string basePath = "/";

            try
            {
                doc = ensUtil.GetXmlDocument(xml);

                basePath = "/" + doc.DocumentElement.Name;

            }
            catch (Exception)
            {

                throw;
            }

            commonContact newCommonContact = new commonContact();

            XmlNode contactNameNode = doc.SelectSingleNode(basePath + "/ContactName", namespaceManager);
            XmlNode contactIdentifierNode = doc.SelectSingleNode(basePath + "/ContactIdentifier", namespaceManager);
            XmlNode telephoneNode = doc.SelectSingleNode(basePath + "/Telephone", namespaceManager);
            XmlNode telephone2Node = doc.SelectSingleNode(basePath + "/Telephone2", namespaceManager);

            XmlNode mobilePhoneNode = doc.SelectSingleNode(basePath + "/MobilePhone", namespaceManager);
            XmlNode txtMessagingIdNode = doc.SelectSingleNode(basePath + "/TextMessagingId", namespaceManager);
            XmlNode emailNode = doc.SelectSingleNode(basePath + "/Email", namespaceManager);
            XmlNode faxNode = doc.SelectSingleNode(basePath + "/Fax", namespaceManager);
            XmlNode gpsCoordinatesNode = doc.SelectSingleNode(basePath + "/GPSCoordinates", namespaceManager);

            if (contactNameNode != null)
            {
                newCommonContact.contactNameField = contactNameNode.InnerText;
            }

            if (contactIdentifierNode != null)
            {
                newCommonContact.contactIdentifierField = contactIdentifierNode.InnerText;
            }

            if (telephoneNode != null)
            {
                newCommonContact.telephoneField = telephoneNode.InnerText;
            }

            if (telephone2Node != null)
            {
                newCommonContact.telephone2Field = telephone2Node.InnerText;
            }

            if (mobilePhoneNode != null)
            {
                newCommonContact.mobilePhoneField = mobilePhoneNode.InnerText;
            }

            if (txtMessagingIdNode != null)
            {
                newCommonContact.textMessagingIdField = txtMessagingIdNode.InnerText;
            }

            if (emailNode != null)
            {
                newCommonContact.emailField = emailNode.InnerText;
            }

            if (faxNode != null)
            {
                newCommonContact.faxField = faxNode.InnerText;
            }

            if (gpsCoordinatesNode != null)
            {
                newCommonContact.gpsCoordinatesField = new gpsCoordinates().Deserialize(gpsCoordinatesNode.OuterXml, namespaceManager, ensUtil);
            }

            if (doc.DocumentElement.Attributes["ContactType"] != null)
            {
                newCommonContact.contactTypeField = ensUtil.GetContactTypeFromString(doc.DocumentElement.Attributes["ContactType"].Value);
            }

            return newCommonContact;
        }

        #endregion
    }
}
