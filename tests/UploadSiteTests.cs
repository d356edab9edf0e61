/*
 * Integration tests that post upload chunks over HTTP to an already running site, then check the
 * files it leaves under the site folder, the database row it writes and the page that hosts the
 * client. Every request goes through SendChunk, which builds the handler's query string and
 * returns the status and body. Upload wraps it for a single final chunk that must succeed. Each
 * test instance draws its own category ID, so its files sit in their own folder and its rows can
 * be picked out by that ID.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ValdaNor.Utils.Database;
using Xunit;

/// <summary>Requests to the running site (./run.sh test starts it), shaped as the uploader sends them.</summary>
public class UploadSiteTests
{
    static readonly string SiteUrl = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
    /// <summary>
    /// Next excludes its upper bound, so IDs run from 100000 to 999998. A fresh value per instance
    /// keeps this test's folder and rows apart from other runs, which the single-row check below
    /// relies on.
    /// </summary>
    readonly string categoryId = new Random().Next(100000, 999999).ToString();

    string Folder(string documentType)
    {
        // Mirrors the layout the handler is expected to use: the category "Customer" sent in every
        // request, then this instance's ID, then the document type.
        return Path.Combine(AspNet.SiteFolder, "Documents", "Customer", categoryId, documentType);
    }

    /// <summary>One chunk, as Uploader.UploadChunkBytes sends it; gives the status and the body.</summary>
    HttpStatusCode SendChunk(string fileName, string extension, string guid, string documentType, bool last, byte[] chunk, out string body)
    {
        UriBuilder builder = new UriBuilder(SiteUrl + "/UploadHttpHandler.ashx");
        // Names and descriptions are escaped because they may hold spaces or slashes. The
        // last-chunk flag is "LastChunk" or empty, and an empty GUID starts a new upload.
        builder.Query = string.Format("UploadCategory={0}&UploadCategoryID={1}&UploadFileExtension={2}&UploadFileName={3}&UploadFileGUID={4}&UploadFileDescription={5}&UploadFileDocType={6}&UploadFileDocTName={7}&UploadIsLastChunk={8}",
            "Customer", categoryId, extension, Uri.EscapeDataString(fileName), guid, Uri.EscapeDataString("Site plans"), "2", Uri.EscapeDataString(documentType), last ? "LastChunk" : string.Empty);
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
        request.Method = "POST";
        using (Stream stream = request.GetRequestStream())
            stream.Write(chunk, 0, chunk.Length);
        HttpWebResponse response;
        try
        {
            // GetResponse throws on error statuses such as 400.
            response = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException ex) when (ex.Response != null)
        {
            // Taking the error response lets callers assert BadRequest instead of getting an
            // exception; a failure with no response at all still throws.
            response = (HttpWebResponse)ex.Response;
        }
        using (response)
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            body = reader.ReadToEnd();
            return response.StatusCode;
        }
    }

    string Upload(string fileName, string extension, string documentType, string text)
    {
        string body;
        // An empty GUID with the last flag set sends the whole text as one chunk.
        Assert.Equal(HttpStatusCode.OK, SendChunk(fileName, extension, "", documentType, true, Encoding.ASCII.GetBytes(text), out body));
        return body;
    }

    [Fact]
    public void ChunksAreJoinedIntoTheFileInItsFolderWithItsRecord()
    {
        string body;
        Assert.Equal(HttpStatusCode.OK, SendChunk("report.pdf", ".pdf", "", "TechnicalDocuments", false, Encoding.ASCII.GetBytes("first,"), out body));
        // Guid.Parse fails the test if the body is not a GUID. Until the last chunk, the data is
        // kept in a file named by that GUID.
        string guid = Guid.Parse(body).ToString();
        Assert.True(File.Exists(Path.Combine(Folder("TechnicalDocuments"), guid)));

        Assert.Equal(HttpStatusCode.OK, SendChunk("report.pdf", ".pdf", guid, "TechnicalDocuments", false, Encoding.ASCII.GetBytes("second,"), out body));
        Assert.Equal(HttpStatusCode.OK, SendChunk("report.pdf", ".pdf", guid, "TechnicalDocuments", true, Encoding.ASCII.GetBytes("last"), out body));

        // The three chunks must be joined in send order under the real name, and the GUID-named
        // file must be gone.
        string saved = Path.Combine(Folder("TechnicalDocuments"), "report.pdf");
        Assert.Equal("first,second,last", File.ReadAllText(saved));
        Assert.False(File.Exists(Path.Combine(Folder("TechnicalDocuments"), guid)));
        // Passing a saved file's name as the GUID must be refused without appending to that file.
        Assert.Equal(HttpStatusCode.BadRequest, SendChunk("other.pdf", ".pdf", "report.pdf", "TechnicalDocuments", true, Encoding.ASCII.GetBytes("more"), out body));
        Assert.Equal("first,second,last", File.ReadAllText(saved));
        using (SqlDataReader record = new MSSQLHelper().ExecuteReader(
            "SELECT UploadCategory, FileName, Description, ContentType FROM tbl_documents WHERE UploadCategoryID = @UploadCategoryID",
            new SqlParameter("@UploadCategoryID", categoryId)))
        {
            Assert.True(record.Read());
            Assert.Equal("Customer", record["UploadCategory"]);
            Assert.Equal("report.pdf", record["FileName"]);
            Assert.Equal("Site plans", record["Description"]);
            Assert.Equal("application/pdf", record["ContentType"]);
            // A second Read returning false proves exactly one row was written for this category.
            Assert.False(record.Read());
        }
    }

    [Fact]
    public void AResizedImageIsStoredAsPng()
    {
        // The name says .jpg but the sent extension is .png, and only photo.png may appear.
        Upload("photo.jpg", ".png", "Images", "png bytes");

        Assert.Equal(new[] { "photo.png" }, Directory.GetFiles(Folder("Images")).Select(Path.GetFileName));
    }

    [Fact]
    public void ANameThatIsTakenGetsTheNextNumber()
    {
        Upload("plan.txt", ".txt", "Budgets", "one");
        Upload("plan.txt", ".txt", "Budgets", "two");
        Upload("plan.txt", ".txt", "Budgets", "three");
        // "plan (2).txt" is already taken, so this is stored as "plan (3).txt". Numbering
        // continues from the base name rather than giving "plan (2) (1).txt".
        Upload("plan (2).txt", ".txt", "Budgets", "four");
        // Without an extension, the " (n)" suffix goes at the very end of the name.
        Upload("notes", "", "Budgets", "five");
        Upload("notes", "", "Budgets", "six");
        Upload("notes", "", "Budgets", "seven");

        Assert.Equal("one", File.ReadAllText(Path.Combine(Folder("Budgets"), "plan.txt")));
        Assert.Equal("two", File.ReadAllText(Path.Combine(Folder("Budgets"), "plan (1).txt")));
        Assert.Equal("three", File.ReadAllText(Path.Combine(Folder("Budgets"), "plan (2).txt")));
        Assert.Equal("four", File.ReadAllText(Path.Combine(Folder("Budgets"), "plan (3).txt")));
        Assert.Equal("five", File.ReadAllText(Path.Combine(Folder("Budgets"), "notes")));
        Assert.Equal("six", File.ReadAllText(Path.Combine(Folder("Budgets"), "notes (1)")));
        Assert.Equal("seven", File.ReadAllText(Path.Combine(Folder("Budgets"), "notes (2)")));
    }

    [Fact]
    public void APathThatLeavesTheFolderIsRefused()
    {
        string body;
        // A first chunk with an escaping name is still accepted, since it is stored under the
        // GUID.
        Assert.Equal(HttpStatusCode.OK, SendChunk("../../escaped.txt", ".txt", "", "Budgets", false, Encoding.ASCII.GetBytes("x"), out body));
        string guid = Guid.Parse(body).ToString();

        // The refusal is expected once the name would be used, and again when the document type or
        // an empty name is given.
        Assert.Equal(HttpStatusCode.BadRequest, SendChunk("../../escaped.txt", ".txt", guid, "Budgets", true, Encoding.ASCII.GetBytes("y"), out body));
        Assert.Equal(HttpStatusCode.BadRequest, SendChunk("plan.txt", ".txt", "", "../../../Elsewhere", true, Encoding.ASCII.GetBytes("z"), out body));
        Assert.Equal(HttpStatusCode.BadRequest, SendChunk("../../escaped.txt", ".txt", "", "Budgets", true, Encoding.ASCII.GetBytes("v"), out body));
        Assert.Equal(HttpStatusCode.BadRequest, SendChunk("", ".txt", guid, "Budgets", true, Encoding.ASCII.GetBytes("w"), out body));
        // Nothing may land outside the category folders.
        Assert.False(File.Exists(Path.Combine(AspNet.SiteFolder, "Documents", "Customer", "escaped.txt")));
        Assert.False(Directory.Exists(Path.Combine(AspNet.SiteFolder, "Documents", "Elsewhere")));
    }

    [Fact]
    public void TestPageHostsTheUploaderWithItsParameters()
    {
        string page = new WebClient().DownloadString(SiteUrl + "/Test.aspx");

        Assert.Contains("type=\"application/x-silverlight-2\"", page);
        Assert.Contains("<param name=\"source\" value=\"ClientBin/HybridUploader.xap\" />", page);
        Assert.Contains("<param name=\"initParams\" value=\"UploadCategory=Customer, UploadCategoryID=666, ASHXPath=" + SiteUrl + "/UploadHttpHandler.ashx\" />", page);
    }
}
