/*
 * Copies host, port, user and password from the four command-line arguments into the shared
 * Config.Instance, fixes plain HTTP and a 30-second timeout, and builds a NetAppServer that logs
 * to standard error. It then prints the connection info, the version and, for each volume, its
 * counters.
 */
using System;
using NetAppOntapAPI;
using Paessler.Config;
using Paessler.Logging;

namespace Example
{
    /// <summary>
    /// Connects to a filer and prints its connection, version and volumes with their counters.
    /// Arguments: host port user password.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Fewer than four arguments throw IndexOutOfRangeException here, and a non-numeric
            // port makes int.Parse throw.
            Config.Instance["Host"] = args[0];
            Config.Instance["port"] = int.Parse(args[1]);
            Config.Instance["User"] = args[2];
            Config.Instance["Password"] = args[3];
            Config.Instance["https"] = false;
            Config.Instance["Timeout"] = 30000;
            var log = new Logger(Console.Error);
            var server = new NetAppServer(ref log);

            Console.WriteLine(server.Info());
            Console.WriteLine($"Version: {server.VersionGeneration}.{server.VersionMajor}.{server.VersionMinor}");
            foreach (var volume in server.getVolumes())
            {
                Console.WriteLine($"Volume {volume.Key} ({volume.Value})");
                // getVolumes maps each volume name to its uuid, so the uuid in volume.Value
                // selects the counters.
                foreach (var counter in server.getVolumeCounter(volume.Value))
                    Console.WriteLine($"  {counter.Key}: {counter.Value}");
            }
        }
    }
}
