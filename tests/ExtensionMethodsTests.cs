/*
 * Tests the ValdaNor.Utils extension methods on controls, requests, posted files and sessions. The
 * constructor makes a GET context current before each test, which also triggers AspNet's static
 * setup so that the site configuration is loaded. The upload tests post a PNG built in memory by
 * Png through AspNet.PostFile and read it back from Request.Files. The user control test runs a
 * whole page through PageTests.Run and checks both the rendered output and the event log.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ValdaNor.Utils;
using ValdaNor.Utils.Exceptions;
using ValdaNor.Utils.Web;
using Xunit;

public class ExtensionMethodsTests
{
    public ExtensionMethodsTests()
    {
        // xUnit creates a new instance for each test, so every test starts with a fresh current
        // context.
        AspNet.Get("Test.aspx");
    }

    [Fact]
    public void HiddenFieldGivesItsNumberOrMinValue()
    {
        Assert.Equal(12, new HiddenField { Value = "12" }.GetValueAsInt());
        // Text that is not a number yields int.MinValue rather than an exception.
        Assert.Equal(int.MinValue, new HiddenField { Value = "twelve" }.GetValueAsInt());
    }

    [Fact]
    public void RequestKeyGivesItsNumberMinValueWhenMissingAndThrowsOnText()
    {
        HttpRequest request = AspNet.Get("Test.aspx", "id=5&name=x").Request;

        Assert.Equal(5, request.GetValueAsInt("id"));
        Assert.Equal(int.MinValue, request.GetValueAsInt("missing"));
        // Unlike a missing key, a present non-numeric value throws FormatException.
        Assert.Throws<FormatException>(() => request.GetValueAsInt("name"));
    }

    [Fact]
    public void ListControlGivesItsSelectedNumberOrAManagedException()
    {
        // The ID appears in the exception message checked below.
        DropDownList list = new DropDownList { ID = "LstCompany" };
        list.Items.Add(new ListItem("Seven", "7"));
        list.Items.Add(new ListItem("None", "none"));

        list.SelectedValue = "7";
        Assert.Equal(7, list.GetSelectedValueAsInt());

        list.SelectedValue = "none";
        ManagedException ex = Assert.Throws<ManagedException>(() => list.GetSelectedValueAsInt());
        // The message names both the selected value and the control's ID.
        Assert.Equal("The value none for the control LstCompany cannot be parsed to int", ex.Message);
    }

    [Fact]
    public void TextBoxGivesItsNumber()
    {
        // A TextBox goes through GetSelectedValueAsInt too, which reads its Text.
        Assert.Equal(42, new TextBox { Text = "42" }.GetSelectedValueAsInt());
    }

    [Theory]
    [InlineData(400, 300, 1024, 768)]
    [InlineData(600, 1200, 512, 1024)]
    public void SaveImageScalesIntoTheBoxAndSavesAThumbnail(int width, int height, int savedWidth, int savedHeight)
    {
        // A unique temp path; the thumbnail is expected beside it, with .thumb.jpg appended.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
        HttpPostedFile file = AspNet.PostFile("Upload.aspx", "image", "photo.png", "image/png", Png(width, height)).Request.Files["image"];

        file.SaveImage(path);

        using (System.Drawing.Image saved = System.Drawing.Image.FromFile(path))
        using (System.Drawing.Image thumb = System.Drawing.Image.FromFile(path + ".thumb.jpg"))
        {
            // A PNG upload is stored as JPEG.
            Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
            Assert.Equal(new Size(savedWidth, savedHeight), saved.Size);
            // The thumbnail is 100x100 whatever the source's proportions, as both data rows show.
            Assert.Equal(new Size(100, 100), thumb.Size);
        }
    }

    [Fact]
    public void ValidateContentMatchesThePostedContentType()
    {
        HttpPostedFile file = AspNet.PostFile("Upload.aspx", "image", "photo.png", "image/png", Png(1, 1)).Request.Files["image"];

        // The pattern is matched against the posted Content-Type, image/png.
        Assert.True(file.ValidateContent("^image/(png|jpeg)$"));
        Assert.False(file.ValidateContent("^application/pdf$"));
    }

    [Fact]
    public void SessionGetValueGivesTheDefaultWhenMissingOrOfAnotherType()
    {
        HttpContext context = AspNet.Get("Test.aspx");
        AspNet.AddSession(context);
        context.Session["count"] = 3;
        context.Session["name"] = "three";

        Assert.Equal(3, context.Session.GetValue("count", -1));
        Assert.Equal(-1, context.Session.GetValue("missing", -1));
        // A stored value of another type gives the default instead of a cast error.
        Assert.Equal(-1, context.Session.GetValue("name", -1));
        // Without a default argument, a missing key gives the type's default, which is null for
        // string.
        Assert.Null(context.Session.GetValue<string>("missing"));
    }

    [Fact]
    public void UserControlHandsItsErrorsToItsBasePage()
    {
        string output = PageTests.Run(page =>
        {
            UserControl control = new UserControl();
            page.Form.Controls.Add(control);
            // The queued error is flushed by HandleErrors, which shows the generic message and
            // logs the exception's type.
            control.AppendError(new InvalidOperationException("queued"));
            control.HandleErrors();
            // A ManagedException's own message is shown.
            control.HandleError(new ManagedException("Logon is taken"), page.Form);
        });

        Assert.Contains("<p>We were unable to fulfill your request</p>", output);
        Assert.Contains("<p>Logon is taken</p>", output);
        Assert.Contains("System.InvalidOperationException", PageTests.LastEventLogEntry());
    }

    /// <summary>
    /// A blank bitmap of the given size, encoded as PNG bytes.
    /// </summary>
    static byte[] Png(int width, int height)
    {
        using (Bitmap bitmap = new Bitmap(width, height))
        using (MemoryStream png = new MemoryStream())
        {
            bitmap.Save(png, ImageFormat.Png);
            return png.ToArray();
        }
    }
}
