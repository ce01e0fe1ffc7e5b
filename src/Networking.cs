/*
 * Returns the first IPv4 address that DNS lists for this machine's host name, or null when there
 * is none. IPv6 addresses are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System.Net.Sockets;

public class Networking
{
    public static string GetLocalIPAddress()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (var ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
        }
        return null;
    }
}
