// Stand-in for the outside library ESBasic, which no registry serves. It holds only the members
// that QuaveDor and the ESFramework.OAUS stand-in call, written from those callers.
using System;
using System.IO;
using System.Threading;

namespace ESBasic
{
    public delegate void CbGeneric();

    public delegate void CbGeneric<T>(T obj);

    public delegate void CbGeneric<T1, T2>(T1 obj1, T2 obj2);

    public delegate void CbGeneric<T1, T2, T3>(T1 obj1, T2 obj2, T3 obj3);
}

namespace ESBasic.Helpers
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// Lets go of the single-instance mark (a named mutex) of the application, where this
        /// process holds it.
        /// </summary>
        public static void ReleaseAppInstance(string appName)
        {
            Mutex mutex;
            if (!Mutex.TryOpenExisting(appName, out mutex))
            {
                return;
            }
            try
            {
                mutex.ReleaseMutex();
            }
            catch (ApplicationException)
            {
                // Another process holds it.
            }
            finally
            {
                mutex.Dispose();
            }
        }
    }

    public static class PublicHelper
    {
        /// <summary>
        /// A byte count as short text: 512B, 1.50K, 20.00M, 3.25G.
        /// </summary>
        public static string GetSizeString(ulong size)
        {
            string[] units = { "K", "M", "G" };
            if (size < 1024)
            {
                return size + "B";
            }
            double value = size;
            int unit = -1;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.00") + units[unit];
        }
    }
}

namespace ESBasic.Net
{
    public static class NetHelper
    {
        /// <summary>
        /// Copies count bytes from source to target, reporting the bytes copied so far after
        /// each block; throws EndOfStreamException when source ends first.
        /// </summary>
        public static void Copy(Stream source, Stream target, long count, CbGeneric<long> progress)
        {
            byte[] buffer = new byte[64 * 1024];
            long copied = 0;
            while (copied < count)
            {
                int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, count - copied));
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                target.Write(buffer, 0, read);
                copied += read;
                if (progress != null)
                {
                    progress(copied);
                }
            }
        }
    }
}
