using System;
using System.Xml;
using System.Xml.Serialization;

namespace com.lordevan.Rows
{
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ActivityDeliveryActivity
    {
        private string carrierCodeField;

        private artifactReference[] shipArtifactField;

        private string caltevexTrackingNumberField;

        private string participantTrackingNumberField;

        private string additionalTextField;

        private deliveryContext contextField;

        private deliveryReason reasonField;

        private nameAddress contextAddressField;

        private dropOffLocation dropOffLocationField;

        private string valueField;

        private document[] attachmentField;

        private deliveryCode deliveryCodeField;

        public string CarrierCode
        {
            get
            {
                return this.carrierCodeField;
            }
            set
            {
                this.carrierCodeField = value;
            }
        }

        [XmlElement("ShipArtifact")]
        public artifactReference[] ShipArtifact
        {
            get
            {
                return this.shipArtifactField;
            }
            set
            {
                this.shipArtifactField = value;
            }
        }

        public string CaltevexTrackingNumber
        {
            get
            {
                return this.caltevexTrackingNumberField;
            }
            set
            {
                this.caltevexTrackingNumberField = value;
            }
        }

        public string ParticipantTrackingNumber
        {
            get
            {
                return this.participantTrackingNumberField;
            }
            set
            {
                this.participantTrackingNumberField = value;
            }
        }

        public string AdditionalText
        {
            get
            {
                return this.additionalTextField;
            }
            set
            {
                this.additionalTextField = value;
            }
        }

        public deliveryContext Context
        {
            get
            {
                return this.contextField;
            }
            set
            {
                this.contextField = value;
            }
        }

        public deliveryReason Reason
        {
            get
            {
                return this.reasonField;
            }
            set
            {
                this.reasonField = value;
            }
        }

        public nameAddress ContextAddress
        {
            get
            {
                return this.contextAddressField;
            }
            set
            {
                this.contextAddressField = value;
            }
        }

        public dropOffLocation DropOffLocation
        {
            get
            {
                return this.dropOffLocationField;
            }
            set
            {
                this.dropOffLocationField = value;
            }
        }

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

        [XmlElement("Attachment")]
        public document[] Attachment
        {
            get
            {
                return this.attachmentField;
            }
            set
            {
                this.attachmentField = value;
            }
        }

        public deliveryCode DeliveryCode
        {
            get
            {
                return this.deliveryCodeField;
            }
            set
            {
                this.deliveryCodeField = value;
            }
        }

        public ActivityDeliveryActivity Deserialize(string xml, System.Xml.XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
        {
            XmlDocument xdoc = null;
            string basePath = "/";
            try
            {
                xdoc = ensUtil.GetXmlDocument(xml);
                basePath = "/" + xdoc.DocumentElement.Name;
            }
            catch (Exception)
            {
                throw;
            }

            ActivityDeliveryActivity delvActivity = new ActivityDeliveryActivity();

            XmlNode ns_AdditionalText = xdoc.SelectSingleNode(basePath + "/AdditionalText", namespaceManager);
            XmlNode ns_Attachment = xdoc.SelectSingleNode(basePath + "/Attachment", namespaceManager);
            XmlNode ns_CarrierCode = xdoc.SelectSingleNode(basePath + "/CarrierCode", namespaceManager);
            XmlNode ns_Context = xdoc.SelectSingleNode(basePath + "/Context", namespaceManager);
            XmlNode ns_ContextAddress = xdoc.SelectSingleNode(basePath + "/ContextAddress", namespaceManager);
            XmlNode ns_DeliveryCode = xdoc.SelectSingleNode(basePath + "/Code", namespaceManager);
            XmlNode ns_DropOffLocation = xdoc.SelectSingleNode(basePath + "/DropoffLocation", namespaceManager);
            XmlNode ns_CaltevexTrackingNumber = xdoc.SelectSingleNode(basePath + "/CaltevexTrackingNumber", namespaceManager);
            XmlNode ns_ParticipantTrackingNumber = xdoc.SelectSingleNode(basePath + "/ParticipantTrackingNumber", namespaceManager);
            XmlNode ns_Reason = xdoc.SelectSingleNode(basePath + "/Reason", namespaceManager);
            XmlNodeList ns_ShipArtifact = xdoc.SelectNodes(basePath + "/ShipArtifact", namespaceManager);

            if (ns_AdditionalText != null)
            {
                delvActivity.additionalTextField = ns_AdditionalText.InnerText;
            }

            if (ns_CarrierCode != null)
            {
                delvActivity.carrierCodeField = ns_CarrierCode.InnerText;
            }

            if (ns_Context != null)
            {
                delvActivity.contextField = (deliveryContext)Enum.Parse(typeof(deliveryContext), ns_Context.InnerText);
            }

            if (ns_ContextAddress != null)
            {
                delvActivity.contextAddressField = new nameAddress().Deserialize(ns_ContextAddress.OuterXml, namespaceManager, ensUtil);
            }

            if (ns_DeliveryCode != null)
            {
                delvActivity.deliveryCodeField = (deliveryCode)Enum.Parse(typeof(deliveryCode), ns_DeliveryCode.InnerText);
            }

            if (ns_DropOffLocation != null)
            {
                delvActivity.dropOffLocationField = (dropOffLocation)Enum.Parse(typeof(dropOffLocation), ns_DropOffLocation.InnerText);
            }

            if (ns_CaltevexTrackingNumber != null)
            {
                delvActivity.caltevexTrackingNumberField = ns_CaltevexTrackingNumber.InnerText;
            }

            if (ns_ParticipantTrackingNumber != null)
            {
                delvActivity.participantTrackingNumberField = ns_ParticipantTrackingNumber.InnerText;
            }

            if (ns_Reason != null)
            {
                delvActivity.reasonField = (deliveryReason)Enum.Parse(typeof(deliveryReason), ns_Reason.InnerText);
            }

            if (ns_ShipArtifact != null && ns_ShipArtifact.Count > 0)
            {
                delvActivity.shipArtifactField = new artifactReference[ns_ShipArtifact.Count];

                for (int i = 0; i < ns_ShipArtifact.Count; i++)
                {
                    delvActivity.shipArtifactField[i] = new artifactReference().Deserialize(ns_ShipArtifact[i].OuterXml, namespaceManager, ensUtil);
                }
            }

            return delvActivity;
        }
    }
}
