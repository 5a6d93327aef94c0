/*
 * Numbers the causes of a subnet enumeration notice; an addition and the initial listing share
 * code 1.
 */
using ZENLELIX.Tools.Messaging;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using System.Windows.Forms;
using ZENLELIX.Tools.Clients.LogMonitor;

namespace ZENLELIX.Tools.Clients.SubnetViews
{
    public enum SubnetEnumTriggerType
    {
        SubnetAddedOrInitialListing = 1,
        SubnetDeleted = 2,
        SubnetRenamedOrHasFocus = 3
    }
}
