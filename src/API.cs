using System.Collections.Generic;
using System.Linq;
using NetApp.Manage;

namespace NetAppOntapAPI
{
    /// <summary>
    /// Builds the ONTAPI requests of NetAppServer and converts their replies into dictionaries.
    /// </summary>
    public static class API
    {
        #region Enums

        public enum NetAppObjects
        {
            Disk,
            IO,
            System,
            Aggregate,
            Nic,
            Lif
        }

        public enum CounterClass
        {
            Version,
            API,
            Instance,
            Details,
            SpareDisks,
            Aggregate,
            Nic,
            NicInfo,
            Generic,
            Volume,
            Lun,
            NetInterfacesInfo,
            Snapshot
        }

        #endregion

        #region Attributes

        private static readonly Dictionary<NetAppObjects, string> PerfObjects = new Dictionary<NetAppObjects, string>
        {
            [NetAppObjects.Disk] = "disk",
            [NetAppObjects.IO] = "volume",
            [NetAppObjects.System] = "system:node",
            [NetAppObjects.Aggregate] = "aggregate",
            [NetAppObjects.Nic] = "nic_common",
            [NetAppObjects.Lif] = "lif"
        };

        #endregion

        #region Requests

        /// <summary>
        /// Request of the OS version of the filer.
        /// </summary>
        public static NaElement GetSystemVersion()
        {
            return new NaElement("system-get-version");
        }

        /// <summary>
        /// Request of the ONTAPI version of the filer.
        /// </summary>
        public static NaElement GetOntapiVersion()
        {
            return new NaElement("system-get-ontapi-version");
        }

        /// <summary>
        /// Request of the performance counters of one instance of a performance object.
        /// </summary>
        public static NaElement GetPerfObj(NetAppObjects obj, string uuid)
        {
            var request = new NaElement("perf-object-get-instances");
            request.AddNewChild("objectname", PerfObjects[obj]);
            var uuids = new NaElement("instance-uuids");
            uuids.AddNewChild("instance-uuid", uuid);
            request.AddChildElement(uuids);
            return request;
        }

        /// <summary>
        /// Request of the instance names and uuids of a performance object.
        /// </summary>
        public static NaElement ListPerfObj(NetAppObjects obj)
        {
            var request = new NaElement("perf-object-instance-list-info-iter");
            request.AddNewChild("objectname", PerfObjects[obj]);
            return request;
        }

        /// <summary>
        /// Request of the details of the node that the system instance uuid names.
        /// </summary>
        public static NaElement GetSystemNode(string uuid)
        {
            return Iter("system-node-get-iter", "node-details-info", "node-uuid", uuid);
        }

        /// <summary>
        /// Request whether the node runs low on spare disks (answer is-spare-low).
        /// </summary>
        public static NaElement CheckSpareDisks(string node)
        {
            var request = new NaElement("aggr-check-spare-low");
            request.AddNewChild("node", node);
            return request;
        }

        /// <summary>
        /// Request of the spare disks of a node.
        /// </summary>
        public static NaElement GetSpareDisks(string node)
        {
            return Iter("aggr-spare-get-iter", "aggr-spare-disk-info", "original-owner", node);
        }

        /// <summary>
        /// Request of the attributes of an aggregate.
        /// </summary>
        public static NaElement GetAggregate(string uuid)
        {
            return Iter("aggr-get-iter", "aggr-attributes", "aggregate-uuid", uuid);
        }

        /// <summary>
        /// Request of the physical port that a nic_common instance uuid (node:kernel:port) names.
        /// </summary>
        public static NaElement GetNicInfo(string uuid)
        {
            var parts = uuid.Split(':');
            return Iter("net-port-get-iter", "net-port-info", "node", parts[0], "port", parts[parts.Length - 1]);
        }

        /// <summary>
        /// Request of a volume by uuid; "*" is every volume.
        /// </summary>
        public static NaElement GetVolume(string uuid)
        {
            return Iter("volume-get-iter", "volume-attributes/volume-id-attributes", "instance-uuid", uuid);
        }

        /// <summary>
        /// Request of a LUN by uuid; "*" is every LUN.
        /// </summary>
        public static NaElement GetLuns(string uuid)
        {
            return Iter("lun-get-iter", "lun-info", "uuid", uuid);
        }

        /// <summary>
        /// Request of the statistics of the LUN at path.
        /// </summary>
        public static NaElement GetLunInfo(string path)
        {
            return Iter("lun-stats-get-iter", "lun-stats-info", "path", path);
        }

        /// <summary>
        /// Request of a network interface (LIF) by name.
        /// </summary>
        public static NaElement GetNetworkInterfaces(string name)
        {
            return Iter("net-interface-get-iter", "net-interface-info", "interface-name", name);
        }

        /// <summary>
        /// Request of the snapshots of a volume.
        /// </summary>
        public static NaElement GetVolumeSnapshots(string volumeUUID)
        {
            return Iter("snapshot-get-iter", "snapshot-info", "volume-provenance-uuid", volumeUUID);
        }

        /// <summary>
        /// Request of the SnapMirror relationship source||dest||type; "" is every relationship.
        /// </summary>
        public static NaElement GetSnapMirror(string uniqueId)
        {
            if (uniqueId == "")
                return new NaElement("snapmirror-get-iter");

            var parts = uniqueId.Split("||");
            return Iter("snapmirror-get-iter", "snapmirror-info",
                "source-location", parts[0], "destination-location", parts[1], "relationship-type", parts[2]);
        }

        /// <summary>
        /// Builds an -iter call whose query holds the leaves (name, value, ...) under the record path.
        /// </summary>
        /// <param name="call">Name of the call.</param>
        /// <param name="recordPath">Record element and its groups, e.g. volume-attributes/volume-id-attributes.</param>
        /// <param name="leaves">Names and values of the query's leaves, in turn.</param>
        private static NaElement Iter(string call, string recordPath, params string[] leaves)
        {
            var request = new NaElement(call);
            var parent = new NaElement("query");
            request.AddChildElement(parent);
            foreach (var name in recordPath.Split('/'))
            {
                var child = new NaElement(name);
                parent.AddChildElement(child);
                parent = child;
            }

            for (var i = 0; i < leaves.Length; i += 2)
                parent.AddNewChild(leaves[i], leaves[i + 1]);
            return request;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Converts a reply into the dictionary of its counter class.
        /// </summary>
        /// <param name="xml">Reply of the filer.</param>
        /// <param name="counterClass">What the reply holds.</param>
        /// <param name="uuid">For records: the uuid of the record to take, else the first.</param>
        /// <returns>Dictionary (oid, data pair).</returns>
        /// <exception cref="NaApiFailedException">A reply of records holds none that fits.</exception>
        public static Dictionary<string, string> convertToDictionary(NaElement xml, CounterClass counterClass,
            string uuid = null)
        {
            switch (counterClass)
            {
                case CounterClass.Version:
                case CounterClass.API:
                    return Leaves(xml);
                case CounterClass.Instance:
                    var counters = new Dictionary<string, string>();
                    foreach (var instance in xml.GetChildByName("instances").GetChildren())
                    foreach (var counter in instance.GetChildByName("counters").GetChildren())
                        counters[counter.GetChildContent("name")] = counter.GetChildContent("value");
                    return counters;
                case CounterClass.SpareDisks:
                    return Pairs(xml, "disk", "local-usable-data-size");
                case CounterClass.Nic:
                case CounterClass.Generic:
                    return Pairs(xml, "name", "uuid");
                case CounterClass.Volume:
                    return Pairs(xml, "name", "instance-uuid");
                case CounterClass.Lun:
                    return Pairs(xml, "path", "uuid");
                case CounterClass.Snapshot:
                    return Pairs(xml, "name", "access-time");
                default:
                    var record = Records(xml).FirstOrDefault(r =>
                        uuid == null || r.Any(leaf => leaf.Key.EndsWith("uuid") && leaf.Value == uuid));
                    return record ?? throw new NaApiFailedException($"No {counterClass} record found");
            }
        }

        /// <summary>
        /// The records of the reply's attributes-list, each as its leaves.
        /// </summary>
        private static IEnumerable<Dictionary<string, string>> Records(NaElement xml)
        {
            var records = xml.GetChildByName("attributes-list")?.GetChildren() ?? new List<NaElement>();
            return records.Select(r => Leaves(r));
        }

        /// <summary>
        /// The leaves of an element by name, nested groups flattened.
        /// </summary>
        private static Dictionary<string, string> Leaves(NaElement element, Dictionary<string, string> leaves = null)
        {
            leaves = leaves ?? new Dictionary<string, string>();
            foreach (var child in element.GetChildren())
                if (child.GetChildren().Count == 0)
                    leaves[child.GetName()] = child.GetContent();
                else
                    Leaves(child, leaves);
            return leaves;
        }

        /// <summary>
        /// One entry a record: the leaf key to the leaf value.
        /// </summary>
        private static Dictionary<string, string> Pairs(NaElement xml, string key, string value)
        {
            return Records(xml).ToDictionary(r => r[key], r => r[value]);
        }

        #endregion
    }
}
