namespace HybridUploader
{
    /// <summary>
    /// A document type of a company, as the document-types service lists it. The ComboBoxes
    /// display DocType.
    /// </summary>
    public class DocumentType
    {
        private int docTypeID;
        public int DocTypeID
        {
            get { return docTypeID; }
            set { docTypeID = value; }
        }

        private string docType;
        public string DocType
        {
            get { return docType; }
            set { docType = value; }
        }
    }
}
