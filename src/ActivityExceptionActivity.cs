using System;
using System.Xml.Serialization;

namespace com.lordevan.Rows
{
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ActivityExceptionActivity
    {
        private System.DateTime exceptionDateField;

        private exceptionType exceptionTypeField;

        private string codeField;

        private string messageField;

        public System.DateTime ExceptionDate
        {
            get
            {
                return this.exceptionDateField;
            }
            set
            {
                this.exceptionDateField = value;
            }
        }

        public exceptionType ExceptionType
        {
            get
            {
                return this.exceptionTypeField;
            }
            set
            {
                this.exceptionTypeField = value;
            }
        }

        public string Code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        public string Message
        {
            get
            {
                return this.messageField;
            }
            set
            {
                this.messageField = value;
            }
        }
    }
}
