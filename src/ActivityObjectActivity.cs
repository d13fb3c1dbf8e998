using System;
using System.Xml;
using System.Xml.Serialization;

namespace com.lordevan.Rows
{
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ActivityObjectActivity
    {
        private System.Xml.XmlElement[] anyField;

        [XmlAnyElement()]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }
    }
}
