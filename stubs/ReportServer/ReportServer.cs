// Stand-in for the Reporting Services 2005 web service (it can't run here): SOAP 1.1 on
// 127.0.0.1, answering the web methods the program's proxy calls from a folder that is the
// catalog root. A sub-folder is a Folder; a file is a Report (.rdl), DataSource (.rds), Model
// (.smdl) or, under any other extension, a Resource named with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace ReportServerStandIn
{
    public class ReportServer : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";
        static readonly XNamespace ErrorNs = "http://www.microsoft.com/sql/reportingservices";
        static readonly Dictionary<string, string> Extensions = new Dictionary<string, string>
        {
            { ".rdl", "Report" }, { ".rds", "DataSource" }, { ".smdl", "Model" }
        };

        readonly HttpListener listener = new HttpListener();
        readonly string root;

        /// <summary>Port 0 takes a free one.</summary>
        public ReportServer(int port, string root)
        {
            this.root = root;
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/ReportServer/");
        }

        public int Port { get; private set; }

        public string Url { get { return "http://127.0.0.1:" + Port + "/ReportServer/ReportService2005.asmx"; } }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Handle(HttpListenerContext context)
        {
            XElement answer;
            try
            {
                // Any caller is answered with no check of its credentials, unlike the real
                // service, which requires Windows authentication and checks item permissions.
                XElement request = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                answer = new XElement(Ns + (request.Name.LocalName + "Response"), Answer(request));
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                string code = ex is CatalogException ? ((CatalogException)ex).Code : "rsInternalError";
                answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message),
                    new XElement("detail", new XElement(ErrorNs + "ErrorCode", code), new XElement(ErrorNs + "Message", ex.Message)));
                context.Response.StatusCode = 500;
            }
            XDocument envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer)));
            context.Response.ContentType = "text/xml; charset=utf-8";
            using (Stream output = context.Response.OutputStream)
                envelope.Save(output);
        }

        IEnumerable<XElement> Answer(XElement request)
        {
            Func<string, string> arg = name => (string)request.Element(Ns + name);
            switch (request.Name.LocalName)
            {
                case "ListChildren":
                    // The Recursive argument is ignored and only Name, Path and Type are sent,
                    // unlike the real service, which lists the whole subtree when Recursive is
                    // true and fills more fields per item.
                    return new[] { new XElement(Ns + "CatalogItems", Items(arg("Item")).Select(i =>
                        new XElement(Ns + "CatalogItem", new XElement(Ns + "Name", i.Name), new XElement(Ns + "Path", i.Path), new XElement(Ns + "Type", i.Type)))) };
                case "GetReportDefinition":
                    return new[] { new XElement(Ns + "Definition", Convert.ToBase64String(File.ReadAllBytes(Find(arg("Report"), "Report").File))) };
                case "GetModelDefinition":
                    return new[] { new XElement(Ns + "Definition", Convert.ToBase64String(File.ReadAllBytes(Find(arg("Model"), "Model").File))) };
                case "GetResourceContents":
                    Item resource = Find(arg("Resource"), "Resource");
                    return new[] { new XElement(Ns + "Contents", Convert.ToBase64String(File.ReadAllBytes(resource.File))), new XElement(Ns + "MimeType", MimeMapping.GetMimeMapping(resource.Name)) };
                case "GetDataSourceContents":
                    // Whatever the .rds file holds is sent back, a stored password included,
                    // unlike the real service, which never returns a data source password.
                    return new[] { new XElement(Ns + "Definition", XElement.Load(Find(arg("DataSource"), "DataSource").File).Elements()) };
                // The Properties argument of every create method is ignored, unlike the real
                // service, which stores the properties given with a new item.
                case "CreateFolder":
                    Directory.CreateDirectory(Create(arg("Parent"), arg("Folder"), true));
                    return new XElement[0];
                case "CreateReport":
                    File.WriteAllBytes(Create(arg("Parent"), arg("Report"), arg("Overwrite") != "true") + ".rdl", Convert.FromBase64String(arg("Definition")));
                    return new XElement[0];
                case "CreateModel":
                    File.WriteAllBytes(Create(arg("Parent"), arg("Model"), true) + ".smdl", Convert.FromBase64String(arg("Definition")));
                    return new XElement[0];
                case "CreateResource":
                    File.WriteAllBytes(Create(arg("Parent"), arg("Resource"), arg("Overwrite") != "true"), Convert.FromBase64String(arg("Contents")));
                    return new XElement[0];
                case "CreateDataSource":
                    new XElement(Ns + "DataSourceDefinition", request.Element(Ns + "Definition").Elements()).Save(Create(arg("Parent"), arg("DataSource"), arg("Overwrite") != "true") + ".rds");
                    return new XElement[0];
                default:
                    throw new CatalogException("rsOperationNotSupported", "The stand-in has no web method " + request.Name.LocalName + ".");
            }
        }

        class Item
        {
            public string Name, Path, Type, File;
        }

        string Local(string path)
        {
            return System.IO.Path.Combine(root, path.Trim('/').Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        List<Item> Items(string folderPath)
        {
            string folder = Local(folderPath);
            if (!Directory.Exists(folder))
                throw new CatalogException("rsItemNotFound", "The item '" + folderPath + "' cannot be found.");
            string prefix = folderPath.TrimEnd('/') + "/";
            List<Item> items = Directory.GetDirectories(folder).OrderBy(d => d)
                .Select(d => new Item { Name = Path.GetFileName(d), Type = "Folder", File = d }).ToList();
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                string type;
                bool known = Extensions.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out type);
                items.Add(new Item { Name = known ? Path.GetFileNameWithoutExtension(file) : Path.GetFileName(file), Type = known ? type : "Resource", File = file });
            }
            items.ForEach(i => i.Path = prefix + i.Name);
            return items;
        }

        Item Find(string path, string type)
        {
            int slash = path.LastIndexOf('/');
            Item item = Items(slash <= 0 ? "/" : path.Substring(0, slash)).FirstOrDefault(i => i.Path == path && i.Type == type);
            if (item == null)
                throw new CatalogException("rsItemNotFound", "The item '" + path + "' cannot be found.");
            return item;
        }

        /// <summary>
        /// The local path of a new item: its parent must be there, and an item of that name must
        /// not, unless it may be overwritten.
        /// </summary>
        string Create(string parent, string name, bool mustBeNew)
        {
            List<Item> siblings = Items(parent);
            if (mustBeNew && siblings.Any(i => i.Name == name))
                throw new CatalogException("rsItemAlreadyExists", "The item '" + parent.TrimEnd('/') + "/" + name + "' already exists.");
            return Path.Combine(Local(parent), name);
        }

        class CatalogException : Exception
        {
            public CatalogException(string code, string message) : base(message) { Code = code; }

            public string Code { get; private set; }
        }
    }
}
