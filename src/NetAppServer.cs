using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NetApp.Manage;
using NetAppUtils;
using Paessler.Config;
using Paessler.Logging;

namespace NetAppOntapAPI
{
    public class NetAppServer
    {
        #region Attributes

        private const string AttributesList = "attributes-list";

        private readonly bool _logging;

        private bool _connected;

        /// <summary>
        /// Order matters: Init walks this list by index _runner, starting with Tls12, and Connect
        /// switches on these exact strings.
        /// </summary>
        private readonly List<string> _tls = new List<string>
        {
            "Tls12",
            "Tls11",
            "Tls",
            "Ssl3"
        };

        private NaServer _filer;

        /// <summary>
        /// Index into _tls for the current connection attempt.
        /// </summary>
        private int _runner;

        #endregion

        #region Properties

        public string Host { get; }

        public int Port { get; }

        public string User { get; }

        public string Password { get; }

        public bool Protocol { get; }

        public int VersionGeneration { get; private set; }
        public int VersionMajor { get; private set; }
        public int VersionMinor { get; private set; }

        public int Timeout { get; }

        public Logger Log { get; }

        #endregion

        #region Constructors

        public NetAppServer(Config config, ref Logger log)
        {
            Host = config["Host"] as string;
            // Config keys are read exactly as written, including the lowercase "port". The int
            // casts throw InvalidCastException unless the stored value is a boxed int. https goes
            // through Convert.ToBoolean, so a string such as "true" is accepted too.
            Port = (int) config["port"];
            User = config["User"] as string;
            Password = config["Password"] as string;
            Protocol = Convert.ToBoolean(config["https"]);
            Timeout = (int) config["Timeout"];
            Log = log;
            // Logging is decided once here. When no logger is given, debug output in Init and
            // InvokeElement stays off for the object's lifetime.
            _logging = Log != null;
            // Init must run first because LogVersionInfos sends requests through _filer.
            // LogVersionInfos also fills the version properties, so they are set by the time the
            // constructor returns.
            Init();
            LogVersionInfos();
        }

        public NetAppServer(ref Logger log) : this(Config.Instance, ref log)
        {
        }

        #endregion

        /// <summary>
        /// Method to request general information about the NetApp filer connection.
        /// </summary>
        /// <returns>String with the port and the transport type of the connection.</returns>
        public string Info()
        {
            // Needs _filer, which exists once the constructor has returned.
            return $"Port: {_filer.Port} TransportType: {_filer.TransportType}";
        }

        /// <summary>
        /// Method to retrieve the NetApp OS version of the filer.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) that contains system version information.</returns>
        public Dictionary<string, string> getVersion()
        {
            var xmloutput = Invoke(API.GetSystemVersion());

            return API.convertToDictionary(xmloutput, API.CounterClass.Version);
        }

        /// <summary>
        /// Method to receive the API version from the responding NetApp filer server.
        /// </summary>
        /// <returns>Dictionary that contains the DataONTAP API version number, e.g. 1.3.</returns>
        public Dictionary<string, string> getAPIVersion()
        {
            var xmloutput = Invoke(API.GetOntapiVersion());
            return API.convertToDictionary(xmloutput, API.CounterClass.API);
        }

        /// <summary>
        /// Method returns the performance data of the disk determined by uuid.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) that contains instance info.</returns>
        public Dictionary<string, string> getDiskCounter(string uuid)
        {
            var xmloutput = Invoke(API.GetPerfObj(API.NetAppObjects.Disk, uuid));
            return API.convertToDictionary(xmloutput, API.CounterClass.Instance);
        }

        /// <summary>
        /// Method returns the IO performance data determined by uuid.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) that contains instance info.</returns>
        public Dictionary<string, string> getIOCounter(string uuid)
        {
            var xmloutput = Invoke(API.GetPerfObj(API.NetAppObjects.IO, uuid));
            return API.convertToDictionary(xmloutput, API.CounterClass.Instance);
        }


        /// <summary>
        /// Method to get cluster information like disks and performance data which have to be parsed.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) with attributes that represent clusters.</returns>
        public Dictionary<string, string> getSystemCounter(string uuid)
        {
            /// Step 1. Get System node with uuid
            var counterSystem = Invoke(API.GetSystemNode(uuid));

            /// Step 2. Get Performance data
            var rootPerfSystem = Invoke(API.GetPerfObj(API.NetAppObjects.System, uuid));

            // env must contain "node", because the spare disk queries in steps 3 and 4 depend on
            // it; this parse has to come before them.
            var env = API.convertToDictionary(counterSystem, API.CounterClass.Details, uuid);
            var counter = API.convertToDictionary(rootPerfSystem, API.CounterClass.Instance);

            /// Step 3. Get spare disk low list and parse it
            var counterSpareLow = Invoke(API.CheckSpareDisks(env["node"]));
            // Dictionary.Add throws on a repeated key. spareDisks and the spare disk keys must not
            // clash with the performance counters, and the merged counters must not clash with the
            // node details.
            counter.Add("spareDisks", counterSpareLow.GetChildContent("is-spare-low"));

            /// Step 4. Get Spare Disk list
            var rootSpare = Invoke(API.GetSpareDisks(env["node"]));
            //parsing disk api data
            var counterSpare = API.convertToDictionary(rootSpare, API.CounterClass.SpareDisks);
            counterSpare.ToList().ForEach(x => counter.Add(x.Key, x.Value));
            counter.ToList().ForEach(x => env.Add(x.Key, x.Value));
            // The result is node details, performance counters and spare disk data in one
            // dictionary.
            return env;
        }

        /// <summary>
        /// Method to get aggregate information and performance data that have to be parsed.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) with attributes that represent aggregates.</returns>
        public Dictionary<string, string> getAggrCounter(string uuid)
        {
            //query performance api data
            var rootPerfAggregate = Invoke(API.GetPerfObj(API.NetAppObjects.Aggregate, uuid));
            var counterAggr = Invoke(API.GetAggregate(uuid));

            var counter = API.convertToDictionary(rootPerfAggregate, API.CounterClass.Instance);
            var attrDic = API.convertToDictionary(counterAggr, API.CounterClass.Aggregate, uuid);

            // Performance counters are added onto the aggregate attributes; a shared key makes Add
            // throw.
            counter.ToList().ForEach(x => attrDic.Add(x.Key, x.Value));
            return attrDic;
        }

        /// <summary>
        /// Method to get nic performance data that have to be parsed.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) with attributes that represent nics.</returns>
        public Dictionary<string, string> getNicCounter(string uuid)
        {
            //query performance api data
            var counterNicApiData = Invoke(API.GetPerfObj(API.NetAppObjects.Nic, uuid));
            return API.convertToDictionary(counterNicApiData, API.CounterClass.Instance);
        }

        /// <summary>
        /// Method to get physical port information that have to be parsed.
        /// </summary>
        public Dictionary<string, string> GetPhysicalPortInfo(string uuid)
        {
            var inputPhysPortInfo = Invoke(API.GetNicInfo(uuid));
            return API.convertToDictionary(inputPhysPortInfo, API.CounterClass.NicInfo);
        }

        /// <summary>
        /// Method to request nic instances from the NetApp devices. 
        /// </summary>    
        /// <returns>Dictionary (oid, data pair) with the name and uuid of the available instances</returns>
        public Dictionary<string, string> getNicInstances()
        {
            //execute
            var input = Invoke(API.ListPerfObj(API.NetAppObjects.Nic));
            var counter = API.convertToDictionary(input, API.CounterClass.Nic);

            //Will return a list of information interfaces, example:
            //  e3a
            //  e3b
            //  e3c
            // so let's add the "up/down" status during the instance discovery

            var attrDic = new Dictionary<string, string>();
            foreach (var c in counter)
            {
                var portInfo = GetPhysicalPortInfo(c.Value);
                var linkStatus = portInfo.TryGetValue("link-status", out var status) ? status : "";
                // The value has the form "<link-status>|<uuid>", or "|<uuid>" when the port info
                // has no link-status. This costs one extra request per NIC.
                attrDic.Add(c.Key, linkStatus + "|" + c.Value);
            }

            return attrDic;
        }

        /// <summary>
        /// Method to get instances names and their uuids.
        /// </summary>
        /// <param name="obj">Requested instance.</param>
        /// <returns>Dictionary (oid, data pair) with a list of instances.</returns>
        public Dictionary<string, string> getInstances(API.NetAppObjects obj)
        {
            var input = Invoke(API.ListPerfObj(obj));
            return API.convertToDictionary(input, API.CounterClass.Generic);
        }


        /// <summary>
        /// Method to get volume information that have to be parsed.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) with attributes that represent volumes.</returns>
        public Dictionary<string, string> getVolumeCounter(string uuid)
        {
            //query xml data
            var counterVol = Invoke(API.GetVolume(uuid));
            // A count of "0" means the uuid matches no volume. This is raised as an API failure
            // whose message asks the user to recreate the sensor.
            if (counterVol.GetChildContent("num-records").Equals("0"))
                throw new NaApiFailedException("Wrong UUID: To continue monitoring, please create this sensor anew.");

            return API.convertToDictionary(counterVol, API.CounterClass.Details);
        }

        /// <summary>
        /// Method to get list of volumes.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) with attributes that represent volumes.</returns>
        public Dictionary<string, string> getVolumes()
        {
            // "*" requests every volume.
            return API.convertToDictionary(Invoke(API.GetVolume("*")), API.CounterClass.Volume);
        }

        /// <summary>
        /// Retrieves all luns as fallback in case the specific lun cannot be found.
        /// </summary>
        /// <param name="uuid">the uuid of the lun you are looking for.</param>
        /// <returns>Element (get-iter with xmloutput).</returns>
        private NaElement getLunCounterFallback(string uuid)
        {
            //query xml data
            var rootLun = Invoke(API.GetLuns("*"));
            //create xml data tag results to hold attribute luns
            var resultTag = new NaElement("results");
            //create xml data tag attribute
            var attributeList = new NaElement(AttributesList);
            // Wraps the matching luns in the same results/attributes-list shape as a list
            // response, so convertToDictionary with Details parses it like a direct lookup. With
            // no match the list stays empty.
            resultTag.AddChildElement(attributeList);
            //parse lun data: only lun containing needed uuid will be added to attributes
            foreach (var lun in rootLun.GetChildByName(AttributesList).GetChildren())
                if (uuid == lun.GetChildContent("uuid"))
                    attributeList.AddChildElement(lun);
            return resultTag;
        }

        /// <summary>
        /// Method to get lun information that have to be parsed.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) with attributes that represent luns.</returns>
        public Dictionary<string, string> getLunCounter(string uuid)
        {
            Dictionary<string, string> counterLun;
            // Any failure of the direct lookup switches to listing every lun and filtering by uuid
            // locally, not only a uuid the filer cannot find.
            try
            {
                //query xml data
                var rootLun = Invoke(API.GetLuns(uuid));
                counterLun = API.convertToDictionary(rootLun, API.CounterClass.Details);
            }
            catch (Exception e)
            {
                // NOTE this is a fallback since of some cases if a specific uuid is used to fetch details the filer is not able to find the uuid.
                Log?.Info("getting lun by uuid failed for '" + uuid + "'");
                Log?.Info($"Exception: {e}");
                Log?.Info("try to get all luns as fallback");
                //get all luns
                var rootLunFallback = getLunCounterFallback(uuid);
                counterLun = API.convertToDictionary(rootLunFallback, API.CounterClass.Details);
            }

            //query xml data
            var rootLunInfo = Invoke(API.GetLunInfo(counterLun["path"]));
            // A num-records of "0" means there is no extra info for this path, and the lun details
            // are returned alone.
            if (!rootLunInfo.GetChildContent("num-records").Equals("0"))
            {
                var counterLunInfo = API.convertToDictionary(rootLunInfo, API.CounterClass.Details);
                // Add throws on a key that is already present. path is surely in counterLun since
                // it was just read, and vserver and block-size are dropped the same way so the lun
                // details supply them.
                counterLunInfo.Remove("path");
                counterLunInfo.Remove("vserver");
                counterLunInfo.Remove("block-size");
                counterLunInfo.ToList().ForEach(x => counterLun.Add(x.Key, x.Value));
            }

            return counterLun;
        }

        /// <summary>
        /// Method to get all luns.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) containing details of all luns</returns>
        public Dictionary<string, string> getLuns()
        {
            //query xml data
            var counterLuns = Invoke(API.GetLuns("*"));

            // When there are no luns, an empty dictionary is returned instead of parsing an empty
            // list.
            if (counterLuns.GetChildContent("num-records").Equals("0"))
                return new Dictionary<string, string>();

            //parsing lun api data
            return API.convertToDictionary(counterLuns, API.CounterClass.Lun);
        }


        /// <summary>
        /// Method to get lif counter.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) with attributes that represent logical interfaces.</returns>
        public Dictionary<string, string> GetLifCounter(string uuid)
        {
            //query xml data
            var input = Invoke(API.GetPerfObj(API.NetAppObjects.Lif, uuid));
            //parsing lif api data
            return API.convertToDictionary(input, API.CounterClass.Instance);
        }

        /// <summary>
        /// Method to get network interface information that have to be parsed.
        /// </summary>
        /// <returns>Dictionary (oid, data pair) with attributes that represent lifs.</returns>
        public Dictionary<string, string> GetNetworkInterfaceInfo(string interfaceName)
        {
            var counterInterface = Invoke(API.GetNetworkInterfaces(interfaceName));
            //parsing network interface api data
            return API.convertToDictionary(counterInterface, API.CounterClass.NetInterfacesInfo);
        }

        /// <summary>
        /// Gets all snapshots for volume.
        /// </summary>
        public Dictionary<string, string> getVolumeSnapshots(string volumeUUID)
        {
            var counterVol = Invoke(API.GetVolumeSnapshots(volumeUUID));
            return API.convertToDictionary(counterVol, API.CounterClass.Snapshot);
        }

        public Dictionary<string, string> GetSnapMirrorInfo(string uniqueId)
        {
            var snapmirrorData = Invoke(API.GetSnapMirror(uniqueId));
            var snapMirrorInfo = new Dictionary<string, string>();
            // These defaults make every key present even when the filer omits a field; "-1" and
            // "Unknown" mark values that were not reported.
            snapMirrorInfo["is-healthy"] = "false";
            snapMirrorInfo["lag-time"] = "-1";
            snapMirrorInfo["unhealthy-reason"] = "Unknown";
            snapMirrorInfo["last-transfer-duration"] = "-1";
            snapMirrorInfo["last-transfer-size"] = "-1";
            snapMirrorInfo["last-transfer-error"] = "";
            snapMirrorInfo["last-transfer-type"] = "";
            snapMirrorInfo["last-transfer-end-timestamp"] = "-1";
            snapMirrorInfo["relationship-status"] = "0";
            snapMirrorInfo["resync-failed-count"] = "-1";
            snapMirrorInfo["update-failed-count"] = "-1";
            snapMirrorInfo["mirror-state"] = "Unknown";
            snapMirrorInfo["policy-type"] = "Unknown";

            var attributesList = snapmirrorData.GetChildByName(AttributesList);
            // A response without attributes-list means no relation matched uniqueId.
            if (attributesList == null) throw new Exception("SnapMirror not found");

            // Filer values overwrite the defaults by element name, and names outside the default
            // set are added as new keys.
            foreach (var element in attributesList.GetChildByName("snapmirror-info").GetChildren())
                snapMirrorInfo[element.GetName()] = element.GetContent();

            // A value of "-1", whether the default or sent by the filer, is left unconverted.
            if (snapMirrorInfo["last-transfer-end-timestamp"] != "-1")
            {
                var endTimestamp =
                    Utils.FromUnixTime(Convert.ToInt64(snapMirrorInfo["last-transfer-end-timestamp"]));
                var diff = DateTime.Now.ToUniversalTime().Subtract(endTimestamp);
                // From here on the key holds whole hours since the last transfer ended, with
                // minutes truncated. For example, a difference of 2 days 3 hours 50 minutes gives
                // 51.
                snapMirrorInfo["last-transfer-end-timestamp"] = (diff.Hours + diff.Days * 24).ToString();
            }

            return snapMirrorInfo;
        }

        public Dictionary<string, string> GetSnapMirrors()
        {
            var xmloutput = Invoke(API.GetSnapMirror(""));
            var snapMirrors = new Dictionary<string, string>();
            var attributesList = xmloutput.GetChildByName(AttributesList);
            if (attributesList == null) throw new Exception("No SnapMirrors found");

            foreach (var element in attributesList.GetChildren())
            {
                var source = element.GetChildByName("source-location").GetContent();
                var dest = element.GetChildByName("destination-location").GetContent();
                var type = element.GetChildByName("relationship-type").GetContent();
                // The value joins source, destination and relationship type with "||", so the full
                // relation can be recovered from it.
                var unique = $"{source}||{dest}||{type}";
                // Load-sharing relations are keyed by source and destination, e.g. "src::dst::LS";
                // all others by destination and short type, e.g. "dst::DP". Dictionary.Add throws
                // ArgumentException if two relations produce the same key.
                if (type == "load_sharing") // inner volume relation unique id
                    snapMirrors.Add($"{source}::{dest}::{getRelationshipShort(type)}", unique);
                else
                    snapMirrors.Add($"{dest}::{getRelationshipShort(type)}", unique);
            }

            return snapMirrors;
        }

        /// <summary>
        /// Maps relationship types to short labels; unknown types are returned unchanged.
        /// </summary>
        private string getRelationshipShort(string type)
        {
            switch (type)
            {
                case "data_protection":
                    return "DP";
                case "load_sharing":
                    return "LS";
                case "vault":
                    return "Vault";
                case "restore":
                    return "Restore";
                case "transition_data_protection":
                    return "TDP";
                case "extended_data_protection":
                    return "XDP";
                default:
                    return type;
            }
        }


        /// <summary>
        /// Invoke a Filer call represented by an NaElement.
        /// </summary>
        /// <param name="call">XML request.</param>
        /// <returns>NaElement that contains the API response.</returns>
        protected virtual NaElement InvokeElement(NaElement call)
        {
            // The full request and response XML is logged at debug level, including the complete
            // list from each page.
            if (_logging)
                Log.Debug("Sent request:\n " + call.ToPrettyString(""));

            var retval = _filer.InvokeElem(call);

            if (_logging)
                Log.Debug("Received response:\n " + retval.ToPrettyString(""));

            return retval;
        }


        /// <summary>
        /// Invoke a filer call represented by an NaElement
        /// </summary>
        /// <param name="call">NaElement XML request.</param>
        /// <param name="listTag">XML tag for list, default: attributes-list.</param>
        /// <returns>XML response.</returns>
        protected virtual NaElement Invoke(NaElement call, string listTag = AttributesList)
        {
            NaElement retval = null;
            NaElement lastResult = null;

            // Paging loop. The first call always runs because retval is null, and later calls run
            // only while the last response carries a next-tag element. Each later page's list
            // children are appended to the list of the first response, which is the one returned.
            // Other children of the result, such as num-records and next-tag, keep the first
            // page's values.
            while (HasNextTag(lastResult) || retval == null)
            {
                // On the first pass lastResult is null and the call goes out unchanged. After
                // that, the call element itself gains or updates a tag child, so the same
                // NaElement is changed from page to page.
                SetNextTag(call, lastResult);
                lastResult = InvokeElement(call);

                if (retval == null)
                {
                    retval = lastResult;
                    continue;
                }

                var sourceList = lastResult.GetChildByName(listTag);

                // A later page without the list tag ends paging and keeps what has been collected
                // so far.
                if (sourceList == null)
                    break;

                var destList = retval.GetChildByName(listTag);

                foreach (var element in sourceList.GetChildren())
                    destList.AddChildElement(element);
            }

            return retval;
        }


        #region Connection

        /// <summary>
        /// Method to open a connection to the filer, trying TLS v1.2, then TLS v1.1; TLS v1.0 and SSL 3 are refused.
        /// </summary>
        private void Init()
        {
            // Each pass tries the TLS setting at index _runner of _tls, and any failure other than
            // authentication moves on to the next entry. Entries 2 and 3 always fail in Connect
            // with NotSupportedException, so only Tls12 and Tls11 ever reach the filer. Once index
            // 3 has failed, the finally block raises the general connection error.
            while (_runner <= 3 && !_connected)
            {
                try
                {
                    if (_logging)
                        Log.Debug("Connection to filer with " + _tls[_runner]);
                    Connect(Host, Port, User, Password, Protocol, Timeout);
                    // Connect only builds the client object. This version request is the first
                    // round trip, so a connection counts as working only once this succeeds with
                    // the current TLS setting.
                    getVersion();
                    if (_logging)
                        Log.Debug("Connection successful with " + _tls[_runner]);
                    _connected = true;
                }
                catch (NaAuthException e)
                {
                    // Wrong credentials fail the same way under every TLS setting, so the loop
                    // stops at once and rethrows instead of trying the next entry.
                    _runner = 0;
                    Log?.Error("Authentication failed: " + e.Message);
                    throw;
                }
                catch (Exception e)
                {
                    if (_logging)
                        Log.Debug("Failed to setup connection: " + e.Message);
                    _runner++;
                    if (_logging)
                        Log.Debug("Changing TLS version to " + _tls[_runner]);
                }
                finally
                {
                    // The finally block also runs after a success and after the authentication
                    // rethrow. In both cases _runner is 3 or below, so this fires only when every
                    // entry has failed.
                    if (_runner > 3)
                        throw new Exception("Failed opening connection to Filer, check TLS settings");
                }
            }
        }


        /// <summary>
        /// Opens a new connection to the filer
        /// </summary>
        /// <param name="host">Filer hostname or IP address</param>
        /// <param name="port">Filer port</param>
        /// <param name="user">Filer user name</param>
        /// <param name="password">Filer password</param>
        /// <param name="protocol">HTTP protocol</param>
        /// <param name="timeout">IO timeout</param>
        private void Connect(string host, int port, string user, string password, bool protocol, int timeout)
        {
            switch (_tls[_runner])
            {
                case "Tls12":
                    // SecurityProtocol is a process-wide static, so this choice also applies to
                    // every other HTTPS connection in the process. It has to be set before the
                    // client makes its first request.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    break;
                case "Tls11":
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
                    break;
                case "Tls":
                case "Ssl3":
                    throw new NotSupportedException(_tls[_runner] + " is obsolete and not used");
                default:
                    _filer.TransportType = NaServer.TRANSPORT_TYPE.HTTP;
                    break;
            }


            // filer connection details
            _filer = new NaServer(host, 1, 3)
            {
                ServerType = NaServer.SERVER_TYPE.FILER,
                TransportType = protocol ? NaServer.TRANSPORT_TYPE.HTTPS : NaServer.TRANSPORT_TYPE.HTTP,
                Port = port,
                Style = NaServer.AUTH_STYLE.LOGIN_PASSWORD,
                TimeOut = timeout
            };
            _filer.SetAdminUser(user, password);
        }

        /// <summary>
        /// Invoke methods force typedeclaration, therefore next-tag has to be defined for listTags.
        /// https://library.netapp.com/ecmdocs/ECMP1547879/html/special_context/next_tag_value.html
        /// </summary>
        /// <param name="call"></param>
        /// <param name="previousResult"></param>
        private static void SetNextTag(NaElement call, NaElement previousResult)
        {
            var element = previousResult?.GetChildByName("next-tag");

            // A missing or empty next-tag leaves the request as it was.
            if (string.IsNullOrEmpty(element?.GetContent()))
                return;

            // Get Request and depending on Child >tag< values, create/overwrite them. 
            if (call.GetChildByName("tag") == null)
                call.AddNewChild("tag", element.GetContent());
            else
                call.GetChildByName("tag").SetContent(element.GetContent());
        }

        private static bool HasNextTag(NaElement element)
        {
            // Only the presence of next-tag counts here, whatever its content; SetNextTag writes
            // nothing for an empty value.
            return element?.GetChildByName("next-tag") != null;
        }


        private void LogVersionInfos()
        {
            Log?.Debug("Server: " + Info());
            // Requires major-version and minor-version in the API version result; a missing key
            // throws KeyNotFoundException.
            var apiVersion = getAPIVersion();
            Log?.Debug("API Version: " + apiVersion["major-version"] + "." + apiVersion["minor-version"]);
            var systemVersion = getVersion();
            VersionGeneration = Utils.GetAs<int>(systemVersion, "generation");
            VersionMajor = Utils.GetAs<int>(systemVersion, "major");
            VersionMinor = Utils.GetAs<int>(systemVersion, "minor");
            Log?.Debug($"System Version: {VersionGeneration}.{VersionMajor}.{VersionMinor}");
        }

        #endregion
    }
}
