/*
 * Installs the service process under the LocalSystem account, using the service name set in
 * InitializeComponent. Before the base install runs, Install searches the Win32_Service instances
 * through WMI for a service with that name. If it finds one, it stops the service when it can be
 * stopped and then deletes it. Any error during that removal is only logged, and the base install
 * still runs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Management;
using System.ServiceProcess;

namespace MideVio.Neo.NeoInfoRequestProcessor
{
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		#region Designer Fields

		private ServiceProcessInstaller InfoProcessorProcessInstaller;
		private ServiceInstaller InfoProcessorInstaller;
		private System.ComponentModel.Container components = null;

		#endregion

		#region Constructor

		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		#endregion


		public override void Install(IDictionary stateSaver)
		{
			try
			{
				// Servisin daha önceden yüklenip yüklenmediğinin kontrolü 
				using (ManagementClass classService = new ManagementClass("Win32_Service"))
				using (ManagementObjectCollection instances = classService.GetInstances())
				foreach (ManagementObject instance in instances)
				using (instance)
				{
					// Only the first service whose name matches is handled, because the break
					// after the delete ends the scan.
					if (instance["Name"].Equals(InfoProcessorInstaller.ServiceName))
					{
						Context.LogMessage(string.Format("Service {0} already exists. Service will be stopped and deleted for reinstallation...", InfoProcessorInstaller.ServiceName));
						
						ServiceController sc = new ServiceController(InfoProcessorInstaller.ServiceName);
						if (sc.CanStop)
						{
							sc.Stop();
							Context.LogMessage("Waiting for service to stop...");
							// If the service has not stopped within 30 seconds, this call throws,
							// the catch below logs the error, and the delete is skipped.
							sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
							Context.LogMessage("Service successfully stopped.");
						}

						instance.InvokeMethod("InterrogateService", null);
						// The result code returned by the WMI Delete method is logged but not
						// checked.
						object obj = instance.InvokeMethod("Delete", null);
						Context.LogMessage(string.Format("Service deleted for reinstallation. Delete function result code is {0}.",obj));
						break;
					}
				}
			}
			catch (Exception exc)
			{
				Context.LogMessage(string.Format("Service {0} already exists. Error occurred trying to delete service for reinstallation. Error:{1}", InfoProcessorInstaller.ServiceName, exc.ToString()));
			}
			// This runs whether or not the old service was removed.
			base.Install (stateSaver);
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// Aşağıdaki iki nesne ile, Kuyrukbekleme servisi sisteme ve ona uygun hesap altında kurulacaktır
			this.InfoProcessorProcessInstaller = new ServiceProcessInstaller();
			this.InfoProcessorInstaller = new ServiceInstaller();

			this.InfoProcessorProcessInstaller.Account = ServiceAccount.LocalSystem;
			this.InfoProcessorProcessInstaller.Password = null;
			this.InfoProcessorProcessInstaller.Username = null;

			this.InfoProcessorInstaller.ServiceName = "NeoInfoRequestProcessor";

			// Kurulacak servislerin set edilmesi
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {	this.InfoProcessorProcessInstaller, 
																						this.InfoProcessorInstaller
																					}
									);
		}
		#endregion
	}
}
