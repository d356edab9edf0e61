<%@ WebService Language="C#" Class="DocumentTypesService" %>
// Stand-in for the document-types server that the uploader's service reference names (it is not
// part of this project): a SOAP 1.1 endpoint, as BasicHttpBinding calls it, answering
// GetDocumentTypes(companyID) with that company's types from DocumentTypes.xml beside it, as the
// string <DocumentTypes><DocumentType DocTypeID="..." DocType="..." />...</DocumentTypes>.
using System.Linq;
using System.Web.Services;
using System.Xml.Linq;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class DocumentTypesService : WebService
{
    [WebMethod]
    public string GetDocumentTypes(int companyID)
    {
        XDocument data = XDocument.Load(Server.MapPath("DocumentTypes.xml"));
        XElement company = data.Root.Elements("Company").FirstOrDefault(c => (int)c.Attribute("ID") == companyID);
        return new XElement("DocumentTypes", company == null ? null : company.Elements("DocumentType")).ToString(SaveOptions.DisableFormatting);
    }
}
