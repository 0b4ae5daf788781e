// Stand-in for the PubnubApi package (not served by the NuGet registry here): only the
// logging interface that AlphaControlAgent.Classes.PubNubLog implements.
namespace PubnubApi
{
    public interface IPubnubLog
    {
        void WriteToLog(string logText);
    }
}
