using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using HybridUploader.DRAVOVIKDocuments;

namespace HybridUploader
{
    /// <summary>
    /// Fills a ComboBox with a company's document types from the document-types service.
    /// </summary>
    public class DocumentTypes
    {
        public void BindComboBoxWithDocumentTypes(int companyID, ComboBox comboBox, BulkOperation model)
        {
            Bind(companyID, comboBox, () => model.BulkDocumentTypeID);
        }

        public void BindComboBoxWithDocumentTypes(int companyID, ComboBox comboBox, FileToUpload model)
        {
            Bind(companyID, comboBox, () => model.FileDocumentTypeID);
        }

        /// <summary>
        /// The answer comes back on the UI thread. The model's current type is selected, else the
        /// first, so that the MouseEnter tooltips always find a selection; the selection change
        /// hands the type to the model.
        /// </summary>
        private void Bind(int companyID, ComboBox comboBox, Func<string> currentDocumentTypeID)
        {
            DocumentTypesServiceSoapClient client = new DocumentTypesServiceSoapClient();

            client.GetDocumentTypesCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message);
                    return;
                }

                // The service answers <DocumentTypes><DocumentType DocTypeID="1" DocType="Images" />...</DocumentTypes>
                List<DocumentType> types = XElement.Parse(e.Result).Elements("DocumentType")
                    .Select(t => new DocumentType { DocTypeID = (int)t.Attribute("DocTypeID"), DocType = (string)t.Attribute("DocType") })
                    .ToList();

                comboBox.ItemsSource = types;
                comboBox.SelectedItem = types.FirstOrDefault(t => t.DocTypeID.ToString() == currentDocumentTypeID()) ?? types.FirstOrDefault();
            };

            client.GetDocumentTypesAsync(companyID);
        }
    }
}
