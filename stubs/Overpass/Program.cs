// A small replacement of the Overpass map server for Corgi's ImportOSM command
// (the real https://overpass-api.de can't be reached here).
// Usage: mono Overpass.exe <file.osm> [prefix]   (prefix defaults to http://127.0.0.1:8089/)
// Serves GET /api/map?bbox=minlon,minlat,maxlon,maxlat with an OSM XML document: the nodes of the
// file that lie inside the box, the ways that use any of them, and the nodes outside the box that
// those ways refer to (as Overpass's map call does, so that the ways are complete).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Overpass
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: mono Overpass.exe <file.osm> [prefix]");
                return 2;
            }
            XDocument source = XDocument.Load(args[0]);
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:8089/";
            if (!prefix.EndsWith("/")) prefix += "/";

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Overpass replacement listening on " + prefix);
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, source);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    try { context.Response.Abort(); } catch { }
                }
            }
        }

        private static void Answer(HttpListenerContext context, XDocument source)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod != "GET" || request.Url.AbsolutePath.TrimEnd('/') != "/api/map")
            {
                Send(context.Response, 404, "text/plain", "Not found\n");
                return;
            }
            double[] box;
            string error = ParseBox(request.QueryString["bbox"], out box);
            if (error != null)
            {
                Send(context.Response, 400, "text/plain", "Error: " + error + "\n");
                return;
            }
            XDocument map = Map(source, box);
            Send(context.Response, 200, "application/osm3s+xml", map.Declaration + "\n" + map.ToString() + "\n");
        }

        // bbox=minlon,minlat,maxlon,maxlat; returns an error message or null.
        private static string ParseBox(string text, out double[] box)
        {
            box = null;
            if (string.IsNullOrEmpty(text)) return "missing bbox parameter (bbox=minlon,minlat,maxlon,maxlat)";
            string[] parts = text.Split(',');
            if (parts.Length != 4) return "bbox needs four numbers: minlon,minlat,maxlon,maxlat";
            double[] values = new double[4];
            for (int i = 0; i < 4; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return "bbox value '" + parts[i] + "' is not a number";
            if (values[0] < -180 || values[2] > 180 || values[1] < -90 || values[3] > 90)
                return "bbox lies outside -180..180 longitude, -90..90 latitude";
            if (values[0] > values[2] || values[1] > values[3])
                return "bbox minimum is greater than its maximum";
            box = values;
            return null;
        }

        /// <summary>
        /// Relations in the file are left out, while the map call of the public Overpass API also
        /// returns the relations that refer to the chosen nodes or ways.
        /// </summary>
        private static XDocument Map(XDocument source, double[] box)
        {
            List<XElement> nodes = source.Root.Elements("node").ToList();
            HashSet<string> inside = new HashSet<string>(nodes.Where(n => Inside(n, box)).Select(n => (string)n.Attribute("id")));
            List<XElement> ways = source.Root.Elements("way")
                .Where(w => w.Elements("nd").Any(nd => inside.Contains((string)nd.Attribute("ref")))).ToList();
            HashSet<string> wanted = new HashSet<string>(inside);
            foreach (XElement way in ways)
                foreach (XElement nd in way.Elements("nd"))
                    wanted.Add((string)nd.Attribute("ref"));

            XElement osm = new XElement("osm",
                new XAttribute("version", "0.6"),
                new XAttribute("generator", "Overpass replacement for Corgi"),
                new XElement("bounds",
                    new XAttribute("minlat", Format(box[1])), new XAttribute("minlon", Format(box[0])),
                    new XAttribute("maxlat", Format(box[3])), new XAttribute("maxlon", Format(box[2]))));
            osm.Add(nodes.Where(n => wanted.Contains((string)n.Attribute("id"))).Select(n => new XElement(n)));
            osm.Add(ways.Select(w => new XElement(w)));
            return new XDocument(new XDeclaration("1.0", "UTF-8", null), osm);
        }

        private static bool Inside(XElement node, double[] box)
        {
            double lat, lon;
            return double.TryParse((string)node.Attribute("lat"), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && double.TryParse((string)node.Attribute("lon"), NumberStyles.Float, CultureInfo.InvariantCulture, out lon)
                && lon >= box[0] && lat >= box[1] && lon <= box[2] && lat <= box[3];
        }

        private static string Format(double value)
        {
            return value.ToString("0.0000000", CultureInfo.InvariantCulture);
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, string body)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            using (Stream output = response.OutputStream) output.Write(bytes, 0, bytes.Length);
        }
    }
}
