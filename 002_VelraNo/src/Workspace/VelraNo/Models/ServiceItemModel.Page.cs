using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNo.Models
{
    // Members that the Services page (ServiceViewModel) calls.
    public partial class ServiceItemModel
    {
        // Checks the Visual C++ runtimes that the Windows builds of the packages need (VCRedistChecker reads
        // the Windows registry); the packages used here need none.
        public static Task PreCheckVCDependenciesAsync(IEnumerable<ServiceItemModel> services)
        {
            return Task.CompletedTask;
        }
    }
}
