using System.ServiceProcess;

/// <summary>
/// Test host: runs the mireZo library's service under mono-service, after reading the general
/// section of the evlalix.ini in the current folder for its service name.
/// </summary>
static class Program
{
    static void Main()
    {
        mireZo.INI.ReadGeneral(new mireZo.INI.IniFile("evlalix.ini"));
        ServiceBase.Run(new ServiceBase[] { new mireZo.evlalixService() });
    }
}
