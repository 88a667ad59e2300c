// A stand-in for WMI, a Windows service that these machines lack. It holds only what
// WmiExtensions calls, and answers from this machine's own data: the board's vendor and serial
// from /sys/class/dmi/id, the processor's signature from /proc/cpuinfo. What it cannot read comes
// back null, as WMI gives for a missing value.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        public IEnumerable<ManagementObject> GetInstances()
        {
            if (_path == "Win32_BaseBoard")
                return new[] { new ManagementObject(new Dictionary<string, object> { ["Manufacturer"] = ReadDmi("board_vendor"), ["SerialNumber"] = ReadDmi("board_serial") }) };
            if (_path == "Win32_Processor")
                return new[] { new ManagementObject(new Dictionary<string, object> { ["ProcessorId"] = ReadProcessorId() }) };
            return Enumerable.Empty<ManagementObject>();
        }

        private static string ReadDmi(string name)
        {
            try
            {
                return File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The signature that CPUID leaf 1 gives in EAX, as 8 hex digits, rebuilt from the first
        /// processor's family, model and stepping. Example: family 6, model 158, stepping 10 gives
        /// 000906EA.
        /// </summary>
        private static string ReadProcessorId()
        {
            try
            {
                var fields = File.ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim() != "").Select(l => l.Split(':'))
                    .ToDictionary(f => f[0].Trim(), f => f.Length > 1 ? f[1].Trim() : "");
                var family = int.Parse(fields["cpu family"]);
                var model = int.Parse(fields["model"]);
                var stepping = int.Parse(fields["stepping"]);
                return (stepping | (model & 0xF) << 4 | Math.Min(family, 15) << 8 | (model >> 4) << 16 | Math.Max(family - 15, 0) << 20).ToString("X8");
            }
            catch
            {
                return null;
            }
        }
    }

    public class ManagementObject
    {
        private readonly IDictionary<string, object> _properties;

        internal ManagementObject(IDictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName] => _properties.TryGetValue(propertyName, out var value) ? value : null;
    }
}
