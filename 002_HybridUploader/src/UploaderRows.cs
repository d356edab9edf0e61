/*
 * Renders one upload row whose DataContext is a FileToUpload. On load the row subscribes to the
 * model's PropertyChanged, and each notification switches which status images, progress bars and
 * remove button are visible. The document type combo box fills itself on load, copies a chosen
 * type back into the model and shows the current type as a tooltip, while the remove button takes
 * the model out of Uploader.Files.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;

namespace HybridUploader
{
    public partial class UploaderRows : UserControl
    {
        public UploaderRows()
        {
            InitializeComponent();
            this.Loaded += UploaderRows_Loaded;
        }

        private void UploaderRows_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext is expected to be a FileToUpload by the time the row loads; the
            // handlers below read it again at each call instead of keeping this reference.
            FileToUpload ftu = this.DataContext as FileToUpload;
        
            // A row loaded again keeps a single subscription.
            ftu.PropertyChanged -= Model_PropertyChanged;
            ftu.PropertyChanged += Model_PropertyChanged;
        }

        /// <summary>
        /// Runs on the dispatcher thread, because FileToUpload queues its notifications there. The
        /// case labels must match the property names FileToUpload passes when it notifies.
        /// </summary>
        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FileToUpload ftu = this.DataContext as FileToUpload;
            switch (e.PropertyName)
            {
                case "FileStatus":
                    // Each status shows exactly one of the two images or two progress bars, and
                    // the remove button is visible only for Pending and Complete. Any other status
                    // value leaves the row unchanged.
                    switch (ftu.FileStatus)
                    {
                        case Status.Pending:
                            ImgComplete.Visibility = Visibility.Collapsed;
                            ImgPending.Visibility = Visibility.Visible;
                            PrgBarUploading.Visibility = Visibility.Collapsed;
                            PrgBarResizing.Visibility = Visibility.Collapsed;
                            BtnRemove.Visibility = Visibility.Visible;
                            break;
                        case Status.Resizing:
                            ImgComplete.Visibility = Visibility.Collapsed;
                            ImgPending.Visibility = Visibility.Collapsed;
                            PrgBarUploading.Visibility = Visibility.Collapsed;
                            PrgBarResizing.Visibility = Visibility.Visible;
                            BtnRemove.Visibility = Visibility.Collapsed;
                            break;
                        case Status.Uploading:
                            ImgComplete.Visibility = Visibility.Collapsed;
                            ImgPending.Visibility = Visibility.Collapsed;
                            PrgBarUploading.Visibility = Visibility.Visible;
                            PrgBarResizing.Visibility = Visibility.Collapsed;
                            BtnRemove.Visibility = Visibility.Collapsed;
                            break;
                        case Status.Complete:
                            ImgComplete.Visibility = Visibility.Visible;
                            ImgPending.Visibility = Visibility.Collapsed;
                            PrgBarUploading.Visibility = Visibility.Collapsed;
                            PrgBarResizing.Visibility = Visibility.Collapsed;
                            BtnRemove.Visibility = Visibility.Visible;
                            break;
                        default:
                            break;
                    }
                    break;
                // A percentage update also forces the uploading layout, so the bar appears even if
                // no FileStatus change arrived first; the value is read at dispatch time.
                case "FileUploadPercentage":
                    ImgComplete.Visibility = Visibility.Collapsed;
                    ImgPending.Visibility = Visibility.Collapsed;
                    PrgBarUploading.Visibility = Visibility.Visible;
                    PrgBarResizing.Visibility = Visibility.Collapsed;
                    PrgBarUploading.Value = ftu.FileUploadPercentage;
                    BtnRemove.Visibility = Visibility.Collapsed;
                    break;
                // Same pattern for the resizing bar and its percentage.
                case "FileUploadResizingPercentage":
                    ImgComplete.Visibility = Visibility.Collapsed;
                    ImgPending.Visibility = Visibility.Collapsed;
                    PrgBarUploading.Visibility = Visibility.Collapsed;
                    PrgBarResizing.Visibility = Visibility.Visible;
                    PrgBarResizing.Value = ftu.FileUploadResizingPercentage;
                    BtnRemove.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            FileToUpload ftu = this.DataContext as FileToUpload;
            Uploader.Files.Remove(ftu);
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            FileToUpload ftu = this.DataContext as FileToUpload;
            ComboBox ctrl = sender as ComboBox;
            // A new DocumentTypes is created each time a combo box loads, and the control and the
            // row's model are passed to it to fill.
            DocumentTypes types = new DocumentTypes();
            types.BindComboBoxWithDocumentTypes(9, ctrl, ftu);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FileToUpload ftu = this.DataContext as FileToUpload;
            // Only the first newly selected item is used, and an item that is not a DocumentType
            // is ignored.
            DocumentType dt = e.AddedItems[0] as DocumentType;
            if (dt != null)
            {
                ftu.FileDocumentTypeID = dt.DocTypeID.ToString();
                ftu.FileDocumentType = dt.DocType;
            }
        }

        private void ComboBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ComboBox ctrl = sender as ComboBox;
            DocumentType dt = ctrl.SelectedItem as DocumentType;
            // The tooltip is set again on every pointer entry, so it follows the DocType text of
            // the current selection.
            string ttText = dt.DocType;
            ToolTipService.SetToolTip(ctrl, ttText);
        }
    }
}
