using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ActivityCarrierActivity
    {

        private string placeHolderField;

        public string PlaceHolder
        {
            get
            {
                return this.placeHolderField;
            }
            set
            {
                this.placeHolderField = value;
            }
        }
    }
}
