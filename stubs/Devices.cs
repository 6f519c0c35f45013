// Stand-in for the fingerprint SDK's device manager and scanner, which can't be had here. No
// scanner is attached, so the manager's list of devices starts empty.
using System.Collections.Generic;
using System.Linq;

namespace Neurotec.Devices
{
    public class NDevice
    {
        public string Id { get; set; }
    }

    public class NFScanner : NDevice
    {
        public void Cancel() { }
    }

    public class NDeviceCollection : List<NDevice>
    {
        public bool Contains(string id)
        {
            return this.Any(d => d.Id == id);
        }

        public NDevice this[string id]
        {
            get { return this.First(d => d.Id == id); }
        }
    }

    public class NDeviceManager
    {
        public NDeviceCollection Devices { get; } = new NDeviceCollection();
    }
}
