/*
 * Signature of SystemFreezeListener.SystemDefrosted handlers, which that listener invokes with a
 * null sender.
 */
namespace AlphaControlAgent.Classes.SystemFreezeEvents
{
    public delegate void SystemDefrostEventHandler(object sender, DefrostEventArgs args);
}
