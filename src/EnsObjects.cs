using System;
using System.Linq;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.carrier-network.example/schema/V1", IsNullable = false)]
    public class EnsObjects
    {

        private object[] itemsField;

        [System.Xml.Serialization.XmlElementAttribute("Activity", typeof(Activity))]
        [System.Xml.Serialization.XmlElementAttribute("Delivery", Type=typeof(Delivery), Namespace="http://www.carrier-network.example/schema/delivery/V1")]
        [System.Xml.Serialization.XmlElementAttribute("DeliveryLeg", typeof(DeliveryLeg))]
        [System.Xml.Serialization.XmlElementAttribute("Package", typeof(Package))]
        public object[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        #region "Constructors"
        public EnsObjects()
        {
            this.itemsField = new object[] { };
        }
        #endregion


        #region "Methods"

        public EnsObjects Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
        {
            XmlDocument doc = null;
            string basePath = "/";
            long arrayEnd = 0;

            try
            {
                doc = ensUtil.GetXmlDocument(xml);

                basePath = "/" + doc.DocumentElement.Name;
            }
            catch (Exception)
            {

                throw;
            }

            EnsObjects newObject = new EnsObjects();

            XmlNodeList activityNodes = null;
            XmlNodeList deliveryNodes = null;
            XmlNodeList deliveryLegNodes = null;
            XmlNodeList packageNodes = null;

            if (!String.IsNullOrEmpty(ensUtil.NAMESPACE_ACTIVITY))
            {
                activityNodes = doc.SelectNodes(basePath + String.Format("/{0}" + ":Activity", ensUtil.NAMESPACE_ACTIVITY), namespaceManager);
            }

            if (!String.IsNullOrEmpty(ensUtil.NAMESPACE_DELIVERY))
            {
                deliveryNodes = doc.SelectNodes(basePath + String.Format("/{0}" + ":Delivery", ensUtil.NAMESPACE_DELIVERY), namespaceManager);
                deliveryLegNodes = doc.SelectNodes(basePath + String.Format("/{0}" + ":DeliveryLeg", ensUtil.NAMESPACE_DELIVERY), namespaceManager);
                packageNodes = doc.SelectNodes(basePath + String.Format("/{0}" + ":Package", ensUtil.NAMESPACE_DELIVERY), namespaceManager);
            }


            #region "Activity Nodes"
            if (activityNodes != null && activityNodes.Count > 0)
            {
                arrayEnd = newObject.itemsField.Length;
                Array.Resize(ref newObject.itemsField, newObject.itemsField.Length + activityNodes.Count);

                for (int i = 0; i < activityNodes.Count; i++)
                {
                    newObject.itemsField[arrayEnd + i] = new Activity().Deserialize(activityNodes[i].OuterXml, namespaceManager, ensUtil);
                }
            }
            #endregion

            #region "Delivery Nodes"
            if (deliveryNodes != null && deliveryNodes.Count > 0)
            {
                arrayEnd = newObject.itemsField.Length;
                Array.Resize(ref newObject.itemsField, newObject.itemsField.Length + deliveryNodes.Count);

                for (int i = 0; i < deliveryNodes.Count; i++)
                {
                    newObject.itemsField[arrayEnd + i] = new Delivery().Deserialize(deliveryNodes[i].OuterXml, namespaceManager, ensUtil);
                }
            }
            #endregion

            #region "Delivery Leg Nodes"
            if (deliveryLegNodes != null && deliveryLegNodes.Count > 0)
            {
                arrayEnd = newObject.itemsField.Length;
                Array.Resize(ref newObject.itemsField, newObject.itemsField.Length + deliveryLegNodes.Count);

                for (int i = 0; i < deliveryLegNodes.Count; i++)
                {
                    newObject.itemsField[arrayEnd + i] = new DeliveryLeg().Deserialize(deliveryLegNodes[i].OuterXml, namespaceManager, ensUtil);
                }
            }
            #endregion

            #region "Package Nodes"
            if (packageNodes != null && packageNodes.Count > 0)
            {
                arrayEnd = newObject.itemsField.Length;
                Array.Resize(ref newObject.itemsField, newObject.itemsField.Length + packageNodes.Count);

                for (int i = 0; i < packageNodes.Count; i++)
                {
                    newObject.itemsField[arrayEnd + i] = new Package().Deserialize(packageNodes[i].OuterXml, namespaceManager, ensUtil);
                }
            }
            #endregion

            return newObject;
        }

        #endregion
    }
}
