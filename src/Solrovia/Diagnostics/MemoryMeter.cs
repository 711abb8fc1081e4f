/*
 * Gives this machine's memory figures in the MEMORYSTATUSEX layout on any platform. On Windows NT
 * the native call fills the struct in place; elsewhere the figures are worked out from
 * /proc/meminfo and /proc/self/status, in bytes. On that path ullAvailExtendedVirtual stays zero
 * and dwLength keeps its initial value. Field order and sequential layout must match the native
 * struct, or the call writes figures into the wrong fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Solrovia.Diagnostics
{
    /// <summary>
    /// Reads this machine's memory figures: from GlobalMemoryStatusEx on Windows, else from /proc.
    /// </summary>
    public class MemoryMeter
    {
        /// <summary>
        /// The figures in bytes, laid out as Windows' MEMORYSTATUSEX.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MemoryStatus
        {
            /// <summary>
            /// The native call reads the struct size from this field, so it is set before the call:
            /// 4 + 4 + 7 × 8 = 64 bytes.
            /// </summary>
            public uint dwLength = (uint)Marshal.SizeOf(typeof(MemoryStatus));
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        public MemoryStatus GetMemoryStatus()
        {
            var status = new MemoryStatus();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                GlobalMemoryStatusEx(status);
                return status;
            }

            // Any of these keys missing from the file makes the dictionary indexer throw
            // KeyNotFoundException.
            var memInfo = readKilobytes("/proc/meminfo");
            status.ullTotalPhys = memInfo["MemTotal"];
            status.ullAvailPhys = memInfo["MemAvailable"];
            // Page-file figures add swap to RAM: 16 GB of RAM and 2 GB of swap give a total of 18
            // GB.
            status.ullTotalPageFile = memInfo["MemTotal"] + memInfo["SwapTotal"];
            status.ullAvailPageFile = memInfo["MemAvailable"] + memInfo["SwapFree"];
            // Integer division truncates the available share, so the load rounds up: 16,000,000 kB
            // total with 5,000,000 kB available gives 100 − 31 = 69.
            status.dwMemoryLoad = (uint)(100 - status.ullAvailPhys * 100 / status.ullTotalPhys);
            // the user address space of a process: 128 TB for 64 bits, 4 GB for 32
            status.ullTotalVirtual = Environment.Is64BitProcess ? 1UL << 47 : 1UL << 32;
            // VmSize is the process's current virtual size, so subtracting it from the
            // address-space size leaves what the process can still map.
            status.ullAvailVirtual = status.ullTotalVirtual - readKilobytes("/proc/self/status")["VmSize"];
            return status;
        }

        // lines such as "MemTotal:  16318412 kB", in bytes by name
        private static IDictionary<string, ulong> readKilobytes(string path)
        {
            // Splitting "MemTotal:  16318412 kB" on colons, spaces and tabs gives ["MemTotal",
            // "16318412", "kB"], and the figure is multiplied by 1024. Lines that are not three
            // parts ending in kB, such as "HugePages_Total: 0", are skipped. A name that appears
            // twice makes ToDictionary throw.
            return File.ReadAllLines(path)
                .Select(line => line.Split(new[] { ':', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(parts => parts.Length == 3 && parts[2] == "kB")
                .ToDictionary(parts => parts[0], parts => ulong.Parse(parts[1]) * 1024);
        }

        /// <summary>
        /// The class is marshalled in and out, so the call writes its figures into the instance
        /// that is passed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx([In, Out] MemoryStatus status);
    }
}
