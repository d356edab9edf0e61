/*
 * Builds two values for the page markup: the client URL of the Silverlight package, and a
 * parameter string with a fixed upload category and ID plus an absolute handler URL made from the
 * request's host part, the application path and the "Path.DocumentsASHX" setting.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;


namespace HybridUploader.Web
{
    public partial class Test : System.Web.UI.Page
    {
        protected string UploadParamenters
        {
            get
            {
                string uploadCategory = "Customer";
                string uploadCategoryID = "666";
                string ashxPath = GetFullASHXPath();

                return string.Format("UploadCategory={0}, UploadCategoryID={1}, ASHXPath={2}", uploadCategory, uploadCategoryID, ashxPath);
            }
        }

        protected string SilverlightPath
        {
            get { return this.Page.ResolveClientUrl("~/ClientBin/HybridUploader.xap"); }
        }

        private string GetFullASHXPath()
        {
            string root = GetRoot();
            string ashxPath = WebConfigurationManager.AppSettings["Path.DocumentsASHX"];

            // The setting is joined with no separator added, so its own leading slash decides the
            // result.
            string fullPath = root + Request.ApplicationPath + ashxPath;
            return fullPath;
        }

        private string GetRoot()
        {
            string appPath = Request.Path;
            string fullPath = Request.Url.AbsoluteUri;

            string root = fullPath.Replace(appPath, string.Empty);

            return root;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
