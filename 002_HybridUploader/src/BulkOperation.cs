/*
 * Holds the settings for a bulk edit as plain get/set pairs: two flags, plus a document type ID, a
 * type name and a description, all strings. No setter validates its value or raises a change
 * event, so a bound view will not refresh by itself when these change.
 */
namespace HybridUploader
{
    public class BulkOperation
    {
        bool isChkBulkCategoryChecked;
        public bool IsChkBulkCategoryChecked
        {
            get { return isChkBulkCategoryChecked; }
            set { isChkBulkCategoryChecked = value; }
        }

        bool isChkBulkDescriptionChecked;
        public bool IsChkBulkDescriptionChecked
        {
            get { return isChkBulkDescriptionChecked; }
            set { isChkBulkDescriptionChecked = value; }
        }

        /// <summary>
        /// The ID is kept as text, the same form FileToUpload stores after a combo box selection.
        /// </summary>
        private string bulkDocumentTypeID;
        public string BulkDocumentTypeID
        {
            get { return bulkDocumentTypeID; }
            set { bulkDocumentTypeID = value;}
        }

        private string bulkDocumentType;
        public string BulkDocumentType
        {
            get { return bulkDocumentType; }
            set { bulkDocumentType = value;}
        }

        private string bulkDescription;
        public string BulkDescription
        {
            get { return bulkDescription; }
            set { bulkDescription = value;}
        }
    }
}
