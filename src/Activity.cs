using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.carrier-network.example/schema/activity/V1", IsNullable = false)]
    public class Activity
    {

        private ActivityActivityHeader activityHeaderField;

        private ActivityDeliveryActivity deliveryActivityField;

        private object itemField;

        public ActivityActivityHeader ActivityHeader
        {
            get
            {
                return this.activityHeaderField;
            }
            set
            {
                this.activityHeaderField = value;
            }
        }

        public ActivityDeliveryActivity DeliveryActivity
        {
            get
            {
                return this.deliveryActivityField;
            }
            set
            {
                this.deliveryActivityField = value;
            }
        }


        [System.Xml.Serialization.XmlElementAttribute("BillingActivity", typeof(ActivityBillingActivity))]
        [System.Xml.Serialization.XmlElementAttribute("CarrierActivity", typeof(ActivityCarrierActivity))]
        [System.Xml.Serialization.XmlElementAttribute("ExceptionActivity", typeof(ActivityExceptionActivity))]
        [System.Xml.Serialization.XmlElementAttribute("MerchantActivity", typeof(ActivityMerchantActivity))]
        [System.Xml.Serialization.XmlElementAttribute("ObjectActivity", typeof(ActivityObjectActivity))]
        [System.Xml.Serialization.XmlElementAttribute("PackageActivity", typeof(ActivityPackageActivity))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }

        #region "Methods"
        public Activity Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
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

            Activity newActivity = new Activity();

            XmlNode headerNode = doc.SelectSingleNode(basePath + "/ActivityHeader", namespaceManager);
            XmlNode billingNode = doc.SelectSingleNode(basePath + "/BillingActivity", namespaceManager);
            XmlNode carrierNode = doc.SelectSingleNode(basePath + "/CarrierActivity", namespaceManager);
            XmlNode deliveryNode = doc.SelectSingleNode(basePath + "/DeliveryActivity", namespaceManager);
            XmlNode exceptionNode = doc.SelectSingleNode(basePath + "/ExceptionActivity", namespaceManager);
            XmlNode merchantNode = doc.SelectSingleNode(basePath + "/MerchantActivity", namespaceManager);
            XmlNode objectNode = doc.SelectSingleNode(basePath + "/ObjectActivity", namespaceManager);
            XmlNode packageNode = doc.SelectSingleNode(basePath + "/PackageActivity", namespaceManager);

            if (headerNode != null)
            {
                newActivity.activityHeaderField = new ActivityActivityHeader().Deserialize(headerNode.OuterXml, namespaceManager, ensUtil);
            }

            #region "Delivery"
            if (billingNode == null && carrierNode == null && deliveryNode != null)
            {
                newActivity.deliveryActivityField = new ActivityDeliveryActivity().Deserialize(deliveryNode.OuterXml, namespaceManager, ensUtil);
            }
            #endregion

            return newActivity;
        }
        #endregion
    }
}
