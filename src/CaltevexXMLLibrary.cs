namespace com.lordevan.Rows {
    using System.Xml.Serialization;
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using System.Net;
    using System.IO;
    using com.lordevan;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.caltevex.com/schema/V1")]
[System.Xml.Serialization.XmlRootAttribute("CaltevexTransaction", Namespace="http://www.caltevex.com/schema/V1", IsNullable=false)]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class CaltevexTransaction {
    
    private MessageHeader messageHeaderField;
    
    private CaltevexTransactionTransaction[] transactionField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.caltevex.com/schema/V1")]
    public MessageHeader MessageHeader {
        get {
            return this.messageHeaderField;
        }
        set {
            this.messageHeaderField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Transaction")]
    public CaltevexTransactionTransaction[] Transaction {
        get {
            return this.transactionField;
        }
        set {
            this.transactionField = value;
        }
    }

        public string Serialize() {

            CaltevexUtilities ensUtil = new CaltevexUtilities();

            MemoryStream mem = new MemoryStream();
            TextReader textReader = new StreamReader(mem);

            // Set the Caltevex Namespaces
            XmlSerializerNamespaces caltevexSerializerNamespaces = new XmlSerializerNamespaces();
            ensUtil.SetCaltevexSerializerNamespaces(caltevexSerializerNamespaces);

            try {
                XmlSerializer serializer =
                    new XmlSerializer(typeof(CaltevexTransaction));
                serializer.Serialize(mem, this, caltevexSerializerNamespaces);
            }
            catch {
                throw;
            }
            mem.Seek(0, System.IO.SeekOrigin.Begin);
            return textReader.ReadToEnd();
        }

        public CaltevexTransaction Deserialize(string xml) {
            CaltevexUtilities ensUtil = new CaltevexUtilities();
            XmlDocument xmlDoc = null;
            CaltevexTransaction newCaltevexTransaction = new CaltevexTransaction();

            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);

                string xmlString = "";
                XmlNodeList xmlNodeList;

                // Build the namespace resolver
                XmlNamespaceManager namespaceManager = ensUtil.GetCaltevexNamespaceManager(xmlDoc);

                // Build the structure based on the Xml
                xmlString = xmlDoc.SelectSingleNode("/" + ensUtil.NAMESPACE_DEFAULT + ":CaltevexTransaction/" + ensUtil.NAMESPACE_DEFAULT + ":MessageHeader", namespaceManager).OuterXml;
                xmlNodeList = xmlDoc.SelectNodes("/" + ensUtil.NAMESPACE_DEFAULT + ":CaltevexTransaction/" + ensUtil.NAMESPACE_DEFAULT + ":Transaction", namespaceManager);

                newCaltevexTransaction.MessageHeader = new MessageHeader().Deserialize(xmlString, namespaceManager, ensUtil);

                if (xmlNodeList != null && xmlNodeList.Count > 0) {
                    newCaltevexTransaction.Transaction = new CaltevexTransactionTransaction[xmlNodeList.Count];
                    for (int i = 0; i < xmlNodeList.Count; i++) {
                        newCaltevexTransaction.Transaction[i] = new CaltevexTransactionTransaction().Deserialize(xmlNodeList[i].OuterXml, namespaceManager, ensUtil);
                    }
                }
                
            }
            catch {
                throw;
            }
            return newCaltevexTransaction;
        }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.caltevex.com/schema/V1", IsNullable=false)]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class MessageHeader {
    
    private string requestNumberField;
    
    private System.DateTime requestDateField;
    
    private messageStatus statusField;
    
    private languageType languageField;
    
    private bool languageFieldSpecified;
    
    private string reissuedField;
    
    private string conversationIdField;
    
    private string additionalTextField;
    
    private party primaryRecipientField;
    
    private string inReplyToField;
    
    private party replyToField;
    
    private priorityLevels priorityField;
    
    private bool priorityFieldSpecified;
    
    private sensitivityLevels sensitivityField;
    
    private bool sensitivityFieldSpecified;

    private string loginName;
    
    private string loginPassword;
    
    /// <remarks/>
    public string RequestNumber {
        get {
            return this.requestNumberField;
        }
        set {
            this.requestNumberField = value;
        }
    }

	/// <remarks/>
	public System.DateTime RequestDate {
        get {
            return this.requestDateField;
        }
        set {
            this.requestDateField = value;
        }
    }
    
    /// <remarks/>
    public messageStatus Status {
        get {
            return this.statusField;
        }
        set {
            this.statusField = value;
        }
    }
    
    /// <remarks/>
    public languageType Language {
        get {
            return this.languageField;
        }
        set {
            this.languageField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LanguageSpecified {
        get {
            return this.languageFieldSpecified;
        }
        set {
            this.languageFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    public string Reissued {
        get {
            return this.reissuedField;
        }
        set {
            this.reissuedField = value;
        }
    }
    
    /// <remarks/>
    public string ConversationId {
        get {
            return this.conversationIdField;
        }
        set {
            this.conversationIdField = value;
        }
    }
    
    /// <remarks/>
    public string AdditionalText {
        get {
            return this.additionalTextField;
        }
        set {
            this.additionalTextField = value;
        }
    }
    
    /// <remarks/>
    public party PrimaryRecipient {
        get {
            return this.primaryRecipientField;
        }
        set {
            this.primaryRecipientField = value;
        }
    }
    
    /// <remarks/>
    public string InReplyTo {
        get {
            return this.inReplyToField;
        }
        set {
            this.inReplyToField = value;
        }
    }
    
    /// <remarks/>
    public party ReplyTo {
        get {
            return this.replyToField;
        }
        set {
            this.replyToField = value;
        }
    }
    
    /// <remarks/>
    public priorityLevels Priority {
        get {
            return this.priorityField;
        }
        set {
            this.priorityField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PrioritySpecified {
        get {
            return this.priorityFieldSpecified;
        }
        set {
            this.priorityFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    public sensitivityLevels Sensitivity {
        get {
            return this.sensitivityField;
        }
        set {
            this.sensitivityField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool SensitivitySpecified {
        get {
            return this.sensitivityFieldSpecified;
        }
        set {
            this.sensitivityFieldSpecified = value;
        }
    }

    /// <remarks/>
    public string LoginName {
        get {
            return this.loginName;
        }
        set {
            this.loginName = value;
        }
    }
    
    /// <remarks/>
    public string LoginPassword {
        get {
            return this.loginPassword;
        }
        set {
            this.loginPassword = value;
        }
    }

        public MessageHeader Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }

            MessageHeader newObject = new MessageHeader();
            XmlNode xmlNode_RequestNumber = null;
            XmlNode xmlNode_RequestDate = null;
            XmlNode xmlNode_Status = null;
            XmlNode xmlNode_Language = null;
            XmlNode xmlNode_Reissued = null;
            XmlNode xmlNode_ConversationId = null;
            XmlNode xmlNode_AdditionalText = null;
            XmlNode xmlNode_PrimaryRecipient = null;
            XmlNode xmlNode_InReplyTo = null;
            XmlNode xmlNode_ReplyTo = null;
            XmlNode xmlNode_Priority = null;
            XmlNode xmlNode_Sensitivity = null;
            XmlNode xmlNode_LoginName = null;
            XmlNode xmlNode_LoginPassword = null;

            xmlNode_RequestNumber = xmlDoc.SelectSingleNode(rootNodePath + "/RequestNumber", namespaceManager);
            xmlNode_RequestDate = xmlDoc.SelectSingleNode(rootNodePath + "/RequestDate", namespaceManager);
            xmlNode_Status = xmlDoc.SelectSingleNode(rootNodePath + "/Status", namespaceManager);
            xmlNode_Language = xmlDoc.SelectSingleNode(rootNodePath + "/Language", namespaceManager);
            xmlNode_Reissued = xmlDoc.SelectSingleNode(rootNodePath + "/Reissued", namespaceManager);
            xmlNode_ConversationId = xmlDoc.SelectSingleNode(rootNodePath + "/ConversationId", namespaceManager);
            xmlNode_AdditionalText = xmlDoc.SelectSingleNode(rootNodePath + "/AdditionalText", namespaceManager);
            xmlNode_PrimaryRecipient = xmlDoc.SelectSingleNode(rootNodePath + "/PrimaryRecipient", namespaceManager);
            xmlNode_InReplyTo = xmlDoc.SelectSingleNode(rootNodePath + "/InReplyTo", namespaceManager);
            xmlNode_ReplyTo = xmlDoc.SelectSingleNode(rootNodePath + "/ReplyTo", namespaceManager);
            xmlNode_Priority = xmlDoc.SelectSingleNode(rootNodePath + "/Priority", namespaceManager);
            xmlNode_Sensitivity = xmlDoc.SelectSingleNode(rootNodePath + "/Sensitivity", namespaceManager);
            xmlNode_LoginName = xmlDoc.SelectSingleNode(rootNodePath + "/LoginName", namespaceManager);
            xmlNode_LoginPassword = xmlDoc.SelectSingleNode(rootNodePath + "/LoginPassword", namespaceManager);

            if (xmlNode_RequestNumber != null) {
                newObject.RequestNumber = xmlNode_RequestNumber.InnerText;
            }

			if (xmlNode_RequestDate != null) {
				if (new Utilities().IsDate(xmlNode_RequestDate.InnerText)) {
					newObject.RequestDate = System.DateTime.Parse(xmlNode_RequestDate.InnerText);
				}
				else {
					newObject.requestDateField = System.DateTime.Now;
				}
			}
			else {
				newObject.requestDateField = System.DateTime.Now;
			}

            if (xmlNode_Status != null) {
                newObject.statusField = ensUtil.GetMessageStatusFromString(xmlNode_Status.InnerText);
            }

            if (xmlNode_Language != null) {
                newObject.languageField = ensUtil.GetLanguageTypeFromString(xmlNode_Language.InnerText);
                newObject.languageFieldSpecified = true;
            }
            else {
                newObject.languageFieldSpecified = false;
            }

            if (xmlNode_Reissued != null) {
                newObject.reissuedField = xmlNode_Reissued.InnerText;
            }

            if (xmlNode_ConversationId != null) {
                newObject.conversationIdField = xmlNode_ConversationId.InnerText;
            }

            if (xmlNode_AdditionalText != null) {
                newObject.additionalTextField = xmlNode_AdditionalText.InnerText;
            }

            if (xmlNode_PrimaryRecipient != null) {
                newObject.primaryRecipientField = new party().Deserialize(xmlNode_PrimaryRecipient.OuterXml, namespaceManager, ensUtil);
            }

            if (xmlNode_InReplyTo != null) {
                newObject.inReplyToField = xmlNode_InReplyTo.InnerText;
            }

            if (xmlNode_ReplyTo != null) {
                newObject.replyToField = new party().Deserialize(xmlNode_ReplyTo.OuterXml, namespaceManager, ensUtil);
            }

            if (xmlNode_Priority != null) {
                newObject.priorityField = ensUtil.GetPriorityLevelFromString(xmlNode_Priority.InnerText);
                newObject.priorityFieldSpecified = true;
            }

            if (xmlNode_Sensitivity != null) {
                newObject.sensitivityField = ensUtil.GetSensitivityLevelFromString(xmlNode_Sensitivity.InnerText);
                newObject.sensitivityFieldSpecified = true;
            }

            if (xmlNode_LoginName != null) {
                newObject.loginName = xmlNode_LoginName.InnerText;
            }

            if (xmlNode_LoginPassword != null) {
                newObject.loginPassword = xmlNode_LoginPassword.InnerText;
            }
            
            return newObject;
        }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class party {
    
    private contactType partyTypeField;
    
    private partyIdentifier[] partyIdentifierField;
    
    private string organizationField;
    
    private nameAddress nameAddressField;
    
    private string urlField;
    
    private commonContact[] commonContactField;
    
    /// <remarks/>
    public contactType PartyType {
        get {
            return this.partyTypeField;
        }
        set {
            this.partyTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("PartyIdentifier")]
    public partyIdentifier[] PartyIdentifier {
        get {
            return this.partyIdentifierField;
        }
        set {
            this.partyIdentifierField = value;
        }
    }
    
    /// <remarks/>
    public string Organization {
        get {
            return this.organizationField;
        }
        set {
            this.organizationField = value;
        }
    }
    
    /// <remarks/>
    public nameAddress NameAddress {
        get {
            return this.nameAddressField;
        }
        set {
            this.nameAddressField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
    public string URL {
        get {
            return this.urlField;
        }
        set {
            this.urlField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("CommonContact")]
    public commonContact[] CommonContact {
        get {
            return this.commonContactField;
        }
        set {
            this.commonContactField = value;
        }
    }

        public party Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }
            party newObject = new party();
            XmlNode xmlNode_PartyType = xmlDoc.SelectSingleNode(rootNodePath + "/PartyType", namespaceManager);
            XmlNodeList xmlNodeList_PartyIdentifier = xmlDoc.SelectNodes(rootNodePath + "/PartyIdentifier", namespaceManager);
            XmlNode xmlNode_Organization = xmlDoc.SelectSingleNode(rootNodePath + "/Organization", namespaceManager);
            XmlNode xmlNode_NameAddress = xmlDoc.SelectSingleNode(rootNodePath + "/NameAddress", namespaceManager);
            XmlNode xmlNode_URL = xmlDoc.SelectSingleNode(rootNodePath + "/URL", namespaceManager);
            XmlNodeList xmlNodeList_CommonContact = xmlDoc.SelectNodes(rootNodePath + "/CommonContact", namespaceManager);
            
            if (xmlNode_PartyType != null) {
                newObject.PartyType = ensUtil.GetContactTypeFromString(xmlNode_PartyType.InnerText);
            }
            if (xmlNodeList_PartyIdentifier != null && xmlNodeList_PartyIdentifier.Count > 0) {
                newObject.partyIdentifierField = new partyIdentifier[xmlNodeList_PartyIdentifier.Count];
                for (int i = 0; i < xmlNodeList_PartyIdentifier.Count; i++) {
                    newObject.partyIdentifierField[i] = new partyIdentifier().Deserialize(xmlNodeList_PartyIdentifier[i].OuterXml, namespaceManager, ensUtil);
                }
            }
            if (xmlNode_Organization != null) {
                newObject.organizationField = xmlNode_Organization.InnerText;
            }
            if (xmlNode_NameAddress != null) {
                newObject.nameAddressField = new nameAddress().Deserialize(xmlNode_NameAddress.OuterXml, namespaceManager, ensUtil);
            }
            if (xmlNode_URL != null) {
                newObject.urlField = xmlNode_URL.InnerText;
            }
            if (xmlNodeList_CommonContact != null && xmlNodeList_CommonContact.Count > 0) {
                newObject.commonContactField = new commonContact[xmlNodeList_CommonContact.Count];
                for (int i = 0; i < xmlNodeList_CommonContact.Count; i++) {
                    newObject.commonContactField[i] = new commonContact().Deserialize(xmlNodeList_CommonContact[i].OuterXml, namespaceManager, ensUtil);
                }
            }
            return newObject;
        }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class partyIdentifier {
    
    private partyIdentifierType typeField;
    
    private string identifierField;
    
    /// <remarks/>
    public partyIdentifierType Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    /// <remarks/>
    public string Identifier {
        get {
            return this.identifierField;
        }
        set {
            this.identifierField = value;
        }
    }

        public partyIdentifier Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }
            partyIdentifier newObject = new partyIdentifier();
            XmlNode xmlNode_Type = xmlDoc.SelectSingleNode(rootNodePath + "/Type", namespaceManager);
            XmlNode xmlNode_Identifier = xmlDoc.SelectSingleNode(rootNodePath + "/Identifier", namespaceManager);
            
            if (xmlNode_Type != null) {
                newObject.typeField = ensUtil.GetPartyIdentifierTypeFromString(xmlNode_Type.InnerText);
            }
            if (xmlNode_Identifier != null) {
                newObject.identifierField = xmlNode_Identifier.InnerText;
            }
            return newObject;
        }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class packageIdentifier {
    
    private string nameField;
    
    private packageIdType typeField;
    
    private string identifierField;
    
    private string descriptionField;
    
    /// <remarks/>
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    public packageIdType Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    /// <remarks/>
    public string Identifier {
        get {
            return this.identifierField;
        }
        set {
            this.identifierField = value;
        }
    }
    
    /// <remarks/>
    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    } 


        public packageIdentifier Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }

            packageIdentifier newObject = new packageIdentifier();
            XmlNode xmlNode_Name = xmlDoc.SelectSingleNode(rootNodePath + "/Name", namespaceManager);
            XmlNode xmlNode_Type = xmlDoc.SelectSingleNode(rootNodePath + "/Type", namespaceManager);
            XmlNode xmlNode_Identifier = xmlDoc.SelectSingleNode(rootNodePath + "/Identifier", namespaceManager);
            XmlNode xmlNode_Description = xmlDoc.SelectSingleNode(rootNodePath + "/Description", namespaceManager);
            
            if (xmlNode_Name != null) {
                newObject.Name = xmlNode_Name.InnerText;
            }
            if (xmlNode_Type != null) {
                newObject.Type = ensUtil.GetPackageIdTypeFromString(xmlNode_Type.InnerText);
            }
            if (xmlNode_Identifier != null) {
                newObject.Identifier = xmlNode_Identifier.InnerText;
            }
            if (xmlNode_Description != null) {
                newObject.Description = xmlNode_Description.InnerText;
            }
            return newObject;
        }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class artifactReference {
    
    private string nameField;
    
    private artifactType typeField;
    
    private string documentIdentifierField;
    
    private string caltevexIdentifierField;
    
    private string barcodeField;
    
    /// <remarks/>
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    public artifactType Type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    /// <remarks/>
    public string DocumentIdentifier {
        get {
            return this.documentIdentifierField;
        }
        set {
            this.documentIdentifierField = value;
        }
    }
    
    /// <remarks/>
    public string CaltevexIdentifier {
        get {
            return this.caltevexIdentifierField;
        }
        set {
            this.caltevexIdentifierField = value;
        }
    }
    
    /// <remarks/>
    public string Barcode {
        get {
            return this.barcodeField;
        }
        set {
            this.barcodeField = value;
        }
    } 


        public artifactReference Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }

            artifactReference newObject = new artifactReference();
            XmlNode xmlNode_Name = xmlDoc.SelectSingleNode(rootNodePath + "/Name", namespaceManager);
            XmlNode xmlNode_Type = xmlDoc.SelectSingleNode(rootNodePath + "/Type", namespaceManager);
            XmlNode xmlNode_DocumentIdentifier = xmlDoc.SelectSingleNode(rootNodePath + "/DocumentIdentifier", namespaceManager);
            XmlNode xmlNode_CaltevexIdentifier = xmlDoc.SelectSingleNode(rootNodePath + "/CaltevexIdentifier", namespaceManager);
            XmlNode xmlNode_Barcode = xmlDoc.SelectSingleNode(rootNodePath + "/Barcode", namespaceManager);
            
            if (xmlNode_Name != null) {
                newObject.Name = xmlNode_Name.InnerText;
            }
            if (xmlNode_Type != null) {
                newObject.Type = ensUtil.GetArtifactTypeFromString(xmlNode_Type.InnerText);
            }
            if (xmlNode_DocumentIdentifier != null) {
                newObject.DocumentIdentifier = xmlNode_DocumentIdentifier.InnerText;
            }
            if (xmlNode_CaltevexIdentifier != null) {
                newObject.CaltevexIdentifier = xmlNode_CaltevexIdentifier.InnerText;
            }
            if (xmlNode_Barcode != null) {
                newObject.Barcode = xmlNode_Barcode.InnerText;
            }
            return newObject;
        }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class serviceType {
    
    private string serviceTypeIdField;
    
    private string serviceDescField;
    
    private string serviceNameField;
    
    private string serviceQuantityField;
    
    /// <remarks/>
    public string serviceTypeId {
        get {
            return this.serviceTypeIdField;
        }
        set {
            this.serviceTypeIdField = value;
        }
    }
    
    /// <remarks/>
    public string serviceDesc {
        get {
            return this.serviceDescField;
        }
        set {
            this.serviceDescField = value;
        }
    }
    
    /// <remarks/>
    public string serviceName {
        get {
            return this.serviceNameField;
        }
        set {
            this.serviceNameField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string serviceQuantity {
        get {
            return this.serviceQuantityField;
        }
        set {
            this.serviceQuantityField = value;
        }
    } 

        #region Members

        public serviceType Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }

            serviceType newObject = new serviceType();
            XmlNode xmlNode_serviceTypeId = xmlDoc.SelectSingleNode(rootNodePath + "/serviceTypeId", namespaceManager);
            XmlNode xmlNode_serviceDesc = xmlDoc.SelectSingleNode(rootNodePath + "/serviceDesc", namespaceManager);
            XmlNode xmlNode_serviceName = xmlDoc.SelectSingleNode(rootNodePath + "/serviceName", namespaceManager);
            XmlNode xmlNode_serviceQuantity = xmlDoc.SelectSingleNode(rootNodePath + "/serviceQuantity", namespaceManager);
            
            if (xmlNode_serviceTypeId != null) {
                newObject.serviceTypeId = xmlNode_serviceTypeId.InnerText;
            }
            if (xmlNode_serviceDesc != null) {
                newObject.serviceDesc = xmlNode_serviceDesc.InnerText;
            }
            if (xmlNode_serviceName != null) {
                newObject.serviceName = xmlNode_serviceName.InnerText;
            }
            if (xmlNode_serviceQuantity != null) {
                newObject.serviceQuantity = xmlNode_serviceQuantity.InnerText;
            }
            return newObject;
        }
        #endregion
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class packageCharacteristics {
    
    private measurement heightField;
    
    private measurement widthField;
    
    private measurement lengthField;
    
    private measurement netWeightField;
    
    private measurement grossWeightField;
    
    /// <remarks/>
    public measurement height {
        get {
            return this.heightField;
        }
        set {
            this.heightField = value;
        }
    }
    
    /// <remarks/>
    public measurement width {
        get {
            return this.widthField;
        }
        set {
            this.widthField = value;
        }
    }
    
    /// <remarks/>
    public measurement length {
        get {
            return this.lengthField;
        }
        set {
            this.lengthField = value;
        }
    }
    
    /// <remarks/>
    public measurement netWeight {
        get {
            return this.netWeightField;
        }
        set {
            this.netWeightField = value;
        }
    }
    
    /// <remarks/>
    public measurement grossWeight {
        get {
            return this.grossWeightField;
        }
        set {
            this.grossWeightField = value;
        }
    }

        #region Members

        public packageCharacteristics Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }

            packageCharacteristics newObject = new packageCharacteristics();
            XmlNode xmlNode_Height = xmlDoc.SelectSingleNode(rootNodePath + "/height", namespaceManager);
            XmlNode xmlNode_Width = xmlDoc.SelectSingleNode(rootNodePath + "/width", namespaceManager);
            XmlNode xmlNode_Length = xmlDoc.SelectSingleNode(rootNodePath + "/length", namespaceManager);
            XmlNode xmlNode_NetWeight = xmlDoc.SelectSingleNode(rootNodePath + "/netWeight", namespaceManager);
            XmlNode xmlNode_GrossWeight = xmlDoc.SelectSingleNode(rootNodePath + "/grossWeight", namespaceManager);
            
            if (xmlNode_Height != null) {
                newObject.height = new measurement().Deserialize(xmlNode_Height.OuterXml, namespaceManager, ensUtil);
            }
            if (xmlNode_Width != null) {
                newObject.width = new measurement().Deserialize(xmlNode_Width.OuterXml, namespaceManager, ensUtil);
            }
            if (xmlNode_Length != null) {
                newObject.length = new measurement().Deserialize(xmlNode_Length.OuterXml, namespaceManager, ensUtil);
            }
            if (xmlNode_NetWeight != null) {
                newObject.netWeight = new measurement().Deserialize(xmlNode_NetWeight.OuterXml, namespaceManager, ensUtil);
            }
            if (xmlNode_GrossWeight != null) {
                newObject.grossWeight = new measurement().Deserialize(xmlNode_GrossWeight.OuterXml, namespaceManager, ensUtil);
            }
            return newObject;
        }
        #endregion
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class measurement {
    
    private measurementValue valueField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute()]
    public measurementValue Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }

        #region Members
        public measurement Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }

            measurement newObject = new measurement();
            XmlNode xmlNode_Value = xmlDoc.SelectSingleNode(rootNodePath + "/Value", namespaceManager);
            
            if (xmlNode_Value != null) {
                newObject.valueField = new measurementValue();
                newObject.valueField.Value = xmlNode_Value.InnerText;
                newObject.valueField.UOM = ensUtil.GetUnitOfMeasureFromString(xmlNode_Value.Attributes["UOM"].Value);
            }            
            return newObject;
        }
        #endregion
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class transportMeasurements {
    
    private measurement transportVehicleLengthField;
    
    private measurement transportVehicleWidthField;
    
    private measurement transportVehicleHeightField;
    
    private measurement transportVehicleWeightField;
    
    /// <remarks/>
    public measurement TransportVehicleLength {
        get {
            return this.transportVehicleLengthField;
        }
        set {
            this.transportVehicleLengthField = value;
        }
    }
    
    /// <remarks/>
    public measurement TransportVehicleWidth {
        get {
            return this.transportVehicleWidthField;
        }
        set {
            this.transportVehicleWidthField = value;
        }
    }
    
    /// <remarks/>
    public measurement TransportVehicleHeight {
        get {
            return this.transportVehicleHeightField;
        }
        set {
            this.transportVehicleHeightField = value;
        }
    }
    
    /// <remarks/>
    public measurement TransportVehicleWeight {
        get {
            return this.transportVehicleWeightField;
        }
        set {
            this.transportVehicleWeightField = value;
        }
    } 


        public transportMeasurements Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }

            transportMeasurements newObject = new transportMeasurements();
            XmlNode xmlNode_TransportVehicleLength = xmlDoc.SelectSingleNode(rootNodePath + "/TransportVehicleLength", namespaceManager);
            XmlNode xmlNode_TransportVehicleWidth = xmlDoc.SelectSingleNode(rootNodePath + "/TransportVehicleWidth", namespaceManager);
            XmlNode xmlNode_TransportVehicleHeight = xmlDoc.SelectSingleNode(rootNodePath + "/TransportVehicleHeight", namespaceManager);
            XmlNode xmlNode_TransportVehicleWeight = xmlDoc.SelectSingleNode(rootNodePath + "/TransportVehicleWeight", namespaceManager);
            
            if (xmlNode_TransportVehicleLength != null) {
                newObject.TransportVehicleLength = new measurement().Deserialize(xmlNode_TransportVehicleLength.OuterXml, namespaceManager, ensUtil);
            }
            if (xmlNode_TransportVehicleWidth != null) {
                newObject.TransportVehicleWidth = new measurement().Deserialize(xmlNode_TransportVehicleWidth.OuterXml, namespaceManager, ensUtil);
            }
            if (xmlNode_TransportVehicleHeight != null) {
                newObject.TransportVehicleHeight = new measurement().Deserialize(xmlNode_TransportVehicleHeight.OuterXml, namespaceManager, ensUtil);
            }
            if (xmlNode_TransportVehicleWeight != null) {
                newObject.TransportVehicleWeight = new measurement().Deserialize(xmlNode_TransportVehicleWeight.OuterXml, namespaceManager, ensUtil);
            }
            return newObject;            
        }
}
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class transportCharacteristics {
    
    private string transportCodeField;
    
    private transportMeasurements transportMeasurementsField;
    
    private string transportCountField;
    
    private string[] transportIdentifierField;
    
    private string transportTextField;
    
    private transportType transportTypeField;
    
    private bool transportTypeFieldSpecified;
    
    /// <remarks/>
    public string TransportCode {
        get {
            return this.transportCodeField;
        }
        set {
            this.transportCodeField = value;
        }
    }
    
    /// <remarks/>
    public transportMeasurements TransportMeasurements {
        get {
            return this.transportMeasurementsField;
        }
        set {
            this.transportMeasurementsField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string TransportCount {
        get {
            return this.transportCountField;
        }
        set {
            this.transportCountField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("TransportIdentifier")]
    public string[] TransportIdentifier {
        get {
            return this.transportIdentifierField;
        }
        set {
            this.transportIdentifierField = value;
        }
    }
    
    /// <remarks/>
    public string TransportText {
        get {
            return this.transportTextField;
        }
        set {
            this.transportTextField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public transportType TransportType {
        get {
            return this.transportTypeField;
        }
        set {
            this.transportTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TransportTypeSpecified {
        get {
            return this.transportTypeFieldSpecified;
        }
        set {
            this.transportTypeFieldSpecified = value;
        }
    }


        public transportCharacteristics Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil) {
            XmlDocument xmlDoc = null;
            string rootNodePath = "/";
            try {
                xmlDoc = ensUtil.GetXmlDocument(xml);
                rootNodePath = "/" + xmlDoc.DocumentElement.Name;
            }
            catch (Exception) {
                throw;
            }

            transportCharacteristics newObject = new transportCharacteristics();
			XmlNode xmlNode_TransportCode = xmlDoc.SelectSingleNode(rootNodePath + "/TransportCode", namespaceManager);
			XmlNode xmlNode_TransportMeasurements = xmlDoc.SelectSingleNode(rootNodePath + "/TransportMeasurements", namespaceManager);
			XmlNode xmlNode_TransportCount = xmlDoc.SelectSingleNode(rootNodePath + "/TransportCount", namespaceManager);
			XmlNodeList xmlNodeList_TransportIdentifier = xmlDoc.SelectNodes(rootNodePath + "/TransportIdentifier", namespaceManager);
			XmlNode xmlNode_TransportText = xmlDoc.SelectSingleNode(rootNodePath + "/TransportText", namespaceManager);
			XmlNode xmlNode_TransportType = xmlDoc.SelectSingleNode(rootNodePath + "/TransportType", namespaceManager);
            
			if (xmlNode_TransportCode != null) {
				newObject.TransportCode = xmlNode_TransportCode.InnerText;
			}
			if (xmlNode_TransportMeasurements != null) {
				newObject.TransportMeasurements = new transportMeasurements().Deserialize(xmlNode_TransportMeasurements.OuterXml, namespaceManager, ensUtil);
			}
			if (xmlNode_TransportCount != null) {
				newObject.TransportCount = xmlNode_TransportCount.InnerText;
			}
			if (xmlNodeList_TransportIdentifier != null && xmlNodeList_TransportIdentifier.Count > 0) {
				newObject.TransportIdentifier = new string[xmlNodeList_TransportIdentifier.Count];
				for (int i = 0; i < xmlNodeList_TransportIdentifier.Count; i++) {
					newObject.TransportIdentifier[i] = xmlNodeList_TransportIdentifier[i].InnerText;
				}
			}
			if (xmlNode_TransportText != null) {
				newObject.TransportText = xmlNode_TransportText.InnerText;
			}
			if (xmlNode_TransportType != null) {
				newObject.TransportType = ensUtil.GetTransportTypeFromString(xmlNode_TransportType.InnerText);
				newObject.TransportTypeSpecified = true;
			}
            return newObject;
        }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class packageRefType {
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class document {
    
    private documentType documentTypeField;
    
    private byte[] documentContentField;
    
    private string documentPageField;
    
    private System.DateTime documentDateField;
    
    private bool documentDateFieldSpecified;
    
    /// <remarks/>
    public documentType DocumentType {
        get {
            return this.documentTypeField;
        }
        set {
            this.documentTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
    public byte[] DocumentContent {
        get {
            return this.documentContentField;
        }
        set {
            this.documentContentField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string DocumentPage {
        get {
            return this.documentPageField;
        }
        set {
            this.documentPageField = value;
        }
    }
    
    /// <remarks/>
    public System.DateTime DocumentDate {
        get {
            return this.documentDateField;
        }
        set {
            this.documentDateField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool DocumentDateSpecified {
        get {
            return this.documentDateFieldSpecified;
        }
        set {
            this.documentDateFieldSpecified = value;
        }
    }
}
}
