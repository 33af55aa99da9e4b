// Stand-in for a NetApp filer, a storage device that cannot be had here: it answers the ONTAPI calls
// of NetAppOntapAPI over HTTP on a loopback port from the records of a data file (filer.xml).
// Start: dotnet run --project stubs/Filer -- PORT USER PASSWORD [PAGESIZE]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Filer
{
    /// <summary>
    /// Serves the ONTAPI endpoint on 127.0.0.1 from a data file.
    /// </summary>
    public class StandInFiler : IDisposable
    {
        #region Attributes

        private const string Endpoint = "/servlets/netapp.servlets.admin.XMLrequest_filer";

        private const string InstanceList = "perf-object-instance-list-info-iter";

        private const string Instances = "perf-object-get-instances";

        private readonly HttpListener _listener = new HttpListener();

        private readonly XElement _data;

        private readonly string _authorization;

        private readonly int _pageSize;

        #endregion

        public StandInFiler(int port, string user, string password, string dataFile, int pageSize = 20)
        {
            _data = XElement.Load(dataFile);
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            _pageSize = pageSize;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add($"http://localhost:{port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            var data = Path.Combine(AppContext.BaseDirectory, "filer.xml");
            new StandInFiler(int.Parse(args[0]), args[1], args[2], data, args.Length > 3 ? int.Parse(args[3]) : 20);
            Console.WriteLine($"Stand-in filer on 127.0.0.1:{args[0]}; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                using (var response = context.Response)
                {
                    if (context.Request.Url.AbsolutePath != Endpoint)
                    {
                        response.StatusCode = 404;
                        continue;
                    }

                    if (context.Request.Headers["Authorization"] != _authorization)
                    {
                        response.StatusCode = 401;
                        continue;
                    }

                    var request = XElement.Load(new XmlTextReader(context.Request.InputStream) { Namespaces = false });
                    var reply = new XElement("netapp", new XAttribute("version", "1.3"), Answer(request.Elements().First()));
                    var body = Encoding.UTF8.GetBytes(reply.ToString());
                    response.ContentType = "text/xml";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        /// <summary>
        /// The results of a call: its records in the data, those of an -iter call filtered by its query and paged.
        /// </summary>
        private XElement Answer(XElement call)
        {
            var name = call.Name.LocalName;
            var data = _data.Elements(name == InstanceList ? Instances : name)
                .FirstOrDefault(d => d.Attributes().All(a => (string) call.Element(a.Name) == a.Value));
            if (data == null)
                return new XElement("results", new XAttribute("status", "failed"),
                    new XAttribute("reason", "Unable to find API: " + name), new XAttribute("errno", 13005));

            var results = new XElement("results", new XAttribute("status", "passed"));
            if (name == Instances)
            {
                var uuids = call.Descendants("instance-uuid").Select(u => u.Value).ToList();
                results.Add(new XElement("instances", data.Elements().Where(i => uuids.Contains((string) i.Element("uuid")))));
            }
            else if (name.EndsWith("-iter"))
            {
                var query = call.Element("query")?.Descendants().Where(q => !q.HasElements).ToList();
                // Query leaves match only an exact value or a lone "*"; ONTAPI query values also
                // take patterns and operators such as a trailing *, | or <.
                var records = data.Elements()
                    .Where(r => query == null || query.All(q => q.Value == "*" || r.Descendants(q.Name).Any(d => d.Value == q.Value)))
                    .Select(r => name == InstanceList ? new XElement("instance-info", r.Element("name"), r.Element("uuid")) : r)
                    .ToList();
                // The tag is read as an integer record offset and next-tag is sent as the next
                // offset, whereas a real ONTAPI filer returns next-tag as an opaque string to pass
                // back unchanged.
                var start = (int?) call.Element("tag") ?? 0;
                var max = (int?) call.Element("max-records") ?? _pageSize;
                var page = records.Skip(start).Take(max).ToList();
                if (page.Count > 0)
                    results.Add(new XElement("attributes-list", page));
                results.Add(new XElement("num-records", page.Count));
                if (start + max < records.Count)
                    results.Add(new XElement("next-tag", start + max));
            }
            else
                results.Add(data.Elements());

            return results;
        }
    }
}
