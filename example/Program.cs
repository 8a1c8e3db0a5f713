/*
 * Runs the example site without IIS. Main reads --port and --roles, creates an ASP.NET application
 * domain rooted in the folder above the executable's, and calls Host.Listen on the proxy it gets
 * back. Listen never returns: it loops over HttpListener contexts on the loopback address and
 * wraps each in a WorkerRequest for HttpRuntime. WorkerRequest maps the runtime's calls onto that
 * context and buffers the body in memory. On the final flush it writes the body, closes the
 * response and sets Done, and the loop waits on Done before taking the next request, so requests
 * run one after another.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Example
{
    /// <summary>
    /// The site's web server: hosts the example folder as an ASP.NET application in this process and
    /// answers an HttpListener on 127.0.0.1. Usage: Example.exe --port 8080 [--roles CmsAdmins,CmsEditors]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Gives the argument that follows the first occurrence of name, or null when name is
            // absent or is the last argument: for "--port 9000" it gives "9000".
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            var port = int.Parse(Option("--port") ?? "8080");
            // Empty entries are dropped, so "CmsAdmins,,CmsEditors" gives two roles, and a missing
            // --roles gives none, which means anonymous requests.
            var roles = (Option("--roles") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Two GetDirectoryName calls: the assembly's own folder, then its parent, which
            // becomes the application's physical root.
            var site = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Program).Assembly.Location));
            // The Host instance is created in the new application domain, and the cast works on
            // the remoting proxy returned for it.
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            host.Listen(port, roles);
        }
    }

    /// <summary>
    /// Lives in the application's domain and passes each request to the ASP.NET runtime, one at a time.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        /// <summary>
        /// A null lifetime service gives the remoting proxy an unlimited lease, so Main's proxy
        /// does not expire while Listen runs.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        public void Listen(int port, string[] roles)
        {
            // Set here, in the application's domain, because that is where Global runs; a value
            // set in Main's domain would not be seen by it.
            Global.Roles = roles;
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{port}/ as {(roles.Any() ? string.Join(", ", roles) : "anonymous")}");

            while (true)
            {
                var request = new WorkerRequest(listener.GetContext(), port);
                // ProcessRequest can return before the response is complete, so the wait on Done,
                // set by the final FlushResponse, keeps at most one request in flight.
                HttpRuntime.ProcessRequest(request);
                request.Done.WaitOne();
            }
        }
    }

    /// <summary>
    /// One request from the listener; the response's bytes are passed on as they are.
    /// </summary>
    public class WorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext _context;
        private readonly int _port;
        /// <summary>
        /// Collects every SendResponseFromMemory call so the full length is known before anything
        /// is written to the listener.
        /// </summary>
        private readonly MemoryStream _body = new MemoryStream();

        public WorkerRequest(HttpListenerContext context, int port)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            _context = context;
            _port = port;
        }

        public ManualResetEvent Done { get; } = new ManualResetEvent(false);

        public override string GetHttpVerbName() => _context.Request.HttpMethod;

        public override string GetRawUrl() => _context.Request.RawUrl;

        public override string GetUriPath() => _context.Request.Url.AbsolutePath;

        public override string GetFilePath() => GetUriPath();

        /// <summary>
        /// The whole path is the file path, so no part of it is treated as path info.
        /// </summary>
        public override string GetPathInfo() => "";

        public override int GetLocalPort() => _port;

        public override string GetKnownRequestHeader(int index) => _context.Request.Headers[GetKnownRequestHeaderName(index)];

        public override string GetUnknownRequestHeader(string name) => _context.Request.Headers[name];

        /// <summary>
        /// Only the code is passed on; the listener uses its own description.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) => _context.Response.StatusCode = statusCode;

        public override void SendKnownResponseHeader(int index, string value) => SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);

        public override void SendUnknownResponseHeader(string name, string value)
        {
            // Content-Type goes through the listener's ContentType property rather than its header
            // collection.
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
            {
                _context.Response.ContentType = value;
            }
            else if (!WebHeaderCollection.IsRestricted(name, true))
            {
                _context.Response.Headers[name] = value;
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length) => _body.Write(data, 0, length);

        /// <summary>
        /// The runtime's last flush ends the response.
        /// </summary>
        public override void FlushResponse(bool finalFlush)
        {
            // Flushes before the last are ignored, so the body keeps accumulating in _body.
            if (!finalFlush)
            {
                return;
            }

            // The length must be set before the body is written to the output stream.
            _context.Response.ContentLength64 = _body.Length;
            _body.WriteTo(_context.Response.OutputStream);
            _context.Response.Close();
            Done.Set();
        }
    }
}
