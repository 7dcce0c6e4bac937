// Replacement for the Zeroconf package, which no registry here serves. It holds only the members that
// src/Astorino.cs calls: ZeroconfResolver.ResolveAsync(string) and IPAddresses of each result. The DNS and
// multicast work is done by the Makaretu.Dns.Multicast package.
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    /// <summary>
    /// One host that answered the query, with its IPv4 addresses as text.
    /// </summary>
    public class ZeroconfHost
    {
        public List<string> IPAddresses { get; } = new List<string>();
    }

    public static class ZeroconfResolver
    {
        /// <summary>
        /// Sends an mDNS query for name on the machine's multicast interfaces, collects the A
        /// records answered for two seconds and returns one result per answering host.
        /// </summary>
        public static async Task<IReadOnlyList<ZeroconfHost>> ResolveAsync(string name)
        {
            DomainName wanted = new DomainName(name);
            Dictionary<string, ZeroconfHost> hosts = new Dictionary<string, ZeroconfHost>();
            using (MulticastService mdns = new MulticastService())
            {
                mdns.AnswerReceived += (sender, e) =>
                {
                    IEnumerable<ARecord> records = e.Message.Answers.Concat(e.Message.AdditionalRecords)
                        .OfType<ARecord>()
                        .Where(a => a.Name == wanted && a.Address.AddressFamily == AddressFamily.InterNetwork);
                    lock (hosts)
                    {
                        foreach (ARecord record in records)
                        {
                            string from = e.RemoteEndPoint.Address.ToString();
                            if (!hosts.ContainsKey(from))
                                hosts[from] = new ZeroconfHost();
                            string address = record.Address.ToString();
                            if (!hosts[from].IPAddresses.Contains(address))
                                hosts[from].IPAddresses.Add(address);
                        }
                    }
                };
                mdns.Start();
                mdns.SendQuery(wanted, type: DnsType.A);
                await Task.Delay(2000);
                mdns.Stop();
            }
            lock (hosts)
            {
                return hosts.Values.ToList();
            }
        }
    }
}
