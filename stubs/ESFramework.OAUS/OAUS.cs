// Stand-in for the outside library ESFramework.OAUS, which no registry serves: the updater that
// QuaveDor drives, written from its callers. It talks to stubs/UpdateServer over TCP: the server
// sends the release's file list, the Updater compares it with the application folder and fetches
// what changed, resuming a file where a dropped connection left it.
using ESBasic;
using ESBasic.Net;
using ESFramework.OAUS.Core;
using ESFramework.OAUS.Core.Classess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

namespace ESFramework.OAUS
{
    public static class AutoUpdater
    {
        public class Updater
        {
            const int ReconnectAttempts = 10;

            readonly string serverIP;
            readonly int serverPort;
            TcpClient client;
            BinaryReader reader;
            BinaryWriter writer;

            public event CbGeneric<int> ToBeUpdatedFilesCount;
            public event CbGeneric UpdateStarted;
            public event CbGeneric<int, string, ulong> FileToBeUpdated;
            public event CbGeneric<ulong, ulong> CurrentFileUpdatingProgress;
            public event CbGeneric ConnectionInterrupted;
            public event CbGeneric UpdateContinued;
            public event CbGeneric<string> UpdateDisruptted;
            public event CbGeneric UpdateCompleted;

            /// <summary>
            /// Connects to the update server; throws when it can't.
            /// </summary>
            public Updater(string serverIP, int serverPort)
            {
                this.serverIP = serverIP;
                this.serverPort = serverPort;
                Connect();
            }

            void Connect()
            {
                if (client != null)
                {
                    client.Close();
                }
                client = new TcpClient(serverIP, serverPort);
                reader = new BinaryReader(client.GetStream());
                writer = new BinaryWriter(client.GetStream());
            }

            /// <summary>
            /// Brings the application folder, the parent of the updater's own, up to the
            /// server's release on a background thread.
            /// </summary>
            public void Start()
            {
                new Thread(Run) { IsBackground = true }.Start();
            }

            void Run()
            {
                try
                {
                    string appFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;
                    writer.Write(Protocol.List);
                    writer.Flush();
                    Release release = Release.Read(reader);
                    List<FileUnit> changed = release.Files.FindAll(file => !file.Matches(Path.Combine(appFolder, file.Name)));
                    if (changed.Count == 0)
                    {
                        // Recorded before the count is raised: QuaveDor closes soon after it.
                        CommonHelper.Record(release.VersionName, release.VersionCode);
                        ToBeUpdatedFilesCount?.Invoke(0);
                        return;
                    }
                    ToBeUpdatedFilesCount?.Invoke(changed.Count);
                    UpdateStarted?.Invoke();
                    for (int i = 0; i < changed.Count; i++)
                    {
                        FileToBeUpdated?.Invoke(i, changed[i].Name, (ulong)changed[i].Size);
                        Download(changed[i], Path.Combine(appFolder, changed[i].Name) + ".download");
                    }
                    foreach (FileUnit file in changed)
                    {
                        string target = Path.Combine(appFolder, file.Name);
                        File.Copy(target + ".download", target, true);
                        File.Delete(target + ".download");
                    }
                    CommonHelper.Record(release.VersionName, release.VersionCode);
                    UpdateCompleted?.Invoke();
                }
                catch (Exception ex)
                {
                    UpdateDisruptted?.Invoke(ex.Message);
                }
                finally
                {
                    client.Close();
                }
            }

            /// <summary>
            /// Fetches the file into temp, going on from what temp already holds; on a dropped
            /// connection it reconnects and resumes, and gives up after ReconnectAttempts tries.
            /// </summary>
            void Download(FileUnit file, string temp)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(temp));
                while (true)
                {
                    long offset = File.Exists(temp) ? new FileInfo(temp).Length : 0;
                    if (offset > file.Size)
                    {
                        File.Delete(temp);
                        offset = 0;
                    }
                    try
                    {
                        using (FileStream target = new FileStream(temp, FileMode.Append))
                        {
                            writer.Write(Protocol.Get);
                            writer.Write(file.Name);
                            writer.Write(offset);
                            writer.Flush();
                            long length = reader.ReadInt64();
                            NetHelper.Copy(reader.BaseStream, target, length, copied => CurrentFileUpdatingProgress?.Invoke((ulong)file.Size, (ulong)(offset + copied)));
                        }
                        return;
                    }
                    catch (IOException)
                    {
                        ConnectionInterrupted?.Invoke();
                        Reconnect();
                        UpdateContinued?.Invoke();
                    }
                }
            }

            void Reconnect()
            {
                for (int attempt = 1; ; attempt++)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        Connect();
                        return;
                    }
                    catch (SocketException)
                    {
                        if (attempt >= ReconnectAttempts)
                        {
                            throw;
                        }
                    }
                }
            }
        }
    }
}

namespace ESFramework.OAUS.Core
{
    /// <summary>
    /// The requests the Updater sends: List is answered with a Release; Get with the file's name
    /// and an offset is answered with the length left (Int64) and those bytes.
    /// </summary>
    public static class Protocol
    {
        public const string List = "LIST";
        public const string Get = "GET";
    }

    public class FileUnit
    {
        public string Name;
        public long Size;
        public string MD5;

        public static FileUnit Of(string path, string name)
        {
            return new FileUnit { Name = name, Size = new FileInfo(path).Length, MD5 = Hash(path) };
        }

        public bool Matches(string path)
        {
            return File.Exists(path) && new FileInfo(path).Length == Size && Hash(path) == MD5;
        }

        static string Hash(string path)
        {
            using (HashAlgorithm md5 = System.Security.Cryptography.MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream));
            }
        }
    }

    public class Release
    {
        public string VersionName = "";
        public string VersionCode = "";
        public List<FileUnit> Files = new List<FileUnit>();

        public void Write(BinaryWriter writer)
        {
            writer.Write(VersionName);
            writer.Write(VersionCode);
            writer.Write(Files.Count);
            foreach (FileUnit file in Files)
            {
                writer.Write(file.Name);
                writer.Write(file.Size);
                writer.Write(file.MD5);
            }
            writer.Flush();
        }

        public static Release Read(BinaryReader reader)
        {
            Release release = new Release { VersionName = reader.ReadString(), VersionCode = reader.ReadString() };
            for (int count = reader.ReadInt32(); count > 0; count--)
            {
                release.Files.Add(new FileUnit { Name = reader.ReadString(), Size = reader.ReadInt64(), MD5 = reader.ReadString() });
            }
            return release;
        }
    }
}

namespace ESFramework.OAUS.Core.Classess
{
    /// <summary>
    /// The name and code of the release the Updater last completed, kept beside the updater;
    /// empty before the first.
    /// </summary>
    public static class CommonHelper
    {
        static string RecordPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LastRelease.txt"); }
        }

        public static string version
        {
            get { return Recorded(0); }
        }

        public static string versioncode
        {
            get { return Recorded(1); }
        }

        static string Recorded(int line)
        {
            string[] lines = File.Exists(RecordPath) ? File.ReadAllLines(RecordPath) : new string[0];
            return lines.Length > line ? lines[line] : "";
        }

        internal static void Record(string versionName, string versionCode)
        {
            File.WriteAllLines(RecordPath, new[] { versionName, versionCode });
        }
    }
}
