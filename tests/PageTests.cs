/*
 * Tests BasePage by running a TestPage through the full ASP.NET page life cycle and checking the
 * rendered HTML and the event log. Run makes a GET context current, lets an optional prepare step
 * change it, such as adding a session, processes the page and returns the flushed output. TestPage
 * builds a head and a form holding a ScriptManager and Panel, and makes BasePage's protected
 * helpers public so tests can call them. LastEventLogEntry reads the newest entry file from the
 * folder named in MONO_EVENTLOG_TYPE, and the error tests compare it before and after a run.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ValdaNor.Utils.Exceptions;
using ValdaNor.Utils.Web;
using Xunit;

public class PageTests
{
    /// <summary>
    /// A BasePage with a head and a form holding a ScriptManager and a panel, whose Load runs the
    /// test's code.
    /// </summary>
    public class TestPage : BasePage
    {
        /// <summary>
        /// The test's code, called in OnLoad after the base class's own Load handling.
        /// </summary>
        readonly Action<TestPage> load;
        public Panel Panel = new Panel { ID = "Panel" };

        public TestPage(Action<TestPage> load)
        {
            this.load = load;
            // With the page at the site root, ~/css/site.css renders as css/site.css.
            AppRelativeVirtualPath = "~/Test.aspx";
        }

        protected override void FrameworkInitialize()
        {
            // Built here, the earliest step in the life cycle, so the head and form exist before
            // Init and Load run.
            base.FrameworkInitialize();
            Controls.Add(new HtmlHead());
            HtmlForm form = new HtmlForm { ID = "form1" };
            form.Controls.Add(new ScriptManager { ID = "ScriptManager1" });
            form.Controls.Add(Panel);
            Controls.Add(form);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            load(this);
        }

        /// <summary>
        /// The new modifier hides the protected base member behind a public one that forwards to
        /// it.
        /// </summary>
        public new void AddCssEntry(string cssUrl) { base.AddCssEntry(cssUrl); }
        public new void RegisterClientScriptInclude(string key, string jsUrl) { base.RegisterClientScriptInclude(key, jsUrl); }
        public new void RegisterClientScriptBlock(string key, string jsText) { base.RegisterClientScriptBlock(key, jsText); }
        public new string TrimField(string value) { return base.TrimField(value); }
    }

    /// <summary>Runs the page through ASP.NET's page life cycle and returns what it rendered.</summary>
    public static string Run(Action<TestPage> load, Action<HttpContext> prepare = null)
    {
        HttpContext context = AspNet.Get("Test.aspx");
        // Runs before the page, so its changes, such as a session, are in place by Load.
        if (prepare != null) prepare(context);
        ((IHttpHandler)new TestPage(load)).ProcessRequest(context);
        return AspNet.Output(context);
    }

    public static string LastEventLogEntry()
    {
        // The variable holds "local:" followed by the folder. Files are sorted by number so that
        // 10.log comes after 9.log, and Last on an empty list throws InvalidOperationException,
        // which LastEventLogEntryOrNothing turns into null.
        string folder = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length);
        // Mono numbers the entries of a log 1.log, 2.log, ...
        return File.ReadAllText(new DirectoryInfo(folder).GetFiles("*.log", SearchOption.AllDirectories)
            .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f.Name))).Last().FullName);
    }

    [Fact]
    public void ShowMessagesRendersTheQueuedMessagesOnceAndOpensTheDialog()
    {
        string output = Run(page =>
        {
            page.AddMessage("Saved", "<b>Sent</b>");
            page.ShowMessages(page.Panel);
            // The second call finds the queue emptied by the first, so only one UserMessage div is
            // rendered.
            page.ShowMessages(page.Panel);
        });

        // The message text is HTML-encoded.
        Assert.Contains("<div id=\"UserMessage\" title=\"Information\"><ul><li>Saved</li><li>&lt;b&gt;Sent&lt;/b&gt;</li></ul></div>", output);
        // Splitting on the id and skipping the first piece leaves one piece per occurrence, so
        // Single means exactly one.
        Assert.Single(output.Split(new[] { "id=\"UserMessage\"" }, StringSplitOptions.None).Skip(1));
        Assert.Contains("showMessageDialog('#UserMessage', 'UserMessage');", output);
    }

    [Fact]
    public void HandleErrorsLogsTheQueuedErrorsAndShowsTheGenericMessage()
    {
        string output = Run(page =>
        {
            page.AppendError(new ArgumentException("first"));
            // Both the queued error and the passed one land in the newest log entry, while the
            // page shows only the generic message.
            page.HandleErrors(new InvalidOperationException("second"));
        });

        string entry = LastEventLogEntry();
        Assert.Contains("Start Error Stack", entry);
        Assert.Contains("Type = System.InvalidOperationException", entry);
        Assert.Contains("Type = System.ArgumentException", entry);
        Assert.Contains("<div id=\"errorDialog\" title=\"Error Message\"><p>We were unable to fulfill your request</p></div>", output);
    }

    [Fact]
    public void HandleErrorsShowsALoneManagedExceptionAsItIsWithoutLogging()
    {
        // The newest entry, or null if there is none, taken to show that the run writes nothing
        // new.
        string before = LastEventLogEntryOrNothing();

        string output = Run(page => page.HandleErrors(new ManagedException("Logon <x> is taken")));

        // The ManagedException's text is shown as given, only HTML-encoded.
        Assert.Contains("<p>Logon &lt;x&gt; is taken</p>", output);
        Assert.Equal(before, LastEventLogEntryOrNothing());
    }

    [Fact]
    public void HandleErrorOpensTheDialogWhenReadyOnAPageAndAtOnceInAControl()
    {
        // On the page itself, the dialog call waits for document ready; inside a panel it is
        // emitted straight after the div placed in that panel.
        string onPage = Run(page => page.HandleError(new ManagedException("On page"), page));
        string inPanel = Run(page => page.HandleError(new Exception("In panel"), page.Panel));

        Assert.Contains("$(document).ready(function() {showErrorDialog('errorDialog');", onPage);
        // The \r\n\t is the Panel's own rendering before its first child.
        Assert.Contains("<div id=\"Panel\">\r\n\t<div id=\"errorDialog\" title=\"Error Message\"><p>In panel</p></div>", inPanel);
        Assert.DoesNotContain("$(document).ready", inPanel);
        Assert.Contains("showErrorDialog('errorDialog');", inPanel);
    }

    [Fact]
    public void AddCssEntryLinksTheStyleSheetInTheHead()
    {
        string output = Run(page => page.AddCssEntry("~/css/site.css"));

        Assert.Contains("<head><link href=\"css/site.css\" type=\"text/css\" rel=\"stylesheet\" />", output);
    }

    [Fact]
    public void ScriptsAreRegisteredOnThePage()
    {
        string output = Run(page =>
        {
            page.RegisterClientScriptInclude("dialogs", "~/js/dialogs.js");
            page.RegisterClientScriptBlock("greeting", "var greeting = 'hello';");
        });

        Assert.Contains("<script src=\"js/dialogs.js\" type=\"text/javascript\"></script>", output);
        Assert.Contains("var greeting = 'hello';", output);
    }

    [Fact]
    public void TrimFieldTrimsAndKeepsTenCharacters()
    {
        string trimmed = null, shortOne = null;
        Run(page =>
        {
            // "  abcdefghijklm " trims to 13 letters, and keeping the first 10 gives abcdefghij.
            trimmed = page.TrimField("  abcdefghijklm ");
            // Text shorter than 10 after trimming is kept whole.
            shortOne = page.TrimField(" abc ");
        });

        Assert.Equal("abcdefghij", trimmed);
        Assert.Equal("abc", shortOne);
    }

    [Fact]
    public void UserInformationIsReadFromTheSession()
    {
        UserInformation stored = new UserInformation { UserId = 4, UserCompany = 9, UserName = "ana", RoleId = 2 };
        UserInformation read = null;

        // read is set during Load, and the session is added in prepare, so it already exists by
        // then.
        Run(page => read = page.UserInformation, context =>
        {
            AspNet.AddSession(context)["UserInformation"] = stored;
        });

        // The same instance stored in the session is returned.
        Assert.Same(stored, read);
    }

    static string LastEventLogEntryOrNothing()
    {
        // The InvalidOperationException comes from Last on an empty file list.
        try { return LastEventLogEntry(); } catch (InvalidOperationException) { return null; }
    }
}
