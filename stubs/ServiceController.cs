// Stand-in for the Windows service control manager, which Mono does not implement on Linux
// (its ServiceController.GetServices throws NotImplementedException there). It lists the
// installed services the way Windows keeps them: one subkey a service under
// HKLM\SYSTEM\CurrentControlSet\Services, read here from Mono's registry.
using Microsoft.Win32;
using System.Linq;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

        ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public static ServiceController[] GetServices()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ServicesKey))
            {
                if (key == null)
                    return new ServiceController[0];
                return key.GetSubKeyNames().Select(name => new ServiceController(name)).ToArray();
            }
        }
    }
}
