/*
 * Extension methods for ASP.NET Web Forms: reading integers from hidden fields, request values,
 * list controls and text boxes; resizing an uploaded image into a JPEG plus a 100x100 thumbnail;
 * testing an upload's content type; typed session reads with fallbacks; and passing a user
 * control's errors on to its page. The integer readers differ on bad input: some return
 * Int32.MinValue as a marker and others throw. Each error helper acts only when the control's page
 * is a BasePage and otherwise does nothing.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;

using System.Data;

namespace ValdaNor.Utils {
    public static class ExtensionMethods {
        /// <summary>
        /// An empty, non-numeric or out-of-range Value all give Int32.MinValue, so callers test for
        /// that marker instead of catching exceptions.
        /// </summary>
        public static int GetValueAsInt(this System.Web.UI.WebControls.HiddenField fld) {
            int val;
            if (int.TryParse(fld.Value, out val)) {
                return val;
            } else return Int32.MinValue;
        }


        public static int GetValueAsInt(this System.Web.HttpRequest Request, string key) {
            string val = Request[key];

            // Only a missing key gives the marker; a present but non-numeric value makes int.Parse
            // throw FormatException.
            if (val == null) return Int32.MinValue;
            else return int.Parse(val);
        }

        
        public static int GetSelectedValueAsInt(this System.Web.UI.WebControls.ListControl LstControl) {
            string val = LstControl.SelectedValue;

            try {
                // With nothing selected SelectedValue is "", which fails to parse and ends up as
                // the ManagedException below.
                return int.Parse(val);
            }
            catch (FormatException) {
                string Msg = string.Format("The value {0} for the control {1} cannot be parsed to int", val, LstControl.ID);
                throw new ValdaNor.Utils.Exceptions.ManagedException(Msg);
            }

        }

        /// <summary>
        /// Get selected value as int for an ASP.NET textbox
        /// </summary>
        /// <param name="txtControl"></param>
        /// <returns></returns>
        public static int GetSelectedValueAsInt(this System.Web.UI.WebControls.TextBox txtControl) {
            string val = txtControl.Text;

            // No marker value here: empty or non-numeric text throws straight to the caller.
            return int.Parse(val);
        }
        /// <summary>
        /// Sava an image scaling it to the desired max size.
        /// </summary>
        /// <param name="imgToResizePosted"></param>
        /// <param name="path"></param>
        public static void SaveImage(this System.Web.HttpPostedFile imgToResizePosted, string path) {
            System.Drawing.Image image = System.Drawing.Image.FromStream(imgToResizePosted.InputStream);
            // The bounding box is landscape 1024x768; the swap below turns it into 768x1024 for
            // portrait images.
            Size MaxSize = new Size(1024, 768);

            System.Drawing.Size size = image.Size;

            //swap the dimensions if the image height is greater than the width.
            if (size.Width < size.Height) {
                int temp = MaxSize.Width;
                MaxSize.Width = MaxSize.Height;
                MaxSize.Height = temp;
            }

            int originalWidth = image.Width;
            int originalHeight = image.Height;

            float percentWidth = 0;
            float percentHeight = 0;
            float percent = 0;


            percentWidth = (float)MaxSize.Width / (float)originalWidth;
            percentHeight = (float)MaxSize.Height / (float)originalHeight;

            // Taking the smaller ratio makes both sides fit the box. For example, 2000x1000 gives
            // width 0.512 and height 0.768, so 0.512 is used and the result is 1024x512. Smaller
            // images are enlarged: 800x600 gives 1.28 and becomes 1024x768.
            if (percentHeight < percentWidth)
                percent = percentHeight;
            else
                percent = percentWidth;

            // The cast truncates, so a side can come out one pixel under the exact scaled size.
            int newWidth = (int)(originalWidth * percent);
            int newHeight = (int)(originalHeight * percent);

            Bitmap newImage = new Bitmap(newWidth, newHeight);

            Graphics graphic = Graphics.FromImage(newImage);
            graphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphic.DrawImage(image, 0, 0, newWidth, newHeight);

            graphic.Dispose();

            System.Drawing.Imaging.EncoderParameters encodingParameters = new System.Drawing.Imaging.EncoderParameters(1);
            // JPEG quality 80 is used for both the main image and the thumbnail.
            System.Drawing.Imaging.EncoderParameter qualityParameter = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);
            encodingParameters.Param[0] = qualityParameter;

            // Solve the image type...
            System.Drawing.Imaging.ImageCodecInfo codecInfo = null;

            // The JPEG encoder is picked here, so both files are JPEG data whatever extension the
            // path has.
            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < codecs.Length; i++) {
                if (codecs[i].FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                    codecInfo = codecs[i];
            }
            //save the image
            newImage.Save(path, codecInfo, encodingParameters);

            newImage.Dispose();


            //also save a thumbnail

            Image thumb = image.GetThumbnailImage(100, 100, null, IntPtr.Zero);
            // The thumbnail is drawn from the original image, not the resized one, and is
            // stretched to 100x100 regardless of aspect ratio.
            newImage = new Bitmap(100, 100);

            graphic = Graphics.FromImage(newImage);
            graphic.DrawImage(thumb, 0, 0, 100, 100);

            graphic.Dispose();
            thumb.Dispose();

            //save the image
            newImage.Save(path + ".thumb.jpg", codecInfo, encodingParameters);

            newImage.Dispose();
            // The source image is disposed last because the thumbnail step still reads it.
            image.Dispose();


        }




        public static bool ValidateContent(this System.Web.HttpPostedFile file, string regExp) {
            // The pattern is not anchored, so any partial match passes: "image" matches
            // "image/png".
            Regex reg = new Regex(regExp);
            return reg.IsMatch(file.ContentType);
        }


        /// <summary>
        /// Gets a session value or the default if there is no such value in session or if the value has a wrong type
        /// </summary>
        public static T GetValue<T>(this System.Web.SessionState.HttpSessionState session, string name, T defaultValue) {
            T value;
            // A missing key or a stored value of another type both return defaultValue rather than
            // throwing.
            if (session[name] == null) {
                value = defaultValue;
            } else if (!(session[name] is T)) {
                value = defaultValue;
            } else {
                try {
                    value = (T)session[name];
                } catch {
                    value = defaultValue;
                }
            }
            return value;
        }

        
        /// <summary>
        /// Gets a value from session (return the default of T if such a value doesn't exist)
        /// </summary>
        public static T GetValue<T>(this System.Web.SessionState.HttpSessionState session, string name) {
            // default(T) is 0 for int and null for reference types, so a missing int entry cannot
            // be told apart from a stored 0.
            return session.GetValue<T>(name, default(T));
        }

        #region Adding Utility methods to UserControls

        /// <summary>
        /// This calls the page's HandleErrors(ex), the same as the HandleErrors overload below. The
        /// is test is false for a null Page, so nothing happens then.
        /// </summary>
        public static void HandleError(this System.Web.UI.UserControl userControl, System.Exception ex) {
            System.Web.UI.Page p = userControl.Page;

            if (p is ValdaNor.Utils.Web.BasePage) {
                ValdaNor.Utils.Web.BasePage basePage = (ValdaNor.Utils.Web.BasePage)p;

                basePage.HandleErrors(ex);

            }
        }

        /// <summary>
        /// The offending control is passed along so the page can tie the managed error to it.
        /// </summary>
        public static void HandleError(this System.Web.UI.UserControl userControl, Exceptions.ManagedException ex, System.Web.UI.Control ctrl) {
            System.Web.UI.Page p = userControl.Page;

            if (p is ValdaNor.Utils.Web.BasePage) {
                ValdaNor.Utils.Web.BasePage basePage = (ValdaNor.Utils.Web.BasePage)p;

                basePage.HandleError(ex, ctrl);

            }
        }

        /// <summary>
        /// This calls the page's parameterless HandleErrors and only has an effect when hosted on a
        /// BasePage.
        /// </summary>
        public static void HandleErrors(this System.Web.UI.UserControl userControl) {
            System.Web.UI.Page p = userControl.Page;

            if (p is ValdaNor.Utils.Web.BasePage) {
                ValdaNor.Utils.Web.BasePage basePage = (ValdaNor.Utils.Web.BasePage)p;

                basePage.HandleErrors();

            }
        }

        public static void HandleErrors(this System.Web.UI.UserControl userControl, System.Exception ex) {
            System.Web.UI.Page p = userControl.Page;

            if (p is ValdaNor.Utils.Web.BasePage) {
                ValdaNor.Utils.Web.BasePage basePage = (ValdaNor.Utils.Web.BasePage)p;

                basePage.HandleErrors(ex);

            }
        }

        /// <summary>
        /// This adds the exception through the page's AppendError and is ignored when the page is
        /// not a BasePage.
        /// </summary>
        public static void AppendError(this System.Web.UI.UserControl userControl, System.Exception ex) {
            System.Web.UI.Page p = userControl.Page;

            if (p is ValdaNor.Utils.Web.BasePage) {
                ValdaNor.Utils.Web.BasePage basePage = (ValdaNor.Utils.Web.BasePage)p;

                basePage.AppendError(ex);

            }
        }
        #endregion


    }
}
