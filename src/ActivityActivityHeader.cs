using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ActivityActivityHeader
    {

        private System.DateTime activityDateField;

        private string descriptionField;

        public System.DateTime ActivityDate
        {
            get
            {
                return this.activityDateField;
            }
            set
            {
                this.activityDateField = value;
            }
        }

        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        public ActivityActivityHeader Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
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

            ActivityActivityHeader newHeader = new ActivityActivityHeader();

            XmlNode dateNode = doc.SelectSingleNode(basePath + "/ActivityDate", namespaceManager);
            XmlNode descNode = doc.SelectSingleNode(basePath + "/Description", namespaceManager);

            if (dateNode != null)
            {
                newHeader.activityDateField = DateTime.Parse(dateNode.InnerText);
            }

            if (descNode != null)
            {
                newHeader.descriptionField = descNode.InnerText;
            }

            return newHeader;
        }
    }
}
