// Stand-in for AWiCDiag and AWiCMgr, Atheros's native helper programs that talk to the Wi-Fi driver: one plain program
// for both, which plays a device file instead of a driver. Its role comes from its own file name: AWiCDiag listens on
// port 7001 of the loopback, AWiCMgr on 7000. It answers each command with the events that the device file lists for
// that command's name, in order; it exits on EXIT_PROCESS, when no client has been connected for a minute, and at once
// when its port is taken (another one serves it). The device file is awic-device.xml beside the program, or the file
// that the environment variable AWIC_DEVICE_FILE names.
namespace Atheros.AWiC
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using Atheros.Remoting;

    static class Program
    {
        static int Main()
        {
            // Mono may report the path with the '\' of a Windows path kept.
            var self = Assembly.GetEntryAssembly().Location.Replace('\\', '/');
            var role = Path.GetFileNameWithoutExtension(self);
            var port = role == "AWiCDiag" ? 7001 : role == "AWiCMgr" ? 7000 : 0;
            if (port == 0)
            {
                Console.Error.WriteLine("Name this program AWiCDiag.exe or AWiCMgr.exe.");
                return 2;
            }

            var deviceFile = Environment.GetEnvironmentVariable("AWIC_DEVICE_FILE")
                ?? Path.Combine(Path.GetDirectoryName(self), "awic-device.xml");
            var answers = XDocument.Load(deviceFile).Root.Elements("Command")
                .ToDictionary(c => (string)c.Attribute("Name"), c => c.Elements("Event").ToList());

            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return 0;
            }

            while (true)
            {
                var accept = listener.AcceptTcpClientAsync();
                if (!accept.Wait(TimeSpan.FromMinutes(1)))
                {
                    Console.WriteLine("{0}: no client for a minute, exiting", role);
                    return 0;
                }

                using (var client = accept.Result)
                {
                    if (Serve(role, client.GetStream(), answers))
                    {
                        Console.WriteLine("{0}: EXIT_PROCESS, exiting", role);
                        return 0;
                    }
                }
            }
        }

        /// <summary>Answers the client's commands until it goes (false) or sends EXIT_PROCESS (true).</summary>
        static bool Serve(string role, Stream stream, Dictionary<string, List<XElement>> answers)
        {
            var reader = new StreamReader(stream, Encoding.UTF8);
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string name, source, parameterXml;
                    MarkupMessage.TryParse(line, out name, out source, out parameterXml);
                    if (name == "EXIT_PROCESS")
                    {
                        return true;
                    }

                    List<XElement> events;
                    if (answers.TryGetValue(name, out events))
                    {
                        foreach (var e in events)
                        {
                            var parameter = e.Elements().FirstOrDefault();
                            writer.WriteLine(MarkupMessage.Format(
                                (string)e.Attribute("Name"),
                                role,
                                parameter != null ? parameter.ToString(SaveOptions.DisableFormatting) : string.Empty));
                        }
                    }
                }
            }
            catch (IOException)
            {
            }

            return false;
        }
    }
}
