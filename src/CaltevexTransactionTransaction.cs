using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CaltevexTransactionTransaction
    {

        private operationType operationField;

        private EnsObjects ensObjectsField;

        public operationType Operation
        {
            get
            {
                return this.operationField;
            }
            set
            {
                this.operationField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.carrier-network.example/schema/V1")]
        public EnsObjects EnsObjects
        {
            get
            {
                return this.ensObjectsField;
            }
            set
            {
                this.ensObjectsField = value;
            }
        }

        #region "Methods"

        public CaltevexTransactionTransaction Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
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

            CaltevexTransactionTransaction newTransaction = new CaltevexTransactionTransaction();

            XmlNode operationNode = doc.SelectSingleNode(basePath + "/Operation", namespaceManager);
            XmlNode objectsNode = doc.SelectSingleNode(basePath + String.Format("/{0}" + ":EnsObjects", ensUtil.NAMESPACE_DEFAULT), namespaceManager);

            if (operationNode != null)
            {
                newTransaction.Operation = ensUtil.GetOperationTypeFromString(operationNode.InnerXml);
            }

            if (objectsNode != null)
            {
                newTransaction.ensObjectsField = new EnsObjects().Deserialize(objectsNode.OuterXml, namespaceManager, ensUtil);
            }

            return newTransaction;
        }

        #endregion
    }
}
