using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Looks at the machine's IPv4 TCP table: which ports are free, who listens on an address, and
    /// which process owns the other end of a loopback connection. Windows reads the table through
    /// the IP Helper API (GetExtendedTcpTable); Linux reads /proc/net/tcp and finds the owner of a
    /// socket by its inode among /proc/&lt;pid&gt;/fd.
    /// Addresses are IPv4 in network byte order read as a little-endian uint (127.0.0.1 = 0x0100007F).
    /// </summary>
    public class TcpPortSniffer
    {
        private const int AF_INET = 2;
        private const int TCP_TABLE_OWNER_PID_ALL = 5;
        private const int MIB_TCP_STATE_LISTEN = 2;
        private const int LINUX_TCP_LISTEN = 0x0A;

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// First port in [min, max] that no TCP socket of the machine uses; 0 when all are taken.
        /// </summary>
        public int GetAvailablePort(int min, int max)
        {
            HashSet<int> used = new HashSet<int>(GetTcpTable().Select(r => r.LocalPort));
            for (int port = min; port <= max; port++)
            {
                if (!used.Contains(port))
                {
                    return port;
                }
            }
            return 0;
        }

        /// <summary>
        /// True when a socket on the local port belongs to the given process.
        /// </summary>
        public bool IsPortInUseByProc(int procId, int port)
        {
            List<TcpRow> rows = GetTcpTable().Where(r => r.LocalPort == port).ToList();
            if (IsWindows)
            {
                return rows.Any(r => r.ProcId == procId);
            }
            return FindProcsOfSockets(rows.Select(r => r.Inode), procId).Count > 0;
        }

        /// <summary>
        /// The process that owns the connection from address:remotePort to localPort (the caller
        /// of a server listening on localPort); 0 when there is none.
        /// </summary>
        public int GetConnectedProcOnPort(int remotePort, int localPort, uint address)
        {
            TcpRow row = GetTcpTable().FirstOrDefault(r => r.LocalPort == remotePort && r.RemotePort == localPort && r.LocalAddress == address);
            if (row == null)
            {
                return 0;
            }
            if (IsWindows)
            {
                return row.ProcId;
            }
            int procId;
            return FindProcsOfSockets(new[] { row.Inode }).TryGetValue(row.Inode, out procId) ? procId : 0;
        }

        /// <summary>
        /// (process id, port) of each socket listening on the address.
        /// </summary>
        public List<Tuple<int, int>> GetListenersOnAddress(uint address)
        {
            List<TcpRow> rows = GetTcpTable().Where(r => r.State == (IsWindows ? MIB_TCP_STATE_LISTEN : LINUX_TCP_LISTEN) && r.LocalAddress == address).ToList();
            if (!IsWindows)
            {
                Dictionary<long, int> owners = FindProcsOfSockets(rows.Select(r => r.Inode));
                rows = rows.Where(r => owners.ContainsKey(r.Inode)).ToList();
                rows.ForEach(r => r.ProcId = owners[r.Inode]);
            }
            return rows.Select(r => Tuple.Create(r.ProcId, r.LocalPort)).ToList();
        }

        /// <summary>
        /// The session of a process: its Windows session, or on Linux as
        /// <see cref="VelveMexProcess.TryGetLinuxSessionId"/> tells it.
        /// </summary>
        public static bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId)
        {
            if (IsWindows)
            {
                return NativeProcessIdToSessionId(dwProcessId, out pSessionId);
            }
            return VelveMexProcess.TryGetLinuxSessionId((int)dwProcessId, out pSessionId);
        }

        /// <summary>
        /// The program a process runs: its image path on Windows; on Linux, where the handle is the
        /// process id, its command line (a Mono program shows as "mono …/name.exe").
        /// </summary>
        public static bool QueryFullProcessImageName(IntPtr hProcess, int dwFlags, StringBuilder lpExeName, ref int lpdwSize)
        {
            if (IsWindows)
            {
                return NativeQueryFullProcessImageName(hProcess, dwFlags, lpExeName, ref lpdwSize);
            }
            try
            {
                string commandLine = File.ReadAllText("/proc/" + hProcess.ToInt64() + "/cmdline").Replace('\0', ' ').Trim();
                lpExeName.Clear().Append(commandLine.Length > lpdwSize ? commandLine.Substring(0, lpdwSize) : commandLine);
                lpdwSize = lpExeName.Length;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "QueryFullProcessImageNameW")]
        private static extern bool NativeQueryFullProcessImageName(IntPtr hProcess, int dwFlags, StringBuilder lpExeName, ref int lpdwSize);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "ProcessIdToSessionId")]
        private static extern bool NativeProcessIdToSessionId(uint dwProcessId, out uint pSessionId);

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int pdwSize, bool bOrder, int ulAf, int tableClass, uint reserved);

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buf, int bufsiz);

        private class TcpRow
        {
            public int State;
            public uint LocalAddress;
            public int LocalPort;
            public uint RemoteAddress;
            public int RemotePort;
            public int ProcId;
            public long Inode;
        }

        private static List<TcpRow> GetTcpTable()
        {
            return IsWindows ? GetWindowsTcpTable() : GetProcNetTcpTable();
        }

        /// <summary>
        /// MIB_TCPTABLE_OWNER_PID: a row count, then rows of six uints (state, local address,
        /// local port, remote address, remote port, owning pid); ports in network byte order.
        /// </summary>
        private static List<TcpRow> GetWindowsTcpTable()
        {
            List<TcpRow> rows = new List<TcpRow>();
            int size = 0;
            GetExtendedTcpTable(IntPtr.Zero, ref size, false, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);
            IntPtr table = Marshal.AllocHGlobal(size);
            try
            {
                if (GetExtendedTcpTable(table, ref size, false, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0) != 0)
                {
                    return rows;
                }
                int count = Marshal.ReadInt32(table);
                for (int i = 0; i < count; i++)
                {
                    IntPtr row = table + 4 + i * 24;
                    rows.Add(new TcpRow
                    {
                        State = Marshal.ReadInt32(row),
                        LocalAddress = (uint)Marshal.ReadInt32(row, 4),
                        LocalPort = NetworkPort(Marshal.ReadInt32(row, 8)),
                        RemoteAddress = (uint)Marshal.ReadInt32(row, 12),
                        RemotePort = NetworkPort(Marshal.ReadInt32(row, 16)),
                        ProcId = Marshal.ReadInt32(row, 20)
                    });
                }
            }
            finally
            {
                Marshal.FreeHGlobal(table);
            }
            return rows;
        }

        private static int NetworkPort(int value)
        {
            return ((value & 0xFF) << 8) | ((value >> 8) & 0xFF);
        }

        /// <summary>
        /// /proc/net/tcp lines: "sl local rem st tx:rx tr:when retrnsmt uid timeout inode", addresses
        /// as hex "0100007F:1F90". IPv4-mapped rows of /proc/net/tcp6 count as IPv4; other IPv6 rows
        /// only hold their port.
        /// </summary>
        private static List<TcpRow> GetProcNetTcpTable()
        {
            List<TcpRow> rows = new List<TcpRow>();
            foreach (string file in new[] { "/proc/net/tcp", "/proc/net/tcp6" })
            {
                if (!File.Exists(file))
                {
                    continue;
                }
                foreach (string line in File.ReadAllLines(file).Skip(1))
                {
                    string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length < 10)
                    {
                        continue;
                    }
                    TcpRow row = new TcpRow { State = System.Convert.ToInt32(f[3], 16), Inode = long.Parse(f[9]) };
                    ParseEndPoint(f[1], out row.LocalAddress, out row.LocalPort);
                    ParseEndPoint(f[2], out row.RemoteAddress, out row.RemotePort);
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static void ParseEndPoint(string text, out uint address, out int port)
        {
            string[] parts = text.Split(':');
            port = System.Convert.ToInt32(parts[1], 16);
            string hex = parts[0];
            // An IPv6 address is four host-order words; ::ffff:a.b.c.d keeps the IPv4 address in the last.
            if (hex.Length == 32)
            {
                address = hex.StartsWith("0000000000000000FFFF0000", StringComparison.OrdinalIgnoreCase) ? System.Convert.ToUInt32(hex.Substring(24), 16) : uint.MaxValue;
            }
            else
            {
                address = System.Convert.ToUInt32(hex, 16);
            }
        }

        /// <summary>
        /// Maps socket inodes to the process holding them, by reading the links in /proc/&lt;pid&gt;/fd
        /// ("socket:[inode]"), of one process or of all.
        /// </summary>
        private static Dictionary<long, int> FindProcsOfSockets(IEnumerable<long> inodes, int onlyProcId = 0)
        {
            HashSet<long> wanted = new HashSet<long>(inodes.Where(i => i != 0));
            Dictionary<long, int> owners = new Dictionary<long, int>();
            IEnumerable<int> procIds = onlyProcId > 0 ? new[] { onlyProcId } :
                Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(n => n.All(char.IsDigit)).Select(int.Parse);
            byte[] buffer = new byte[256];
            foreach (int procId in procIds)
            {
                if (owners.Count == wanted.Count)
                {
                    break;
                }
                string[] fds;
                try
                {
                    fds = Directory.GetFileSystemEntries("/proc/" + procId + "/fd");
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (string fd in fds)
                {
                    int length = readlink(fd, buffer, buffer.Length);
                    if (length <= 0)
                    {
                        continue;
                    }
                    string target = Encoding.ASCII.GetString(buffer, 0, length);
                    long inode;
                    if (target.StartsWith("socket:[") && long.TryParse(target.Substring(8).TrimEnd(']'), out inode) && wanted.Contains(inode))
                    {
                        owners[inode] = procId;
                    }
                }
            }
            return owners;
        }
    }
}
