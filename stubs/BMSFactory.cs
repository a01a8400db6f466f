// STAND-IN for the BMS server's client factory (see BedManagerOperationsClient.cs).
namespace BMS.ServicesWrapper.BMService
{
    public static class BMSFactory
    {
        public static readonly BedManagerOperationsClient BedManagerOperationsClientWindows = new BedManagerOperationsClient();
    }
}
