// Stands in for IPCAS.Server.Core.Service.DongleService, the check of the hardware key (a USB dongle,
// a device) that super-administrator logins need. No such device is here: the stand-in always refuses.
namespace IPCAS.Server.Core.Service;

public class DongleService
{
    /// <summary>
    /// Whether the plugged-in key grants super-administrator rights. Always false here.
    /// </summary>
    public bool CheckSuperAdmin()
    {
        return false;
    }
}
