using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class nameAddress
    {

        private string firstNameField;

        private string lastNameField;

        private string firstName2Field;

        private string lastName2Field;

        private string firstName3Field;

        private string lastName3Field;

        private string organizationField;

        private string addressField;

        private string address2Field;

        private string address3Field;

        private string address4Field;

        private string cityField;

        private string countyField;

        private string stateOrProvinceField;

        private string postalCodeField;

        private nameAddressCountry countryField;

        private gpsCoordinates gpsCoordinatesField;

        private string addressType;

        /// <summary>
        /// Gets or sets the type of the address.
        /// </summary>
        /// <value>
        /// The type of the address.
        /// </value>
        public string AddressType
        {
            get { return this.addressType; }
            set { this.addressType = value; }
        }

        public string FirstName
        {
            get
            {
                return this.firstNameField;
            }
            set
            {
                this.firstNameField = value;
            }
        }

        public string LastName
        {
            get
            {
                return this.lastNameField;
            }
            set
            {
                this.lastNameField = value;
            }
        }

        public string FirstName2
        {
            get
            {
                return this.firstName2Field;
            }
            set
            {
                this.firstName2Field = value;
            }
        }

        public string LastName2
        {
            get
            {
                return this.lastName2Field;
            }
            set
            {
                this.lastName2Field = value;
            }
        }

        public string FirstName3
        {
            get
            {
                return this.firstName3Field;
            }
            set
            {
                this.firstName3Field = value;
            }
        }

        public string LastName3
        {
            get
            {
                return this.lastName3Field;
            }
            set
            {
                this.lastName3Field = value;
            }
        }

        public string Organization
        {
            get
            {
                return this.organizationField;
            }
            set
            {
                this.organizationField = value;
            }
        }

        public string Address
        {
            get
            {
                return this.addressField;
            }
            set
            {
                this.addressField = value;
            }
        }

        public string Address2
        {
            get
            {
                return this.address2Field;
            }
            set
            {
                this.address2Field = value;
            }
        }

        public string Address3
        {
            get
            {
                return this.address3Field;
            }
            set
            {
                this.address3Field = value;
            }
        }

        public string Address4
        {
            get
            {
                return this.address4Field;
            }
            set
            {
                this.address4Field = value;
            }
        }

        public string City
        {
            get
            {
                return this.cityField;
            }
            set
            {
                this.cityField = value;
            }
        }

        public string County
        {
            get
            {
                return this.countyField;
            }
            set
            {
                this.countyField = value;
            }
        }

        public string StateOrProvince
        {
            get
            {
                return this.stateOrProvinceField;
            }
            set
            {
                this.stateOrProvinceField = value;
            }
        }

        public string PostalCode
        {
            get
            {
                return this.postalCodeField;
            }
            set
            {
                this.postalCodeField = value;
            }
        }

        public nameAddressCountry Country
        {
            get
            {
                return this.countryField;
            }
            set
            {
                this.countryField = value;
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

        #region "Methods"
        public nameAddress Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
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

            nameAddress newNameAddress = new nameAddress();

            XmlNode firstNameNode = doc.SelectSingleNode(basePath + "/FirstName", namespaceManager);
            XmlNode lastNameNode = doc.SelectSingleNode(basePath + "/LastName", namespaceManager);

            XmlNode firstName2Node = doc.SelectSingleNode(basePath + "/FirstName2", namespaceManager);
            XmlNode lastName2Node = doc.SelectSingleNode(basePath + "/LastName2", namespaceManager);

            XmlNode firstName3Node = doc.SelectSingleNode(basePath + "/FirstName3", namespaceManager);
            XmlNode lastName3Node = doc.SelectSingleNode(basePath + "/LastName3", namespaceManager);

            XmlNode orgNode = doc.SelectSingleNode(basePath + "/Organization", namespaceManager);

            XmlNode addressNode = doc.SelectSingleNode(basePath + "/Address", namespaceManager);
            XmlNode address2Node = doc.SelectSingleNode(basePath + "/Address2", namespaceManager);
            XmlNode address3Node = doc.SelectSingleNode(basePath + "/Address3", namespaceManager);
            XmlNode address4Node = doc.SelectSingleNode(basePath + "/Address4", namespaceManager);

            XmlNode cityNode = doc.SelectSingleNode(basePath + "/City", namespaceManager);
            XmlNode countyNode = doc.SelectSingleNode(basePath + "/County", namespaceManager);
            XmlNode stateOrProvinceNode = doc.SelectSingleNode(basePath + "/StateOrProvince", namespaceManager);
            XmlNode postalCodeNode = doc.SelectSingleNode(basePath + "/PostalCode", namespaceManager);

            XmlNode countryNode = doc.SelectSingleNode(basePath + "/Country", namespaceManager);

            XmlNode gpsNode = doc.SelectSingleNode(basePath + "/GPSCoordinates", namespaceManager);

            XmlNode addressTypeNode = doc.SelectSingleNode(basePath + "/AddressType", namespaceManager);

            if (firstNameNode != null)
            {
                newNameAddress.firstNameField = firstNameNode.InnerText;
            }

            if (lastNameNode != null)
            {
                newNameAddress.lastNameField = lastNameNode.InnerText;
            }

            if (firstName2Node != null)
            {
                newNameAddress.firstName2Field = firstName2Node.InnerText;
            }

            if (lastName2Node != null)
            {
                newNameAddress.lastName2Field = lastName2Node.InnerText;
            }

            if (firstName3Node != null)
            {
                newNameAddress.firstName3Field = firstName3Node.InnerText;
            }

            if (lastName3Node != null)
            {
                newNameAddress.lastName3Field = lastName3Node.InnerText;
            }

            if (orgNode != null)
            {
                newNameAddress.organizationField = orgNode.InnerText;
            }

            if (addressNode != null)
            {
                newNameAddress.addressField = addressNode.InnerText;
            }

            if (address2Node != null)
            {
                newNameAddress.address2Field = address2Node.InnerText;
            }

            if (address3Node != null)
            {
                newNameAddress.address3Field = address3Node.InnerText;
            }

            if (address4Node != null)
            {
                newNameAddress.address4Field = address4Node.InnerText;
            }

            if (cityNode != null)
            {
                newNameAddress.cityField = cityNode.InnerText;
            }

            if (countyNode != null)
            {
                newNameAddress.countyField = countyNode.InnerText;
            }

            if (stateOrProvinceNode != null)
            {
                newNameAddress.stateOrProvinceField = stateOrProvinceNode.InnerText;
            }

            if (postalCodeNode != null)
            {
                newNameAddress.postalCodeField = postalCodeNode.InnerText;
            }

            if (countryNode != null)
            {
                newNameAddress.countryField = new nameAddressCountry();
                newNameAddress.countryField.ISOCountryCode = ensUtil.GetCountryFromString(countryNode.Attributes["ISOCountryCode"] != null ? countryNode.Attributes["ISOCountryCode"].Value : "US");
                newNameAddress.countryField.ISOCountryCodeSpecified = true;
                newNameAddress.countryField.Value = countryNode.InnerText;
            }

            if (gpsNode != null)
            {
                newNameAddress.gpsCoordinatesField = new gpsCoordinates().Deserialize(gpsNode.OuterXml, namespaceManager, ensUtil);
            }

            if (addressTypeNode != null)
            {
                newNameAddress.AddressType = addressTypeNode.InnerText;
            }

            return newNameAddress;
        }
        #endregion
    }
}
