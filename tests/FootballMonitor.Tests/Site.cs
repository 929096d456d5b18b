/*
 * Serves fixed pages over HTTP/1.0. A background thread takes one connection at a time, reads the
 * URL from the request line, records it, answers from pages and closes the connection after that
 * one reply. Static helpers build the score-page fragments the tests put together, and Dispose
 * stops the listener, which ends the thread through the exception it raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// The test's own score sites: a proxy on 127.0.0.1, set as WebRequest.DefaultWebProxy, that
/// answers each URL with the page the test gives it, and 404 for any other.
/// </summary>
class Site : IDisposable
{
    public Dictionary<string, string> pages = new Dictionary<string, string>();
    public List<string> asked = new List<string>();
    /// <summary>
    /// Port 0 lets the system pick a free port, which the constructor reads back for the proxy
    /// address.
    /// </summary>
    TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

    public Site()
    {
        listener.Start();
        // Through a proxy the request line carries the absolute URL, which is the form the keys of
        // pages take.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        Thread thread = new Thread(Serve);
        // A background thread does not keep the test process alive after the tests end.
        thread.IsBackground = true;
        thread.Start();
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream);
                    // The second space-separated field of a line such as GET url HTTP/1.1 is the
                    // URL.
                    string url = reader.ReadLine().Split(' ')[1];
                    while (reader.ReadLine() != "")
                    {
                    }
                    string page;
                    // The request is recorded in asked under the same lock as the lookup, so every
                    // request counts whether or not a page exists.
                    lock (pages)
                    {
                        asked.Add(url);
                        pages.TryGetValue(url, out page);
                    }
                    // An unknown URL gets a 404 with the body Not found, which the forms show as
                    // ERROR RESPONSE followed by Not found.
                    byte[] body = Encoding.UTF8.GetBytes(page ?? "Not found");
                    // Content-Length is the count of UTF-8 bytes, not characters, and Connection:
                    // close tells the client that this reply ends the connection.
                    byte[] head = Encoding.ASCII.GetBytes((page == null ? "HTTP/1.0 404 Not Found" : "HTTP/1.0 200 OK")
                        + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
                catch (IOException)
                {
                }
            }
        }
        catch (SocketException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    public void Dispose()
    {
        listener.Stop();
    }

    /// <summary>A score list page: competitions, each followed by its rows.</summary>
    public static string Scores(params string[] parts)
    {
        StringBuilder page = new StringBuilder("<html><body><div id=\"score-data\">");
        foreach (string part in parts)
            page.Append(part.StartsWith("<") ? part : "<h4>" + part + "</h4>");
        return page.Append("</div></body></html>").ToString();
    }

    public static string NotStarted(string time, string home, string away)
    {
        // An empty strong means the match has no score yet.
        return "<span>" + time + "</span>" + home + " - " + away + "<strong></strong><br />";
    }

    public static string Played(string state, string home, string away, string score, string id)
    {
        // The link's /match/id/ path is what a match keeps as its score link.
        return "<span class=\"live\">" + state + "</span>" + home + " - " + away + "<strong><a href=\"/match/" + id + "/\">" + score + "</a></strong><br />";
    }

    public static string Postponed(string time, string home, string away)
    {
        // The pp span nested inside the time span marks the match as postponed.
        return "<span>" + time + "<span class=\"pp\">Postp.</span></span>" + home + " - " + away + "<strong></strong><br />";
    }

    public const string Today = "http://m.flashscores.co.uk/soccer/";
    public const string Results = "http://m.flashscores.co.uk/soccer/?s=3";
}
