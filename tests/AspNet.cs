/*
 * Hosts the upload site's ASP.NET runtime inside the test process and builds requests against it.
 * The static constructor points the AppDomain at the site folder and the root virtual path, marks
 * the domain as hosted and loads the site's configuration. It runs the first time any member of
 * AspNet is touched, so it always runs before a context is made. Get and PostFile wrap a Request
 * worker request, and Current makes the resulting context HttpContext.Current, with an optional
 * signed-in user. Output reads back what the response wrote, through a StringWriter kept in the
 * context's Items under the AspNet type.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.SessionState;
using Xunit;

// The tests share the AppDomain's ASP.NET state, the database and the event log.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Joins the tests' AppDomain to the upload site as ASP.NET joins an application: the site's
/// folder, its virtual path and its Web.config, with requests made by a worker request.
/// </summary>
public static class AspNet
{
    /// <summary>
    /// Goes up four folders from the test binaries' folder; for example, a base directory of
    /// /w/a/b/c/d/ gives /w.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
    /// <summary>
    /// Ends in a directory separator, because it is stored unchanged as the application's physical
    /// path.
    /// </summary>
    public static readonly string SiteFolder = Path.Combine(Root, "003_HybridUploaderWeb", "src") + Path.DirectorySeparatorChar;

    static AspNet()
    {
        AppDomain domain = AppDomain.CurrentDomain;
        // These AppDomain keys give the runtime its physical and virtual application root, which
        // is where the site's Web.config is found.
        domain.SetData(".appPath", SiteFolder);
        domain.SetData(".appVPath", "/");
        // The key's name is read by reflection from ApplicationHost's non-public constant, so it
        // follows whatever that constant holds rather than a copied string.
        domain.SetData((string)typeof(ApplicationHost).GetField("MonoHostedDataKey", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue(), "yes");
        // Runs only after the paths above are set, so the configuration loaded is the site's;
        // moving it above them would initialise against an unset root.
        typeof(WebConfigurationManager).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }

    /// <summary>A GET request for the page, made current, with the given user signed in.</summary>
    public static HttpContext Get(string page, string query = "", string user = null)
    {
        // A GET has no content type or body, and a null user leaves the context's User unset.
        return Current(new Request(page, query, "GET", null, null), user);
    }

    /// <summary>A POST of one file in a multipart form, as a browser sends it.</summary>
    public static HttpContext PostFile(string page, string field, string fileName, string contentType, byte[] content)
    {
        // A fresh GUID keeps the boundary from turning up inside the file's bytes.
        string boundary = "----boundary" + Guid.NewGuid().ToString("N");
        MemoryStream body = new MemoryStream();
        // The part header holds the opening delimiter, a disposition naming the form field and
        // file, the part's content type, and then a blank line before the raw bytes.
        byte[] head = Encoding.ASCII.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + contentType + "\r\n\r\n");
        // CRLF ends the file bytes, and the boundary followed by -- closes the whole body.
        byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
        body.Write(head, 0, head.Length);
        body.Write(content, 0, content.Length);
        body.Write(tail, 0, tail.Length);
        // The header carries the same boundary, so HttpRequest.Files can split the preloaded body
        // into its file.
        return Current(new Request(page, "", "POST", "multipart/form-data; boundary=" + boundary, body.ToArray()), null);
    }

    /// <summary>An in-process session, handed to the context as the session state module does.</summary>
    public static HttpSessionState AddSession(HttpContext context)
    {
        // InProc container with id s1, a timeout of 20, the new-session flag true, cookie mode and
        // not read-only, attached the way the session module attaches one.
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        return context.Session;
    }

    static HttpContext Current(Request request, string user)
    {
        HttpContext context = new HttpContext(request);
        // The writer is keyed by the AspNet type, so Output can find it from the context alone.
        context.Items[typeof(AspNet)] = request.Output;
        if (user != null)
            context.User = new GenericPrincipal(new GenericIdentity(user), new string[0]);
        // Code that reads HttpContext.Current now sees this request.
        HttpContext.Current = context;
        return context;
    }

    public static string Output(HttpContext context)
    {
        // Flush pushes buffered response content into the worker request's StringWriter before it
        // is read.
        context.Response.Flush();
        return context.Items[typeof(AspNet)].ToString();
    }

    class Request : SimpleWorkerRequest
    {
        readonly string verb, contentType;
        readonly byte[] body;
        public readonly StringWriter Output;

        public Request(string page, string query, string verb, string contentType, byte[] body)
            : this(page, query, verb, contentType, body, new StringWriter())
        {
        }

        /// <summary>
        /// This overload lets one StringWriter serve both as the base class's output and as the
        /// Output field.
        /// </summary>
        Request(string page, string query, string verb, string contentType, byte[] body, StringWriter output)
            : base(page, query, output)
        {
            this.verb = verb;
            this.contentType = contentType;
            this.body = body;
            Output = output;
        }

        public override string GetHttpVerbName() { return verb; }
        public override string GetKnownRequestHeader(int index)
        {
            // Only content type and length are answered here, with length being the body's byte
            // count; every other header falls through to the base.
            if (index == HeaderContentType) return contentType;
            if (index == HeaderContentLength && body != null) return body.Length.ToString();
            return base.GetKnownRequestHeader(index);
        }
        public override byte[] GetPreloadedEntityBody() { return body; }
        /// <summary>
        /// The whole body is preloaded, so there is nothing more to read, and ReadEntityBody
        /// reports 0 bytes.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
    }
}
