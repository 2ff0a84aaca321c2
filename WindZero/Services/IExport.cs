/*
 * Declares file export, with a check for whether permission is needed.
 */
namespace WindZero.Services
{
    public interface IExport
    {
        bool IsPermissionNeeded();

        bool ExportFile(string inputFileName, string outputFileName);
    }
}
