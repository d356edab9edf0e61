using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Threading;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using ImageTools.Filtering;
using ImageTools;
using ImageTools.IO.Bmp;
using ImageTools.IO.Gif;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Png;
using System.IO;
using System.Windows.Interop;
using ImageTools.IO;

namespace HybridUploader
{
    public partial class Uploader : UserControl
    {

        /// <summary>
        /// The list is static, so every Uploader on the page shares it and the latest constructor
        /// replaces it.
        /// </summary>
        public static ObservableCollection<FileToUpload> Files;
        private byte[] CurrentFileBytes = null;
        private FileToUpload CurrentFileToUpload = null;
        private Int64 OffSet = 0;
        private Int64 NextChunkSize = 0;
        private string UploadCategory = string.Empty;
        private string UploadCategoryID = string.Empty;
        private string ASHXPath = string.Empty;
        private int CurrentFileChunks = 0;
        private bool IsProcessing = false;
        /// <summary>
        /// BOpt holds the bulk description and document type along with their checkbox states.
        /// UploadChunkBytes reads it for every chunk.
        /// </summary>
        private BulkOperation BOpt = null;

        public Uploader()
        {

            Files = new ObservableCollection<FileToUpload>();
            BOpt = new BulkOperation();

            // ExtendedImage reads only the formats whose decoders are registered.
            Decoders.AddDecoder<BmpDecoder>();
            Decoders.AddDecoder<GifDecoder>();
            Decoders.AddDecoder<JpegDecoder>();
            Decoders.AddDecoder<PngDecoder>();

            SilverlightHost host = new SilverlightHost();

            // The indexer throws if one of these init parameters is missing from the host page, so
            // all three are required.
            UploadCategory = host.InitParams["UploadCategory"];
            UploadCategoryID = host.InitParams["UploadCategoryID"];
            ASHXPath = host.InitParams["ASHXPath"];

            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Uploader_Loaded);

        }

        void Uploader_Loaded(object sender, RoutedEventArgs e)
        {

            //Set the ItemsControl data source
            ListOfFiles.ItemsSource = Files;

            //Set the DataSource for the bulk options
            TxtBulkDescription.DataContext = BOpt;

        }

        #region Controls Events

        private void BtnAddFile_Click(object sender, RoutedEventArgs e)
        {

            if (IsProcessing != true)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Multiselect = true;
                openFileDialog.Filter = string.Format("All Allowed Formats ({0})|{0}|Document Files ({1})|{1}|Image Files ({2})|{2}", "*.pdf;*.doc;*.docx;*.xls;*.xlsx;*.txt;*.dwg;*.jpg;*.jpeg;*.png;*.bmp;*.gif;", "*.pdf;*.doc;*.docx;*.xls;*.xlsx;*.txt;*.dwg;", "*.jpg;*.jpeg;*.png;*.bmp;*.gif;");

                if (openFileDialog.ShowDialog() == true)
                {
                    foreach (FileInfo file in openFileDialog.Files)
                    {

                        FileToUpload fileInfo = new FileToUpload(file, Dispatcher);

                        // Contains relies on FileToUpload equality, which the message says is by
                        // file name. A file with a name already in the list is rejected.
                        if (!Files.Contains(fileInfo))
                        {

                            // New files follow the bulk checkboxes, so a file added while a bulk
                            // box is ticked starts with its own field disabled.
                            fileInfo.IsSingleDescriptionEnabled = (ChkBulkDescription.IsChecked == true) ? false : true;
                            fileInfo.IsSingleDocumentTypeEnabled = (ChkBulkCategory.IsChecked == true) ? false : true;

                            Files.Add(fileInfo);
                        }
                        else
                        {
                            MessageBox.Show("There is already a file with the same name.");
                        }
                    }
                }
            }

        }

        private void BtnUploadFile_Click(object sender, RoutedEventArgs e)
        {

            if (IsProcessing != true)
            {
                if (Files.Count > 0)
                {
                    Int64 totalUploadSize = GetUploadLenght();
                    // The warning threshold is 10,485,760 bytes, which is 10 MB. It measures the
                    // sizes on disk, before any resizing.
                    if (totalUploadSize > 0)
                    {
                        if (totalUploadSize < 10485760) //10Mb
                        {
                            MessageBox.Show("Your files are going to be uploaded. Please don't close this window until the process is done.");
                        }
                        else
                        {
                            MessageBox.Show("You are about to upload more than 10Mb. Please be aware that it is going to take a considerable amount of time in order to finish. Please don't close this window until the process is done.");
                        }

                    }

                    // Upload starts even when the total is 0 bytes. Only the warning is skipped.
                    StartUploadingFile();
                }
                else
                {
                    MessageBox.Show("You haven't selected any file(s) to upload");
                }
            }

        }

        private void BtnClearFile_Click(object sender, RoutedEventArgs e)
        {

            if (IsProcessing != true)
            {

                Files.Clear();
            }
        }

        /// <summary>
        /// Disable the single controls in the grid so its not possible to update it manually (Description, Category/Document Type)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = sender as CheckBox;

            // Both bulk checkboxes share this handler, and the switch relies on the x:Name values
            // in Uploader.xaml, so renaming a checkbox breaks it silently.
            switch (chkBox.Name)
            {
                case "ChkBulkDescription":
                    BOpt.IsChkBulkDescriptionChecked = true;
                    TxtBulkDescription.IsEnabled = true;
                    DisableSingleControls(chkBox.Name);
                    break;
                case "ChkBulkCategory":
                    BOpt.IsChkBulkCategoryChecked = true;
                    CmbBulkCategory.IsEnabled = true;
                    DisableSingleControls(chkBox.Name);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Enable the single controls in the grid so its possible to update it manually (Description, Category/Document Type)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = sender as CheckBox;

            switch (chkBox.Name)
            {
                case "ChkBulkDescription":
                    BOpt.IsChkBulkDescriptionChecked = false;
                    TxtBulkDescription.IsEnabled = false;
                    EnableSingleControls(chkBox.Name);
                    break;
                case "ChkBulkCategory":
                    BOpt.IsChkBulkCategoryChecked = false;
                    CmbBulkCategory.IsEnabled = false;
                    EnableSingleControls(chkBox.Name);
                    break;
                default:
                    break;
            }
        }

        #endregion

        private void CmbBulkCategory_Loaded(object sender, RoutedEventArgs e)
        {
            DocumentTypes docTypes = new DocumentTypes();
            // The list holds the document types of company 9, and BOpt is passed along so the
            // binder can select the bulk document type.
            docTypes.BindComboBoxWithDocumentTypes(9, CmbBulkCategory, BOpt);
        }

        private void CmbBulkCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems can be empty when the selection is cleared, and then indexing it throws
            // before the null check below runs.
            DocumentType currentDocumentType = e.AddedItems[0] as DocumentType;

            if (currentDocumentType != null)
            {
                BOpt.BulkDocumentTypeID = currentDocumentType.DocTypeID.ToString();
                BOpt.BulkDocumentType = currentDocumentType.DocType;
            }
        }

        private void CmbBulkCategory_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ComboBox cmbCategory = sender as ComboBox;

            DocumentType cat = cmbCategory.SelectedItem as DocumentType;

            // With no selected item there is no document type to show, so the tool tip is cleared.
            string docType = (cat != null) ? cat.DocType : null;

            ToolTipService.SetToolTip(cmbCategory, docType);
        }

        /// <summary>
        /// Get the first item on the list and validate if its pending to be upload,
        /// if it is needs to be resized then the current method will call the next one that handle the resizing process
        /// otherwise it will upload the file
        /// </summary>
        private void StartUploadingFile()
        {
            // PendingFiles returns the first file still Pending in list order, so files upload one
            // at a time in the order they were added. Completed files are skipped on later clicks.
            CurrentFileToUpload = PendingFiles();

            if (CurrentFileToUpload != null)
            {

                IsProcessing = true;

                // The bar starts at 5 so the file shows activity before its first chunk is sent.
                CurrentFileToUpload.FileUploadPercentage = 5; //Default value to show some progress

                Regex NeedToResize = new Regex(@".png|.jpg|.jpeg|.gif|.bmp");

                OffSet = 0;

                // Matching is done on the lowered extension so ".JPG" is treated as an image. The
                // pattern is not anchored and its dots match any character, so any extension
                // containing one of these letter runs goes down the resize path.
                if (NeedToResize.IsMatch(CurrentFileToUpload.FileExtension.ToLower()))
                {
                    // The extension is changed before resizing because the resized bytes are PNG.
                    // The changed value is the one sent to the server as UploadFileExtension.
                    CurrentFileToUpload.FileExtension = ".png"; //Image Resize always save the file to PNG format
                    CurrentFileToUpload.FileStatus = Status.Resizing;
                    ProcessImageToResize(); //Call the image resize method
                }
                else
                {
                    // If the file is gone from disk the chain stops with a message, and the
                    // buttons work again.
                    if (CurrentFileToUpload.File.Exists)
                    {
                        //load the file in stream
                        Stream fileStream = CurrentFileToUpload.File.OpenRead();

                        CurrentFileBytes = GetStreamBytes(fileStream);
                        fileStream.Close();

                        CurrentFileToUpload.FileStatus = Status.Uploading;

                        // The chunk count is the file length divided by 2,097,152 with the
                        // fraction dropped, so it counts only full chunks and is used only for the
                        // progress bar.
                        CurrentFileChunks = (int)(CurrentFileToUpload.File.Length / 2097152);

                        UploadChunkBytes();

                    }
                    else
                    {
                        IsProcessing = false;
                        MessageBoxSafeThread("The file " + CurrentFileToUpload.File.Name + " can't be found.", false);
                    }
                }
            }
            else
            {
                // This branch is reached both after the last file and when Upload is clicked with
                // every file already Complete, so the success message shows in both cases.
                IsProcessing = false;
                MessageBoxSafeThread("All the file(s) have been uploaded succesfully", true);
            }
        }

        /// <summary>
        /// This method search for the first file in the observable collection that its still pending for uploaded.
        /// This way the uploading process can be handled in a controlled way
        /// </summary>
        /// <returns>FileToUpload</returns>
        private FileToUpload PendingFiles()
        {
            foreach (FileToUpload file in Files)
            {
                if (file.FileStatus == Status.Pending)
                {
                    return file;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the total of bytes of the files that are going to be uploaded
        /// </summary>
        /// <returns>Int64</returns>
        private Int64 GetUploadLenght()
        {
            Int64 totalLength = 0;

            foreach (var file in Files)
            {
                totalLength = totalLength + file.File.Length;
            }

            return totalLength;
        }

        /// <summary>
        /// This method will resize the current image file in memory before continue into the uploading process
        /// </summary>
        private void ProcessImageToResize()
        {
            //Check if the file still exist on the disk, this prevent the can't find file error
            //when the user changes the files physical folder
            if (CurrentFileToUpload.File.Exists)
            {


                try
                {
                    FileStream fileToResizeStream = CurrentFileToUpload.File.OpenRead();

                    CurrentFileToUpload.FileUploadResizingPercentage = 10;

                    //Make sure the current file to upload is not null before continue with the process
                    if (fileToResizeStream != null)
                    {
                        ExtendedImage fileToResize = new ExtendedImage();
                        fileToResize.LoadingCompleted += new EventHandler(ImageResized_Loaded);
                        fileToResize.LoadingFailed += new EventHandler<UnhandledExceptionEventArgs>(ImageResized_Failed);

                        CurrentFileToUpload.FileUploadResizingPercentage = 35;

                        fileToResize.SetSource(fileToResizeStream);
                    }

                }
                catch (UnauthorizedAccessException UnAut)
                {
                    // Each failure while opening the image clears IsProcessing, so the buttons
                    // work again after the message, which is shown on the UI thread.
                    IsProcessing = false;
                    MessageBoxSafeThread(UnAut.Message, false);
                }
                catch (DirectoryNotFoundException DirNotFound)
                {
                    IsProcessing = false;
                    MessageBoxSafeThread(DirNotFound.Message, false);
                }
                catch (IOException IOx)
                {
                    IsProcessing = false;
                    MessageBoxSafeThread(IOx.Message, false);
                }
                catch (ImageFormatException ImgFormatExc)
                {
                    IsProcessing = false;
                    MessageBoxSafeThread(ImgFormatExc.Message, false);
                }
                catch (NotSupportedException NotSuppExc)
                {
                    IsProcessing = false;
                    MessageBoxSafeThread(NotSuppExc.Message, false);
                }
            }
            else
            {
                IsProcessing = false;
                MessageBoxSafeThread("The file " + CurrentFileToUpload.File.Name + " can't be found.", false);
            }
        }

        /// <summary>
        /// When the image has been resized into the memory we get the bytes from the stream and once that's done
        /// we proceed with the uploading process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageResized_Loaded(object sender, EventArgs e)
        {
            ExtendedImage img = (ExtendedImage)sender;
            Stream outputImageStream = null;

            // Animated images are not resized. The prompt is shown through the Dispatcher because
            // this handler can run off the UI thread.
            if (img.IsAnimated)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxResult result = MessageBox.Show("The file " + CurrentFileToUpload.File.Name + " is an animated file and it is not supported by the application. Click on OK to erase this file from the list of files and continue uploading?", string.Empty, MessageBoxButton.OKCancel);

                    if (result == MessageBoxResult.OK)
                    {
                        // Removing the file drops it from PendingFiles, so the chain moves on to
                        // the next Pending file. If the user cancels, the file goes back to
                        // Pending and the chain stops until Upload is clicked again.
                        Files.Remove(CurrentFileToUpload); //Stop using the file so the application stop taking it into account.
                        StartUploadingFile(); //Go to the next file in the list
                    }
                    else
                    {
                        CurrentFileToUpload.FileStatus = Status.Pending; //Start over and try to upload again
                        IsProcessing = false;
                    }
                });

            }
            else
            {
                // The longer side is scaled down to 100 pixels and the other side keeps the ratio.
                // Example: 400 by 800 gives a height of 100 and a width of 50. Images whose longer
                // side is 100 or less are sent at their own size.
                if (img.PixelHeight > img.PixelWidth)
                {
                    if (img.PixelHeight > 100)
                    {
                        // GetNewSize gives at least 1, so a very narrow image is 1 pixel wide.
                        // Example: 1 by 300 gives 1.
                        int proportionalWidth = GetNewSize(img.PixelHeight, 100, img.PixelWidth);

                        //verify size just to be sure
                        if (img.PixelWidth < proportionalWidth)
                        {
                            proportionalWidth = img.PixelWidth;
                        }

                        ExtendedImage resizedImg = ExtendedImage.Resize(img, proportionalWidth, 100, new NearestNeighborResizer());

                        if (resizedImg != null)
                        {
                            outputImageStream = resizedImg.ToStream();

                            //Update the %
                            CurrentFileToUpload.FileUploadResizingPercentage = 65;

                            CurrentFileBytes = GetStreamBytes(outputImageStream);

                            CurrentFileToUpload.FileUploadResizingPercentage = 100;

                            CurrentFileToUpload.FileStatus = Status.Uploading;

                            // The count uses the length of the original file on disk, not the
                            // resized bytes being sent, so it only drives the progress bar and
                            // does not limit what is uploaded.
                            CurrentFileChunks = (int)(CurrentFileToUpload.File.Length / 2097152);

                            UploadChunkBytes();
                        }

                    }
                    else
                    {
                        if (img != null)
                        {
                            outputImageStream = img.ToStream();

                            CurrentFileToUpload.FileUploadResizingPercentage = 50;

                            CurrentFileBytes = GetStreamBytes(outputImageStream);

                            CurrentFileToUpload.FileUploadResizingPercentage = 100;

                            CurrentFileToUpload.FileStatus = Status.Uploading;

                            CurrentFileChunks = (int)(CurrentFileToUpload.File.Length / 2097152);

                            UploadChunkBytes();
                        }
                    }
                }
                else
                {

                    // Square images fall into this branch because the height test above needs a
                    // strict greater-than.
                    if (img.PixelWidth > 100)
                    {
                        int proportionalHeight = GetNewSize(img.PixelWidth, 100, img.PixelHeight);

                        //verify size just to be sure
                        if (img.PixelHeight < proportionalHeight)
                        {
                            proportionalHeight = img.PixelHeight;
                        }

                        ExtendedImage resizedImg = ExtendedImage.Resize(img, 100, proportionalHeight, new NearestNeighborResizer());

                        if (resizedImg != null)
                        {
                            outputImageStream = resizedImg.ToStream();

                            //Update the %
                            CurrentFileToUpload.FileUploadResizingPercentage = 65;

                            CurrentFileBytes = GetStreamBytes(outputImageStream);

                            CurrentFileToUpload.FileUploadResizingPercentage = 100;

                            CurrentFileToUpload.FileStatus = Status.Uploading;

                            CurrentFileChunks = (int)(CurrentFileToUpload.File.Length / 2097152);

                            UploadChunkBytes();
                        }

                    }
                    else
                    {
                        if (img != null)
                        {
                            outputImageStream = img.ToStream();

                            CurrentFileToUpload.FileUploadResizingPercentage = 50;

                            CurrentFileBytes = GetStreamBytes(outputImageStream);

                            CurrentFileToUpload.FileUploadResizingPercentage = 100;

                            CurrentFileToUpload.FileStatus = Status.Uploading;

                            CurrentFileChunks = (int)(CurrentFileToUpload.File.Length / 2097152);

                            UploadChunkBytes();
                        }
                    }

                }
            }
        }

        /// <summary>
        /// This method process the error for when the image failed at the moment of load it.
        /// This can be caused due to a unsupported file format or the image is corrupt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageResized_Failed(object sender, UnhandledExceptionEventArgs e)
        {
            // IsProcessing is cleared, so Add, Upload and Clear work again after the message.
            IsProcessing = false;
            MessageBoxSafeThread("There was an error loading the FileStream into a ExtendedImage", false);
        }

        /// <summary>
        /// Converts the file stream to a array of bytes because the chunk uploading process need the file in this format
        /// by reading into a buffer so we save the bytes one by one. the buffer is at a size of 4096 bytes by default.
        /// </summary>
        /// <param name="fileStream">FileStream</param>
        /// <returns>Byte Array</returns>
        public byte[] GetStreamBytes(Stream fileStream)
        {
            // Reads in 4096-byte pieces until Read returns 0, so the whole stream ends up in
            // memory. An empty stream returns an empty array.
            byte[] buffer = new byte[4096];

            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }

        }

        /// <summary>
        /// This method return the right new size for the image that is going to resized.
        /// This proportionally calculate the new sizes.
        /// </summary>
        /// <param name="currentSize">Current size of the image, example image height</param>
        /// <param name="newSize">New size for the image, example 100</param>
        /// <param name="sizeToModify">Size to modify with the new proportional size, example current image width</param>
        /// <returns>Integer</returns>
        private int GetNewSize(int currentSize, int newSize, int sizeToModify)
        {
            // The ratio is the current size over the target, and the other side is divided by it,
            // truncating toward zero but never below 1. Example: currentSize 800, newSize 100,
            // sizeToModify 400 gives 800 / 100 = 8 and 400 / 8 = 50.
            double ratio = (double)currentSize / newSize;
            double result = sizeToModify / ratio;
            int proportionalSize = Math.Max((int)result, 1);
            return proportionalSize;
        }

        private void MessageBoxSafeThread(string message, bool wait)
        {
            if (wait)
            {
                // Waiting makes the calling thread sleep for one second. When it is called from
                // StartUploadingFile on the UI thread after the last file, the UI is blocked for
                // that second.
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }

            // MessageBox.Show must run on the UI thread, and the upload callbacks run on other
            // threads, so the message is queued through the Dispatcher.
            Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(message);
            });

        }

        /// <summary>
        /// Upload the file by chunk, this method will get the bytes of each chunks and send it to the server
        /// in format of a simple stream so the client is able to basically build up the file stream per chunk.
        /// </summary>
        private void UploadChunkBytes()
        {
            if (CurrentFileBytes != null)
            {
                StringBuilder uploadURLFormat = new StringBuilder();

                // NextChunkSize is the end offset of the chunk about to be sent, not a size.
                // GetChunkBytes and the last-chunk test both compare it with the byte count, so it
                // must be set before the request starts.
                NextChunkSize = OffSet + 2097152; //chunk of 2Mb each.

                string description = string.Empty;
                string documentTypeID = string.Empty;
                string documentType = string.Empty;

                if (BOpt.IsChkBulkDescriptionChecked == true)
                {
                    // The bulk values take priority when their box is ticked. The values are read
                    // for every chunk, so changing them during an upload changes what later chunks
                    // send.
                    description = BOpt.BulkDescription;
                }
                else
                {
                    description = CurrentFileToUpload.FileDescription;
                }

                if (BOpt.IsChkBulkCategoryChecked == true)
                {
                    documentTypeID = BOpt.BulkDocumentTypeID;
                    documentType = BOpt.BulkDocumentType;
                }
                else
                {
                    documentTypeID = CurrentFileToUpload.FileDocumentTypeID;
                    documentType = CurrentFileToUpload.FileDocumentType;
                }

                // The free-text values are escaped, so '&', '=', '#', '+' or spaces in them reach
                // the server as they are.
                string fileName = Uri.EscapeDataString(CurrentFileToUpload.File.Name);
                description = Uri.EscapeDataString(description ?? string.Empty);
                documentType = Uri.EscapeDataString(documentType ?? string.Empty);

                // A chunk is sent with UploadIsLastChunk empty while more bytes remain past it,
                // and with "LastChunk" when this chunk reaches or passes the end. Example:
                // 5,000,000 bytes gives chunks at offsets 0 and 2,097,152 without the flag and the
                // one at 4,194,304 with it.
                if (NextChunkSize < CurrentFileBytes.Length)
                {
                    uploadURLFormat.AppendFormat("UploadCategory={0}&UploadCategoryID={1}&UploadFileExtension={2}&UploadFileName={3}&UploadFileGUID={4}&UploadFileDescription={5}&UploadFileDocType={6}&UploadFileDocTName={7}&UploadIsLastChunk={8}",
                              UploadCategory, UploadCategoryID, CurrentFileToUpload.FileExtension, fileName, CurrentFileToUpload.FileGUID, description, documentTypeID, documentType, string.Empty);
                }
                else
                {
                    uploadURLFormat.AppendFormat("UploadCategory={0}&UploadCategoryID={1}&UploadFileExtension={2}&UploadFileName={3}&UploadFileGUID={4}&UploadFileDescription={5}&UploadFileDocType={6}&UploadFileDocTName={7}&UploadIsLastChunk={8}",
                              UploadCategory, UploadCategoryID, CurrentFileToUpload.FileExtension, fileName, CurrentFileToUpload.FileGUID, description, documentTypeID, documentType, "LastChunk");
                }

                UriBuilder builder = new UriBuilder(ASHXPath);

                builder.Query = uploadURLFormat.ToString();

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(builder.Uri);

                request.Method = "POST";

                request.BeginGetRequestStream(new AsyncCallback(BeginGetRequestStreamCallBack), request);

                // after param the file info and created the request stream 
                // growth up the number of current chunk uploaded  

                if (CurrentFileChunks > 0)
                {
                    // The bar is set to a fixed share of 100 split by whole chunks rather than
                    // summed. Example: a 5,000,000 byte file gives 2 chunks, so the value stays 50
                    // until the end sets it to 100. A file under 2,097,152 bytes gives 0 chunks
                    // and keeps the starting 5 until completion.
                    CurrentFileToUpload.FileUploadPercentage = 100 / CurrentFileChunks;
                    CurrentFileChunks--;
                }
            }
        }

        #region Uploaders

        private void BeginGetRequestStreamCallBack(IAsyncResult asynchResult)
        {
            HttpWebRequest request = (HttpWebRequest)asynchResult.AsyncState;

            Stream hs = request.EndGetRequestStream(asynchResult);

            // GetChunkBytes advances OffSet as it copies, so this callback is the only place
            // OffSet moves during an upload. BeginGetResponseCallBack relies on that new OffSet to
            // decide whether another chunk is needed.
            byte[] chunck = GetChunkBytes();

            hs.Write(chunck, 0, chunck.Length);

            hs.Flush();

            hs.Close();

            //Start getting the response form the server

            request.BeginGetResponse(new AsyncCallback(BeginGetResponseCallBack), request);
        }

        /// <summary>
        /// This methods cut the big array of bytes in little chunks of 2Mb each
        /// </summary>
        /// <returns>bytes for a chunk</returns>
        private byte[] GetChunkBytes()
        {
            byte[] ReturnBytes = null;
            int BytesToRead = 0;

            //Check if the full file need to be uploaded at once.
            if (2097152 > CurrentFileBytes.Length)
            {
                OffSet = CurrentFileBytes.Length;
                return CurrentFileBytes;
            }
            else
            {
                //Check if the for the last  chunk where the one who have to read are less than 2Mb
                if (NextChunkSize > CurrentFileBytes.Length)
                {
                    BytesToRead = CurrentFileBytes.Length - (int)OffSet;
                    ReturnBytes = new byte[BytesToRead];
                }
                else
                {
                    BytesToRead = 2097152;
                    ReturnBytes = new byte[BytesToRead];
                }

                for (int i = 0; i < BytesToRead; i++)
                {
                    ReturnBytes[i] = CurrentFileBytes[OffSet];
                    OffSet++;
                }

                return ReturnBytes;
            }
        }


        private void BeginGetResponseCallBack(IAsyncResult asynchResult)
        {

            HttpWebRequest request = (HttpWebRequest)asynchResult.AsyncState;

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.EndGetResponse(asynchResult);
            }
            catch (WebException WebExc)
            {
                // A chunk the server refused or failed stops the chain with a message, and the
                // buttons work again.
                IsProcessing = false;
                MessageBoxSafeThread(WebExc.Message, false);
                return;
            }

            // Only the first response of a file carries a GUID to keep. Later chunks send that
            // GUID in the query and their responses are not read here, so the first chunk must
            // finish before the second is built, which the one-request-at-a-time chain ensures.
            if (string.IsNullOrEmpty(CurrentFileToUpload.FileGUID))
            {
                StreamReader reader = new StreamReader(response.GetResponseStream());

                try
                {
                    string responseGUID = reader.ReadToEnd();

                    CurrentFileToUpload.FileGUID = responseGUID;
                }
                catch (OutOfMemoryException OutOfMem)
                {
                    // These read failures clear IsProcessing and stop the chunk chain, since later
                    // chunks would have no GUID to join them to.
                    IsProcessing = false;
                    MessageBoxSafeThread(OutOfMem.Message, false);
                    return;
                }
                catch (IOException IOx)
                {
                    IsProcessing = false;
                    MessageBoxSafeThread(IOx.Message, false);
                    return;
                }
                finally
                {
                    reader.Close();
                }
            }

            response.Close();

            //additional check for the last uploaded chunk
            if (OffSet < CurrentFileBytes.Length)
            {
                UploadChunkBytes();
            }
            else
            {
                // The file is marked Complete before StartUploadingFile looks for the next Pending
                // file, and the current file reference is cleared so the next call takes a fresh one.
                CurrentFileBytes = null;                                                    //clear the bytes from the memory
                CurrentFileToUpload.FileUploadPercentage = 100;                             //Set the progress bar @ 100%, Done uploading
                CurrentFileToUpload.FileStatus = Status.Complete;                           //Set the file to be uploaded Done and move to the next element 
                CurrentFileToUpload = null;                                                 //clean the temp bject that hold the current file to upload

                StartUploadingFile();                                                       //Move to the next file
            }
        }

        #endregion

        /// <summary>
        /// This method will enable the single controls by just changing the IsSingleX property for each file
        /// </summary>
        /// <param name="chkName">Name of the Control should be equal to the property that we are going to update</param>
        private void EnableSingleControls(string chkName)
        {

            switch (chkName)
            {
                case "ChkBulkDescription":

                    foreach (FileToUpload file in Files)
                    {
                        file.IsSingleDescriptionEnabled = true;
                    }
                    break;
                case "ChkBulkCategory":

                    foreach (FileToUpload file in Files)
                    {
                        file.IsSingleDocumentTypeEnabled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This method will disable the single controls by just changing the IsSingleX property for each file
        /// </summary>
        /// <param name="chkName">Name of the Control should be equal to the property that we are going to update</param>
        private void DisableSingleControls(string chkName)
        {

            switch (chkName)
            {
                case "ChkBulkDescription":

                    foreach (FileToUpload file in Files)
                    {
                        file.IsSingleDescriptionEnabled = false;
                    }
                    break;
                case "ChkBulkCategory":

                    foreach (FileToUpload file in Files)
                    {
                        file.IsSingleDocumentTypeEnabled = false;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
