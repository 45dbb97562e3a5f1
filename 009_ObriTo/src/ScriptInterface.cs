/*
 * Lets COM callers signal other processes through host-specific named events, and read a small
 * JSON note of the OS type. Each open method builds a name in the Global namespace from the host
 * description and a utility suffix. It then opens or creates a manual-reset event of that name and
 * sets it, which releases whatever waits on that name.
 */
using System.Threading;
using System.Windows;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObriTo
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class ScriptInterface
	{
		char OStypeIN;
		string HostDiscription = string.Empty;
		string TaskUtilityEvent = string.Empty;
		string SecurityUtilityEvent = string.Empty;
		string NetworkUtilityEvent =string.Empty;
		string DiskUtilityEvent = string.Empty;
		
		public ScriptInterface( string HostDis, char OStype)
        {
			HostDiscription = HostDis;
			OStypeIN = OStype;
        }

		public void openTaskUtility()
		{
			TaskUtilityEvent = "Global\\" + HostDiscription + "_RPCHDTaskUtilityEvent";
			
			EventWaitHandle TaskUtility_eventTM;
			// Manual reset keeps the event signalled after Set until some holder resets it. If an
			// event of this name already exists, that existing event is opened and set.
			TaskUtility_eventTM = new EventWaitHandle(false, EventResetMode.ManualReset, TaskUtilityEvent);
			TaskUtility_eventTM.Set();
		}

		public void openSecurityUtility()
		{
			SecurityUtilityEvent = "Global\\" + HostDiscription + "_RPCHDSecurityUtilityEvent";
			
			EventWaitHandle SecurityUtility_eventTM;
			SecurityUtility_eventTM = new EventWaitHandle(false, EventResetMode.ManualReset, SecurityUtilityEvent);
			SecurityUtility_eventTM.Set();
		}
		public void openNetworkUtility()
		{
			NetworkUtilityEvent = "Global\\" + HostDiscription + "_RPCHDNetworkUtilityEvent";
			
			EventWaitHandle NetworkUtility_eventTM;
			NetworkUtility_eventTM = new EventWaitHandle(false, EventResetMode.ManualReset, NetworkUtilityEvent);
			NetworkUtility_eventTM.Set();
		}
		public void openDiskUtility()
		{
			DiskUtilityEvent = "Global\\" + HostDiscription + "_RPCHDDiskUtilityEvent";
			
			EventWaitHandle DiskUtility_eventTM;
			DiskUtility_eventTM = new EventWaitHandle(false, EventResetMode.ManualReset, DiskUtilityEvent);
			DiskUtility_eventTM.Set();
		}
		
		public string getAppInfo() 
		{
			// Yields, for example, {"os":"W"} when OStype is 'W'.
			return "{\"os\":\""+OStypeIN.ToString()+"\"}";
		}
	}
}
