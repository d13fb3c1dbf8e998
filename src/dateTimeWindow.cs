using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class dateTimeWindow
    {

        private System.DateTime estimateField;

        private dateTimeRange windowField;

        public System.DateTime Estimate
        {
            get
            {
                return this.estimateField;
            }
            set
            {
                this.estimateField = value;
            }
        }

        public dateTimeRange Window
        {
            get
            {
                return this.windowField;
            }
            set
            {
                this.windowField = value;
            }
        }

        #region "Methods"

        public dateTimeWindow Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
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

            dateTimeWindow newDateTimeWindow = new dateTimeWindow();

            XmlNode estimateNode = doc.SelectSingleNode(basePath + "/Estimate", namespaceManager);
            XmlNode windowNode = doc.SelectSingleNode(basePath + "/Window", namespaceManager);

            if (estimateNode != null)
            {
                var bias = int.Parse(new DataAccess().DEPRECATED_FetchGenericRecordsetSP("spGetTZBias", null, ADODB.LockTypeEnum.adLockBatchOptimistic).Fields["TZBias"].Value.ToString());
                newDateTimeWindow.Estimate = DateTime.Parse(estimateNode.InnerText).ToUniversalTime().AddMinutes(bias);
            }

            if (windowNode != null)
            {
                newDateTimeWindow.Window = new dateTimeRange().Deserialize(windowNode.OuterXml, namespaceManager, ensUtil);
            }

            return newDateTimeWindow;
        }

        #endregion
    }
}
