/*
 * Connects the tests to the running site and its database, one test at a time, since parallel runs
 * are disabled for the whole assembly. Site holds the address and folders and applies the external
 * configuration once, in its static constructor. It also offers SQL helpers and user creation
 * through the BL. Browser keeps one cookie session and the last page. It builds each WebForms post
 * from that page's hidden fields plus the fields a test gives, so view state and event validation
 * travel with every postback. Every request goes through Send, which records the status, Location,
 * content type and body of each response, errors and redirects included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PELBENEX.BL;
using PELBENEX.DA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELBENEX.Tests
{
    /// <summary>The site that scripts/test.sh starts, its settings, and the database behind it.</summary>
    public static class Site
    {
        /// <summary>
        /// PELBENEX_URL overrides the address. It must end with a slash, because page paths are
        /// appended to it directly.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("PELBENEX_URL") ?? "http://127.0.0.1:8080/";
        /// <summary>
        /// Five levels up from the test output folder.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string RunFolder = Path.Combine(Root, "var", "web-8080");

        /// <summary>
        /// Runs before any member of Site is first used, an Init call included.
        /// </summary>
        static Site()
        {
            ExternalConfig.TryApply(Path.Combine(RunFolder, @"C:\PELBENEX\PELBENEXWebConfiguration.data"));
        }

        /// <summary>
        /// Calling it only makes the runtime run the static constructor first, so callers can be
        /// sure the configuration is applied before using the BL.
        /// </summary>
        public static void Init() { }

        public static DataTable Query(string sql, params object[] values)
        {
            Init();
            using (var conn = SQL.GetConnection("pelbenexCS"))
                return SQL.RunQuery(sql, new ArrayList(values), conn, null);
        }

        /// <summary>
        /// Reads the first column of the first row and throws when the query returns no rows.
        /// </summary>
        public static object Scalar(string sql, params object[] values) => Query(sql, values).Rows[0][0];

        /// <summary>
        /// N format is 32 hex digits with no dashes. Keeping eight gives, for prefix u, the letter
        /// u followed by eight hex characters.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>A new active user with the given roles in the UA with those siglas (null: none).</summary>
        public static Users NewUser(string siglas, params string[] roles)
        {
            Init();
            // Scalar throws when no UA has these siglas.
            int? uaId = siglas == null ? (int?)null : Convert.ToInt32(Scalar("SELECT Id FROM UnidadAdministrativa WHERE Siglas = @p1", siglas));
            // The returned object carries Username and Password, which tests use to log in.
            var user = UserBL.CreateUser(Unique("Nombre"), Unique("Apellido"), "", "", Unique("u") + "@pelbenex.local", uaId, 1);
            // Each role name is resolved to its id, and an unknown name makes Scalar throw.
            var roleIds = roles.Select(r => Convert.ToInt32(Scalar("SELECT Id FROM Roles WHERE Name = @p1", r))).ToList();
            UserBL.AddUserRoles(user.Id, roleIds, DateTime.Now, 1);
            return user;
        }

        /// <summary>
        /// Each call starts a new cookie session with the fixed administrator account.
        /// </summary>
        public static Browser Admin() => new Browser().Login("admin", "admin123");
    }

    /// <summary>A browser session on the site: cookies, the last page, and WebForms postbacks.</summary>
    public class Browser
    {
        /// <summary>
        /// Shared across requests so the login cookie carries into later pages.
        /// </summary>
        readonly CookieContainer _cookies = new CookieContainer();
        public int Status;
        public string Location;
        public string Html = "";
        public byte[] Body;
        public string ContentType;
        /// <summary>
        /// Path of the last request. Post and Upload send back to it, even when the last response
        /// was a redirect.
        /// </summary>
        string _path;

        public Browser Get(string path) => Send(path, null, null);

        /// <summary>
        /// Fetches the login form first so its hidden fields go with the credentials, which are
        /// posted under their plain names.
        /// </summary>
        public Browser Login(string user, string password)
        {
            Get("Login.aspx");
            return Post(("txtUserName", user), ("txtPassword", password), ("btnLogin", "Ingresar"));
        }

        /// <summary>Posts the current page back with its hidden fields and the given ones.</summary>
        public Browser Post(params (string name, string value)[] fields)
        {
            // Given fields overwrite hidden ones of the same name, and a null value is sent as
            // empty.
            var form = HiddenFields();
            foreach (var f in fields)
                form[f.name] = f.value;
            var body = string.Join("&", form.Select(kv => WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value ?? "")));
            return Send(_path, Encoding.UTF8.GetBytes(body), "application/x-www-form-urlencoded");
        }

        /// <summary>__doPostBack(target, argument) on the current page.</summary>
        public Browser PostBack(string target, string argument = "", params (string name, string value)[] fields) =>
            Post(new[] { ("__EVENTTARGET", target), ("__EVENTARGUMENT", argument) }.Concat(fields).ToArray());

        /// <summary>Posts the current page with a file in the named FileUpload, as multipart/form-data.</summary>
        public Browser Upload(string fileField, string fileName, byte[] content, params (string name, string value)[] fields)
        {
            // A fresh GUID keeps the boundary different on each upload.
            var boundary = "----pelbenex" + Guid.NewGuid().ToString("N");
            var form = HiddenFields();
            foreach (var f in fields)
                form[f.name] = f.value;
            var stream = new MemoryStream();
            void Write(string s) { var b = Encoding.UTF8.GetBytes(s); stream.Write(b, 0, b.Length); }
            // Field values are written raw, without encoding, followed by the file part and then
            // the closing boundary with its trailing dashes.
            foreach (var kv in form)
                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{kv.Key}\"\r\n\r\n{kv.Value}\r\n");
            Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{fileField}\"; filename=\"{fileName}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            stream.Write(content, 0, content.Length);
            Write($"\r\n--{boundary}--\r\n");
            return Send(_path, stream.ToArray(), "multipart/form-data; boundary=" + boundary);
        }

        /// <summary>The UniqueID (name) of the first control on the page whose id ends with the given one.</summary>
        public string Name(string id) =>
            Regex.Match(Html, "name=\"([^\"]*\\$" + Regex.Escape(id) + ")\"").Groups[1].Value;

        Dictionary<string, string> HiddenFields()
        {
            var fields = new Dictionary<string, string>();
            // Only double-quoted attributes with type="hidden" are recognised. Values are
            // HTML-decoded, and a later input with the same name replaces an earlier one.
            foreach (Match m in Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>"))
            {
                var name = Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                if (name.Length > 0)
                    fields[name] = WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            return fields;
        }

        Browser Send(string path, byte[] body, string contentType)
        {
            // Recorded before the request, so the next post goes to this path.
            _path = path;
            var request = (HttpWebRequest)WebRequest.Create(Site.Url + path);
            request.CookieContainer = _cookies;
            // Redirects are not followed, so tests can check a 302 Status and its Location.
            request.AllowAutoRedirect = false;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (var s = request.GetRequestStream())
                    s.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            // An HTTP error status arrives as a WebException with a response, which is then
            // handled like a normal one. Failures with no response propagate.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
            using (response)
            using (var ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                Body = ms.ToArray();
                Status = (int)response.StatusCode;
                Location = response.Headers["Location"];
                ContentType = response.ContentType;
                // The body is always decoded as UTF-8 into Html, even for binary downloads, whose
                // raw bytes stay in Body.
                Html = Encoding.UTF8.GetString(Body);
            }
            return this;
        }
    }
}
