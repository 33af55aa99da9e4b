// Stand-in for NetApp.Manage, NetApp's management SDK, which no registry serves: only the members
// that NetAppOntapAPI calls, written from its callers. NaServer POSTs ONTAPI calls over HTTP(S).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Xml.Linq;

namespace NetApp.Manage
{
    /// <summary>
    /// An ONTAPI XML element: a name, a text content and child elements.
    /// </summary>
    public class NaElement
    {
        private readonly string _name;

        private string _content;

        private readonly List<NaElement> _children = new List<NaElement>();

        public NaElement(string name)
        {
            _name = name;
        }

        public string GetName()
        {
            return _name;
        }

        public string GetContent()
        {
            return _content;
        }

        public void SetContent(string content)
        {
            _content = content;
        }

        public List<NaElement> GetChildren()
        {
            return _children;
        }

        public void AddChildElement(NaElement child)
        {
            _children.Add(child);
        }

        public void AddNewChild(string name, string content)
        {
            var child = new NaElement(name);
            child.SetContent(content);
            AddChildElement(child);
        }

        /// <summary>
        /// Returns the first child of that name, or null when there is none.
        /// </summary>
        public NaElement GetChildByName(string name)
        {
            return _children.FirstOrDefault(c => c.GetName() == name);
        }

        /// <summary>
        /// Returns the content of the first child of that name, or null when there is none.
        /// </summary>
        public string GetChildContent(string name)
        {
            return GetChildByName(name)?.GetContent();
        }

        /// <summary>
        /// Returns the element as indented XML, each line starting with indent.
        /// </summary>
        public string ToPrettyString(string indent)
        {
            return indent + ToXElement(XNamespace.None).ToString().Replace("\n", "\n" + indent);
        }

        internal XElement ToXElement(XNamespace ns)
        {
            return new XElement(ns + _name, _content, _children.Select(c => c.ToXElement(ns)));
        }

        internal static NaElement FromXElement(XElement element)
        {
            var result = new NaElement(element.Name.LocalName);
            if (element.HasElements)
                element.Elements().ToList().ForEach(e => result.AddChildElement(FromXElement(e)));
            else
                result.SetContent(element.Value);
            return result;
        }
    }

    /// <summary>
    /// A connection to a filer that invokes ONTAPI calls.
    /// </summary>
    public class NaServer
    {
        public enum SERVER_TYPE { FILER }

        public enum TRANSPORT_TYPE { HTTP, HTTPS }

        public enum AUTH_STYLE { LOGIN_PASSWORD }

        private static readonly XNamespace Namespace = "http://www.netapp.com/filer/admin";

        private readonly string _host;

        private readonly string _version;

        private string _user;

        private string _password;

        public SERVER_TYPE ServerType { get; set; }

        public TRANSPORT_TYPE TransportType { get; set; }

        public int Port { get; set; }

        public AUTH_STYLE Style { get; set; }

        /// <summary>
        /// Timeout of a call in milliseconds.
        /// </summary>
        public int TimeOut { get; set; }

        public NaServer(string host, int major, int minor)
        {
            _host = host;
            _version = major + "." + minor;
        }

        public void SetAdminUser(string user, string password)
        {
            _user = user;
            _password = password;
        }

        /// <summary>
        /// POSTs the call to the filer with the TLS versions of ServicePointManager and returns the reply's results.
        /// </summary>
        /// <exception cref="NaAuthException">The filer refused the user or password.</exception>
        /// <exception cref="NaApiFailedException">The filer answered the call with status failed.</exception>
        public NaElement InvokeElem(NaElement request)
        {
            var body = new XElement(Namespace + "netapp", new XAttribute("version", _version), request.ToXElement(Namespace));
            var scheme = TransportType == TRANSPORT_TYPE.HTTPS ? "https" : "http";
            var message = new HttpRequestMessage(HttpMethod.Post,
                $"{scheme}://{_host}:{Port}/servlets/netapp.servlets.admin.XMLrequest_filer")
            {
                Content = new StringContent(body.ToString(), Encoding.UTF8, "text/xml")
            };
            message.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(_user + ":" + _password)));

            var handler = new SocketsHttpHandler();
            handler.SslOptions.EnabledSslProtocols = (SslProtocols) ServicePointManager.SecurityProtocol;
            using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(TimeOut) })
            using (var response = client.Send(message))
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new NaAuthException("Authorization failed: HTTP 401");
                response.EnsureSuccessStatusCode();

                var results = XElement.Load(response.Content.ReadAsStream()).Elements()
                    .First(e => e.Name.LocalName == "results");
                if ((string) results.Attribute("status") == "failed")
                    throw new NaApiFailedException((string) results.Attribute("reason"));
                return NaElement.FromXElement(results);
            }
        }
    }

    /// <summary>
    /// Thrown when a call fails on the filer.
    /// </summary>
    public class NaApiFailedException : Exception
    {
        public NaApiFailedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when the filer refuses the user or password.
    /// </summary>
    public class NaAuthException : Exception
    {
        public NaAuthException(string message) : base(message)
        {
        }
    }
}
