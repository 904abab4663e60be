// A stand-in for the server (the gateway), not the gateway itself: the real one can't be had on
// these machines. It answers the requests the device's code makes (RestClient, CommController,
// ContentDeliveryClient) from the files of its data folder, which a person writes, and keeps what
// the device sends:
//   devices/ESN.json  a registered device: the DeviceStatusTransaction members it is answered with
//   updates/ID.txt    the data changes waiting for device ID, one a line: ID Cmd ObjectType {json}
//   files/NAME        the files a device may download (package manifests and files, data batches)
//   logs/NAME.log     the log files devices send
//   received.log      appended: one line per request (time, path, query, body)
// Usage: Gateway.exe DATA_FOLDER PORT; it listens on 127.0.0.1:PORT only.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelraVia.Gateway
{
    public static class Program
    {
        static string folder;

        public static void Main(string[] args)
        {
            folder = Path.GetFullPath(args[0]);
            foreach (string sub in new[] { "devices", "updates", "files", "logs" })
            {
                Directory.CreateDirectory(Path.Combine(folder, sub));
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
            listener.Start();
            Console.WriteLine("Gateway stand-in: http://127.0.0.1:" + args[1] + "/api, data folder " + folder);

            // One request at a time, in the order they come.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    // The device sees a server error, as when a server fails (Mono's Abort still
                    // answers, with the status set here).
                    Console.Error.WriteLine(e);
                    context.Response.StatusCode = 500;
                    context.Response.Abort();
                }
            }
        }

        static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string query = request.Url.Query.TrimStart('?');
            File.AppendAllText(Path.Combine(folder, "received.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t"
                + request.Url.AbsolutePath + "\t" + query + "\t" + body.Replace("\r", "\\r").Replace("\n", "\\n") + "\n");

            // e.g. /api/DownloadDetail/7, /home/DeleteDownloadDetail/12, /Home/getfile/7/dd.ESN.dat
            string[] p = request.Url.AbsolutePath.Trim('/').Split('/');
            string id = p.Length > 2 ? p[2] : string.Empty;
            bool post = request.HttpMethod == "POST";

            switch ((p[0] + "/" + (p.Length > 1 ? p[1] : string.Empty)).ToLowerInvariant())
            {
                case "api/deviceregistration":
                    // A POST carries the diagnostics, a GET asks for the device's status.
                    Send(response, post ? string.Empty : Status(request.QueryString["ESN"]));
                    break;
                case "api/downloadsummary":
                    int count = Waiting(id).Count;
                    Send(response, count == 0 ? "null" : new JObject { { "DeviceID", id }, { "Count", count } }.ToString(Formatting.None));
                    break;
                case "api/downloaddetail":
                    if (request.HttpMethod == "DELETE")
                    {
                        // recordlist=|12|13
                        Remove(request.QueryString["recordlist"].Split('|'));
                        Send(response, string.Empty);
                    }
                    else
                    {
                        Send(response, Details(Waiting(id), request.QueryString["Max"]));
                    }
                    break;
                case "home/deletedownloaddetail":
                    Remove(new[] { id });
                    Send(response, string.Empty);
                    break;
                case "home/deletedownloadsummary":
                    // The summary follows the updates file, so there is nothing to remove.
                    Send(response, string.Empty);
                    break;
                case "api/devicetransaction":
                    if (id.ToLowerInvariant() == "cleardownloadflag")
                    {
                        ClearFlag(request.QueryString["DeviceID"], "Download");
                        Send(response, string.Empty);
                    }
                    else
                    {
                        Send(response, "\"OK\"");
                    }
                    break;
                case "api/devicelog":
                    if (id.ToLowerInvariant() == "postlogfile")
                    {
                        File.WriteAllText(Path.Combine(folder, "logs", request.QueryString["DeviceID"] + ".log"), body);
                        // The order is carried out. The name is ID<id>_ESN<esn>_<yyMMdd_HHmmss>.
                        ClearFlag(Regex.Match(request.QueryString["DeviceID"], "_ESN(.*)_\\d{6}_\\d{6}$").Groups[1].Value, "UploadLogfile");
                        Send(response, string.Empty);
                    }
                    else
                    {
                        Send(response, "\"OK\"");
                    }
                    break;
                case "home/getfile":
                    // /Home/getfile/DEVICEID/NAME, always compressed
                    SendFile(response, p[3], true);
                    break;
                case "home/deletedatabatchfile":
                    File.Delete(Path.Combine(folder, "files", p[3]));
                    Send(response, Deflate(new byte[0]));
                    break;
                case "home/download":
                    SendFile(response, request.QueryString["FileName"], request.QueryString["Compression"] != "False");
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }

        /// <summary>
        /// The device's file over the defaults of every member, with the server's time and whether
        /// data changes wait for it. No file: the device is not registered (ID 0).
        /// </summary>
        static string Status(string esn)
        {
            JObject status = new JObject
            {
                { "ID", 0 }, { "Msg", string.Empty }, { "PriorityCode", 0 }, { "Lockout", false },
                { "Reboot", false }, { "Download", false }, { "DownloadData", false },
                { "UploadDiagnostics", false }, { "UploadLogfile", false },
                { "GatewayVersion", JValue.CreateNull() }, { "MaxDownloadCount", 0 }
            };
            string file = Path.Combine(folder, "devices", esn + ".json");
            if (File.Exists(file))
            {
                status.Merge(JObject.Parse(File.ReadAllText(file)));
            }
            status["ServerTime"] = DateTime.Now;
            status["Updates"] = Waiting((string)status["ID"]).Count > 0;
            return status.ToString(Formatting.None);
        }

        static void ClearFlag(string esn, string flag)
        {
            string file = Path.Combine(folder, "devices", esn + ".json");
            if (File.Exists(file))
            {
                JObject device = JObject.Parse(File.ReadAllText(file));
                device[flag] = false;
                File.WriteAllText(file, device.ToString());
            }
        }

        /// <summary>The lines of updates/DEVICEID.txt, blank ones left out.</summary>
        static List<string> Waiting(string deviceID)
        {
            string file = Path.Combine(folder, "updates", deviceID + ".txt");
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Trim().Length > 0).ToList() : new List<string>();
        }

        /// <summary>
        /// The first waiting change, or with Max a JSON array of up to Max of them; null when none.
        /// </summary>
        static string Details(List<string> waiting, string max)
        {
            if (waiting.Count == 0)
            {
                return "null";
            }
            if (max == null)
            {
                return Detail(waiting[0]).ToString(Formatting.None);
            }
            return new JArray(waiting.Take(int.Parse(max)).Select(Detail)).ToString(Formatting.None);
        }

        /// <summary>"ID Cmd ObjectType {json}" as a DownloadDetailTransaction, Data from the first brace.</summary>
        static JObject Detail(string line)
        {
            string[] parts = line.Split(' ');
            return new JObject
            {
                { "ID", int.Parse(parts[0]) }, { "Cmd", int.Parse(parts[1]) },
                { "ObjectType", parts[2] }, { "Data", line.Substring(line.IndexOf('{')) }
            };
        }

        /// <summary>
        /// Removes the changes with these IDs from every updates file: the device's delete names
        /// only the changes, not the device.
        /// </summary>
        static void Remove(string[] ids)
        {
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "updates"), "*.txt"))
            {
                string[] lines = File.ReadAllLines(file);
                string[] kept = lines.Where(l => !ids.Contains(l.Split(' ')[0])).ToArray();
                if (kept.Length != lines.Length)
                {
                    File.WriteAllLines(file, kept);
                }
            }
        }

        static void SendFile(HttpListenerResponse response, string name, bool compressed)
        {
            string file = Path.Combine(folder, "files", name);
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            Send(response, compressed ? Deflate(data) : data);
        }

        /// <summary>A raw Deflate stream, what the device inflates.</summary>
        static byte[] Deflate(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
            {
                deflate.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        static void Send(HttpListenerResponse response, string text)
        {
            response.ContentType = "application/json; charset=utf-8";
            Send(response, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>Always with its length: the device sizes its reads by it.</summary>
        static void Send(HttpListenerResponse response, byte[] data)
        {
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
