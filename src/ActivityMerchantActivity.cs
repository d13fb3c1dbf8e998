using System;
using System.Xml.Serialization;

namespace com.lordevan.Rows
{
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ActivityMerchantActivity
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
