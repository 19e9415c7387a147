// Stand-in for the maker's update server and home-info web service, which can't be had here.
// It serves one release folder on loopback:
//   <release>/release.json  {"versionname": "...", "versioncode": "...", "updatedinstruction": "note#note"}
//   <release>/files/...     the application folder as it should be
// to the ESFramework.OAUS Updater over TCP (port 4550 unless given), and answers QuaveDor's two
// web calls over HTTP (port 4551 unless given) under /home/general/: getValueByType gives
// {"ip": its own address}, queryHomeInfo gives {"PCValrevioHome": "<release.json's text>"}.
// Usage: UpdateServer.exe <release folder> [update port] [web port]
using ESBasic.Net;
using ESFramework.OAUS.Core;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    class Program
    {
        static string releaseFolder;
        // The release last listed, kept across connections so that a reconnecting Updater's
        // requests don't hash the whole release again.
        static Release listed;

        static void Main(string[] args)
        {
            releaseFolder = Path.GetFullPath(args[0]);
            int updatePort = args.Length > 1 ? int.Parse(args[1]) : 4550;
            int webPort = args.Length > 2 ? int.Parse(args[2]) : 4551;
            HttpListener web = new HttpListener();
            web.Prefixes.Add("http://127.0.0.1:" + webPort + "/home/general/");
            web.Start();
            new Thread(() => ServeWeb(web)) { IsBackground = true }.Start();
            TcpListener updates = new TcpListener(IPAddress.Loopback, updatePort);
            updates.Start();
            Console.WriteLine("Serving " + releaseFolder + ": updates on 127.0.0.1:" + updatePort + ", web on http://127.0.0.1:" + webPort + "/home/general/");
            while (true)
            {
                TcpClient client = updates.AcceptTcpClient();
                new Thread(() => ServeUpdater(client)) { IsBackground = true }.Start();
            }
        }

        static JObject ReleaseData()
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(releaseFolder, "release.json")));
        }

        static Release ReadRelease()
        {
            JObject data = ReleaseData();
            Release release = new Release { VersionName = (string)data["versionname"], VersionCode = (string)data["versioncode"] };
            string files = Path.Combine(releaseFolder, "files");
            foreach (string path in Directory.GetFiles(files, "*", SearchOption.AllDirectories))
            {
                release.Files.Add(FileUnit.Of(path, path.Substring(files.Length + 1).Replace('\\', '/')));
            }
            return release;
        }

        static void ServeUpdater(TcpClient client)
        {
            using (client)
            {
                try
                {
                    BinaryReader reader = new BinaryReader(client.GetStream());
                    BinaryWriter writer = new BinaryWriter(client.GetStream());
                    while (true)
                    {
                        string request = reader.ReadString();
                        if (request == Protocol.List)
                        {
                            listed = ReadRelease();
                            listed.Write(writer);
                        }
                        else if (request == Protocol.Get)
                        {
                            string name = reader.ReadString();
                            long offset = reader.ReadInt64();
                            if (listed == null)
                            {
                                listed = ReadRelease();
                            }
                            if (!listed.Files.Exists(file => file.Name == name))
                            {
                                return;
                            }
                            using (FileStream file = File.OpenRead(Path.Combine(releaseFolder, "files", name)))
                            {
                                file.Seek(offset, SeekOrigin.Begin);
                                writer.Write(file.Length - offset);
                                writer.Flush();
                                NetHelper.Copy(file, client.GetStream(), file.Length - offset, null);
                            }
                        }
                    }
                }
                catch (IOException)
                {
                    // The Updater closed the connection.
                }
            }
        }

        static void ServeWeb(HttpListener web)
        {
            while (true)
            {
                HttpListenerContext context = web.GetContext();
                string answer;
                if (context.Request.Url.AbsolutePath.EndsWith("/getValueByType"))
                {
                    answer = new JObject { { "ip", context.Request.LocalEndPoint.Address.ToString() } }.ToString();
                }
                else if (context.Request.Url.AbsolutePath.EndsWith("/queryHomeInfo"))
                {
                    answer = new JObject { { "PCValrevioHome", ReleaseData().ToString() } }.ToString();
                }
                else
                {
                    context.Response.StatusCode = 404;
                    answer = "";
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
