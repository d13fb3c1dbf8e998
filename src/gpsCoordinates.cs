using System;
using System.Xml;
using System.ComponentModel;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class gpsCoordinates
    {

        private decimal latitudeField;

        private decimal longitudeField;

        private decimal heightField;

        private bool heightFieldSpecified;

        private gpsSystem gPSSystemField;

        public gpsCoordinates()
        {
            this.gPSSystemField = gpsSystem.MSL;
        }

        public decimal Latitude
        {
            get
            {
                return this.latitudeField;
            }
            set
            {
                this.latitudeField = value;
            }
        }

        public decimal Longitude
        {
            get
            {
                return this.longitudeField;
            }
            set
            {
                this.longitudeField = value;
            }
        }

        public decimal Height
        {
            get
            {
                return this.heightField;
            }
            set
            {
                this.heightField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HeightSpecified
        {
            get
            {
                return this.heightFieldSpecified;
            }
            set
            {
                this.heightFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(gpsSystem.MSL)]
        public gpsSystem GPSSystem
        {
            get
            {
                return this.gPSSystemField;
            }
            set
            {
                this.gPSSystemField = value;
            }
        }

        #region "Methods"

        public gpsCoordinates Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
        {
            XmlDocument doc = null;
            string basePath = "/GPSCoordinates";

            try
            {
                doc = ensUtil.GetXmlDocument(xml);

            }
            catch (Exception)
            {

                throw;
            }

            gpsCoordinates newGpsCoordinates = new gpsCoordinates();

            XmlNode latNode = doc.SelectSingleNode(basePath + "/Latitude", namespaceManager);
            XmlNode lngNode = doc.SelectSingleNode(basePath + "/Longitude", namespaceManager);
            XmlNode heightNode = doc.SelectSingleNode(basePath + "/Height", namespaceManager);
            XmlNode systemNode = doc.SelectSingleNode(basePath + "/@GPSSystem", namespaceManager);

            if (latNode != null)
            {
                newGpsCoordinates.latitudeField = Convert.ToDecimal(latNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }

            if (lngNode != null)
            {
                newGpsCoordinates.longitudeField = Convert.ToDecimal(lngNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }

            if (heightNode != null)
            {
                newGpsCoordinates.heightField = Convert.ToDecimal(heightNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                newGpsCoordinates.heightFieldSpecified = true;
            }
            else
            {
                newGpsCoordinates.heightFieldSpecified = false;
            }

            if (systemNode != null)
            {
                newGpsCoordinates.gPSSystemField = ensUtil.GetGpsSystemTypeFromString(systemNode.InnerText);
            }

            return newGpsCoordinates;
        }

        #endregion
    }
}
