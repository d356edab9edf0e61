/*
 * Wraps one local file as the model for one upload row. The constructor captures the file's
 * extension and a size label once, and the rest is state that other code sets as the file moves
 * through statuses and progress. The status, the two progress percentages and the two enable flags
 * raise PropertyChanged, each time posted through the dispatcher given at construction, so
 * listeners run on that thread after the setter has returned. Two instances count as equal when
 * their file names match.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;

namespace HybridUploader
{
    public class FileToUpload : INotifyPropertyChanged
    {


        public event PropertyChangedEventHandler PropertyChanged;
        Dispatcher dsp;

        /// <summary>
        /// The null check and the raise both run later, inside the queued delegate, so a handler
        /// that reads the property sees its value at dispatch time, which may already differ from
        /// the value just set.
        /// </summary>
        private void NotifyFilePropertyChanged(String property)
        {
            dsp.BeginInvoke(() =>
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            });
        }

        private FileInfo file;

        /// <summary>
        /// file must be assigned first, because both the extension and GetFileSize read it; dsp
        /// must be non-null before any notifying setter is used.
        /// </summary>
        public FileToUpload(FileInfo file, Dispatcher dsp)
        {
            this.file = file;
            this.fileExtension = this.file.Extension;
            this.dsp = dsp;
            this.fileSize = GetFileSize();
        }

        public FileInfo File
        {
            get { return file; }
            private set { file = value; }
        }

        string fileExtension;
        public string FileExtension
        {
            get { return fileExtension; }
            set { fileExtension = value;}
        }

        Status fileStatus = Status.Pending;
        public Status FileStatus
        {
            get { return fileStatus; }
            set { fileStatus = value; NotifyFilePropertyChanged("FileStatus"); }
        }

        bool isSingleDescriptionEnabled = true;
        public bool IsSingleDescriptionEnabled
        {
            get { return isSingleDescriptionEnabled; }
            set { isSingleDescriptionEnabled = value; NotifyFilePropertyChanged("IsSingleDescriptionEnabled"); }
        }

        bool isSingleDocumentTypeEnabled = true;
        public bool IsSingleDocumentTypeEnabled
        {
            get { return isSingleDocumentTypeEnabled; }
            set { isSingleDocumentTypeEnabled = value; NotifyFilePropertyChanged("IsSingleDocumentTypeEnabled"); }
        }

        int fileUploadPercentage = 0;
        public int FileUploadPercentage
        {
            get { return fileUploadPercentage; }
            set { fileUploadPercentage = value; NotifyFilePropertyChanged("FileUploadPercentage"); }
        }
        
        /// <summary>
        /// Description and the two document type fields below change without a notification, so
        /// bound views are not told when they are updated.
        /// </summary>
        string fileDescription = String.Empty;
        public string FileDescription
        {
            get { return fileDescription; }
            set { fileDescription = value;}
        }

        /// <summary>
        /// Filled from the chosen DocumentType in UploaderRows, with its ID converted to a string.
        /// </summary>
        string fileDocumentTypeID = string.Empty;
        public string FileDocumentTypeID
        {
            get { return fileDocumentTypeID; }
            set { fileDocumentTypeID = value;}
        }

        string fileDocumentType = String.Empty;
        public string FileDocumentType
        {
            get { return fileDocumentType; }
            set { fileDocumentType = value;}
        }

        int fileUploadResizingPercentage = 0;
        public int FileUploadResizingPercentage
        {
            get { return fileUploadResizingPercentage; }
            set { fileUploadResizingPercentage = value; NotifyFilePropertyChanged("FileUploadResizingPercentage"); }
        }

        string fileGUID = string.Empty;
        public string FileGUID
        {
            get { return fileGUID; }
            set { fileGUID = value; }
        }

        string fileSize;
        public string FileSize
        {
            get { return fileSize; }
            private set { fileSize = value; }
        }


        #region Object Override Methods

        /// <summary>
        /// Comparison is by Name only, so files with the same name in different folders count as
        /// the same upload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            else
            {
                FileToUpload ftu = (FileToUpload)obj;
                return this.File.Name == ftu.File.Name;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
        #region Helper Methods

        /// <summary>
        /// Picks the largest unit the length reaches and shifts right, which truncates: 5,767,168
        /// bytes is at least 0x100000, shifts by 20 to 5 and gives "5Mb", though the exact value is
        /// 5.5.
        /// </summary>
        private string GetFileSize()
        {
            string size = string.Empty;
            if (File.Length >= 0x40000000) //File size >= 1 GB
            {
                size = string.Format("{0}Gb", File.Length >> 30);
            }
            else if (File.Length >= 0x100000) //File size >= 1 MB
            {
                size = string.Format("{0}Mb", File.Length >> 20);
            }
            else if (File.Length >= 0x400) //File size >= 1 KB
            {
                size = string.Format("{0}Kb", File.Length >> 10);
            }
            return size;
        }

        #endregion

    }
}
