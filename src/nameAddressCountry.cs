using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class nameAddressCountry
    {

        private countryCode iSOCountryCodeField;

        private bool iSOCountryCodeFieldSpecified;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public countryCode ISOCountryCode
        {
            get
            {
                return this.iSOCountryCodeField;
            }
            set
            {
                this.iSOCountryCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ISOCountryCodeSpecified
        {
            get
            {
                return this.iSOCountryCodeFieldSpecified;
            }
            set
            {
                this.iSOCountryCodeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
