/*
 * Opens an Open Protocol session to a tightening controller. It reads the controller's identity,
 * license state, settings, tools, parameter sets and jobs, and pushes them into the shared Global
 * state and the device menus; CloseConnection tears that state down again. OpenConnection runs
 * everything in a fixed order, and the software version check comes before any other request
 * because it sets Global.customMidsAllowed. Every later helper reads that flag to choose between
 * the extended 42xx messages and standard MIDs. Each request is a send followed by a reply read on
 * the same connection, so the helpers must run one after another. Failed or unexpected replies
 * mostly yield null or empty results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ControllerCore766;
using static ControllerCore766.Constants;
using ControllerCore766.OpenProtocol;
using static ControllerCore766.Tool;
using static ControllerCore766.Wrench;
using MsgBoxDialog;
using MyDebug;
using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Communication;
using OpenProtocolInterpreter.Job;
using OpenProtocolInterpreter.ParameterSet;
using AlredorBasics;

namespace GuideMaster
{
	public static class OpenProtocol
	{
		/// <summary>
		/// Legacy hardware codes carried in the Mid0002 system type when it is not a flag value;
		/// only Computer and Controller are mapped, and anything else becomes unknown hardware.
		/// </summary>
		public enum SystemHardware
		{
			Unknown		= 000,
			Computer	= 100,
			Controller	= 200,
		}

		/// <summary>
		/// Legacy software codes carried in the Mid0002 system subtype: the hundreds digit picks
		/// the OS and the last two digits the bit width, e.g. 264 is 64-bit Linux.
		/// </summary>
		public enum SystemSoftware
		{
			Unknown		= 000,
			Windows32	= 132,
			Windows64	= 164,
			Linux32		= 232,
			Linux64		= 264,
		}

		/// <summary>
		/// Key under which the controller's license expiry warning is added to and removed from
		/// Global.priorityWarning, together with the display name used in the warning text.
		/// </summary>
		private static readonly string controllerLicenseIdentifier   = LicenseControl.LicenseIdentifier.GetIdentifierName(LicenseControl.LicenseIdentifier.IdentifierNumber.ToolControllerOpc);
		private static readonly string controllerLicenseName         = LicenseControl.LicenseIdentifier.GetLicenseName(LicenseControl.LicenseIdentifier.IdentifierNumber.ToolControllerOpc);

		public static NetworkStream				stream;

		/// <summary>
		/// Set only after a session has fully started in OpenConnection; CloseConnection closes the
		/// repository connections only while it is true and then clears it.
		/// </summary>
		private static bool						communicationRunning;
		/// <summary>
		/// Connection of the current session; SendIntegratorInfos uses this field rather than a
		/// parameter, so it must be assigned before that call.
		/// </summary>
		private static Connection				connection;

		/// <summary>
		/// Returns false when the socket does not open, when the communication start gets no
		/// Mid0002, or when the controller software is too old; in the last two cases the
		/// connection is closed again. On success the controller's tools, psets and (for tool
		/// controllers) jobs become the global lists, and the connection is registered with
		/// Global.connectionRepository.
		/// </summary>
		public static bool OpenConnection(string ip, int port)
		{
			Global.detailWindow.Clear();
			Global.detailWindow.AppendStart(Global.GetLoc("Connect_OpeningConnection").Replace("%1", ip).Replace("%2", port.ToString()));

			connection = new Connection(ip, port);

			if (!connection.Open())
				return false;

			Global.menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.Black, Global.GetLoc("Device_Connect_StartCommunication"));

			// Mid0002 is the communication start acknowledge; a default (null) result means the
			// controller did not answer with it.
			Mid0002 mid = connection.DoCommunicationStart();
			if (mid == default)
			{
				connection.Close();
				return false;
			}

			// Must run before SendIntegratorInfos and the loaders below, since it sets
			// Global.customMidsAllowed and Global.obsoleteControllerSoftware, which they read.
			if (!CheckControllerSoftwareVersion(mid.ControllerSoftwareVersion))
			{
				// The session was already started, so it is stopped before the socket is closed.
				connection.DoCommunicationStop();
				connection.Close();
				return false;
			}

			SendIntegratorInfos();

			GetAndDisplaySystemInfos(connection, mid);

			// Shown in the GUI culture's date and time format.
			Global.menuDevicesController.ControllerDateTime.Text = connection.GetControllerTime().ToString(Global.guiCultureInfo);

			communicationRunning = true;
			MyDbg.WriteLine("  communication started");

			// Settings are read only when a connection port type other than the enum's default is
			// configured.
			if (Global.settings.ConnectionPortType != default(Settings.ConnectionPorts))
			{
				Global.menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.Black, Global.GetLoc("Device_Connect_LoadSettings"));
				LoadControllerSettings(connection);
			}
			
			// Fresh repositories are created even if loading fails; a null list from GetTools
			// leaves the new repository's own list untouched.
			Global.controllerToolRepository = new GmToolRepository(1, 999);
			Global.menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.Black, Global.GetLoc("Device_Connect_LoadTools"));
			List<GmTool> tools = GetTools(connection);
			if (tools != null)
			{
				// Items just read from the controller are marked Unchanged so they are not treated
				// as local edits.
				tools.ForEach(t => { t.ChangeState = GmChangeState.Unchanged; });
				Global.controllerToolRepository.observableGmToolList = new ObservableCollection<GmTool>(tools);
			}
			
			Global.controllerTighteningRepository = new GmTighteningRepository(1, 999);
			Global.menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.Black, Global.GetLoc("Device_Connect_LoadPsets"));
			List<GmTightening> psets = GetPsets(connection);
			if (psets != null)
			{
				psets.ForEach(p => { p.ChangeState = GmChangeState.Unchanged; });
				Global.controllerTighteningRepository.observableGmTighteningList = new ObservableCollection<GmTightening>(psets);
			}

			// Jobs are only requested for tool-controller connections; otherwise
			// Global.gmJobRepository is not replaced and SetAllJobs is not called below.
			if (Global.IsToolController(Global.currentConnectionType))
			{
				Global.gmJobRepository = new GmJobRepository(1, 999);
				Global.menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.Black, Global.GetLoc("Jobs_Loading"));
				List<GmJob> jobs = GetJobs(connection);
				if (jobs != null)
				{
					jobs.ForEach(j => { j.ChangeState = GmChangeState.Unchanged; });
					Global.gmJobRepository.observableGmJobList = new ObservableCollection<GmJob>(jobs);
				}
			}

			Global.SetAllTools(Global.controllerToolRepository);
			Global.SetAllTightenings(Global.controllerTighteningRepository);
			if (Global.IsToolController(Global.currentConnectionType))
				Global.SetAllJobs(Global.gmJobRepository);

			Global.connectionRepository.AddConnection(connection);

			Global.menuDevicesController.GetTimeFromControllerAndSetInfo(true, true);

			// With the Multi port type, the repository opens connections for the loaded tool list,
			// so the tools must be loaded first.
			if (Global.settings.ConnectionPortType == Settings.ConnectionPorts.Multi)
			{
				Global.menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.Black, Global.GetLoc("Device_Connect_OpeningConnections"));
				Global.connectionRepository.OpenAllToolConnections(Global.controllerToolRepository.observableGmToolList);
			}

			Global.detailWindow.AppendStart(Global.GetLoc("Connect_OpenedConnection").Replace("%1", ip).Replace("%2", port.ToString()));
			return true;
		}

		/// <summary>
		/// Fills the controller info panel. Identity comes from the extended Mid4202 reply when
		/// custom MIDs are allowed and the controller answers with it; otherwise a Mid4202 is built
		/// from the Mid0002 system type and subtype. License expiry details come from Mid4211 when
		/// available. The method also sets Global.currentControllerDevice,
		/// Global.currentDeviceHardwareId, Global.controllerLicenseOkay and, on Linux,
		/// Global.controllerSystem.
		/// </summary>
		private static void GetAndDisplaySystemInfos(Connection connection, Mid0002 mid0002)
		{
			Mid mid = null;
			Mid4201 mid_4201;
			Mid4202 mid_4202;
			Mid4210 mid_4210;
			Mid4211 mid_4211 = default;

			// Mid4210 asks for license details; only a Mid4211 reply is kept, otherwise mid_4211
			// stays null and the simple LicenseOkay display is used below.
			if (Global.customMidsAllowed)
			{
				MyDbg.WriteLine("  sending Mid4210");
				mid_4210 = new Mid4210();
				connection.SendMid(mid_4210);
				mid = connection.GetReply();
				if (mid != null && mid.HeaderData.Mid == Mid4211.MID)
				{
					MyDbg.WriteLine("  got Mid4211");
					mid_4211 = (Mid4211) mid;
				}
			}

			if (Global.customMidsAllowed)
			{
				// mid is overwritten here, so the check below sees only the reply to Mid4201; when
				// custom MIDs are not allowed, mid stays null and the fallback branch runs.
				MyDbg.WriteLine("  sending Mid4201");
				mid_4201 = new Mid4201();
				connection.SendMid(mid_4201);
				mid = connection.GetReply();
			}

			if (mid != null && mid.HeaderData.Mid == Mid4202.MID)
			{
				MyDbg.WriteLine("  got Mid4202");
				mid_4202 = (Mid4202) mid;
				MyDbg.WriteLine("  Mac: " + mid_4202.MacAddress);
				MyDbg.WriteLine($"  HardwareType: {mid_4202.HardwareType}");
				MyDbg.WriteLine($"  OperatingSystem: {mid_4202.OperatingSystem}");
				MyDbg.WriteLine($"  SystemSize64: {mid_4202.SystemSize64}");
				MyDbg.WriteLine($"  ControllerSystem: {mid_4202.ControllerSystem}");
				MyDbg.WriteLine($"  LicenseOkay: {mid_4202.LicenseOkay}");
			}
			else
			{
				// In the built identity, the Mid0002 RBU type field is shown as the MAC address
				// and the license is taken as okay, so no license message box is raised at the end
				// of this method.
				mid_4202 = new Mid4202();
				mid_4202.MacAddress = mid0002.RBUType;
				mid_4202.LicenseOkay = true;

				SystemIdentifier systemType = (SystemIdentifier)mid0002.SystemType;
				// With the PcOrHw flag set, the platform is read from flags and the subtype
				// carries the controller system number; without it, the numeric codes of
				// SystemHardware and SystemSoftware apply.
				if (systemType.HasFlag(SystemIdentifier.PcOrHw))
				{
					mid_4202.ControllerSystem = mid0002.SystemSubType;
					systemType &= (~SystemIdentifier.PcOrHw);

					// Generic marks dedicated hardware; any other flag combination is reported as
					// a Windows PC.
					if (systemType.HasFlag(SystemIdentifier.Generic))
					{
						systemType &= (~SystemIdentifier.RaspberryPi);
						systemType &= (~SystemIdentifier.Guideline);
						systemType &= (~SystemIdentifier.Apex);
						systemType &= (~SystemIdentifier.Hmi1Core);
						mid_4202.HardwareType = Mid4202.HwType.Hardware;
					}
					else
						mid_4202.HardwareType = Mid4202.HwType.WindowsPC;

					// Bit width and OS are read from the remaining flags; without the Linux flag
					// the OS is Windows.
					mid_4202.SystemSize64 = systemType.HasFlag(SystemIdentifier.Bit64);
					mid_4202.OperatingSystem = systemType.HasFlag(SystemIdentifier.Linux)
						? Mid4202.OsType.Linux
						: Mid4202.OsType.Windows;
				}
				else
				{
					// No system number is available on this path, so 0 is used; the panel then
					// gets no DHCP suffix and, for Linux, shows system v0.
					mid_4202.ControllerSystem = 0;

					switch ((SystemHardware)mid0002.SystemType)
					{
						case SystemHardware.Computer:
							mid_4202.HardwareType = Mid4202.HwType.WindowsPC;
							break;
						case SystemHardware.Controller:
							mid_4202.HardwareType = Mid4202.HwType.Hardware;
							break;
						default:
							mid_4202.HardwareType = Mid4202.HwType.Unknown;
							break;
					}

					// Example: SystemSubType 132 gives 32-bit Windows and 264 gives 64-bit Linux;
					// any other value leaves the OS unknown and 32-bit.
					switch ((SystemSoftware)mid0002.SystemSubType)
					{
						case SystemSoftware.Linux32:
							mid_4202.OperatingSystem = Mid4202.OsType.Linux;
							mid_4202.SystemSize64 = false;
							break;
						case SystemSoftware.Linux64:
							mid_4202.OperatingSystem = Mid4202.OsType.Linux;
							mid_4202.SystemSize64 = true;
							break;
						case SystemSoftware.Windows32:
							mid_4202.OperatingSystem = Mid4202.OsType.Windows;
							mid_4202.SystemSize64 = false;
							break;
						case SystemSoftware.Windows64:
							mid_4202.OperatingSystem = Mid4202.OsType.Windows;
							mid_4202.SystemSize64 = true;
							break;
						default:
							mid_4202.OperatingSystem = Mid4202.OsType.Unknown;
							mid_4202.SystemSize64 = false;
							break;
					}
				}
			}

			ControllerDevice newDevice;
			// Global.currentControllerDevice is always replaced here, falling back to Unknown when
			// the hardware type is neither value.
			switch (mid_4202.HardwareType)
			{
				case Mid4202.HwType.WindowsPC:
					newDevice = ControllerDevice.WindowsPC;
					break;
				case Mid4202.HwType.Hardware:
					newDevice = ControllerDevice.Hardware;
					break;
				default:
					newDevice = ControllerDevice.Unknown;
					break;
			}
			Global.currentControllerDevice = newDevice;

			Global.menuDevicesController.ControllerName.Text           = mid0002.ControllerName.Trim();
			Global.menuDevicesController.ControllerSerNum.Text         = mid0002.ControllerSerialNumber.Trim();
			// The trimmed serial number also serves as the hardware id of the current device.
			Global.currentDeviceHardwareId                             = mid0002.ControllerSerialNumber.Trim();

			// CheckControllerSoftwareVersion sets this flag when the version is below the
			// recommended minimum; the version text then gets an update hint and a red color.
			if (Global.obsoleteControllerSoftware)
			{
				Global.menuDevicesController.ControllerSoftware.Text       = mid0002.ControllerSoftwareVersion.Trim() + " (" + Global.GetLoc("Device_Info_Software_Update") + ")";
				Global.menuDevicesController.ControllerSoftware.Foreground = Global.IndianRedBrush;
			}
			else
			{
				Global.menuDevicesController.ControllerSoftware.Text       = mid0002.ControllerSoftwareVersion.Trim();
				Global.menuDevicesController.ControllerSoftware.Foreground = Global.DarkGreenBrush;
			}

			Global.menuDevicesController.ControllerMacAddress.Text     = mid_4202.MacAddress.Trim();
			string dhcpText = "";
			// Only controller system 4 or higher reports DHCP state; lower systems show the bare
			// IP address.
			if (mid_4202.ControllerSystem >= 4)
				dhcpText = mid_4202.DhcpActive ? " (DHCP)" : " (static)";
			Global.menuDevicesController.ControllerIpAddress.Text = Global.connectionRepository.ipAddress + dhcpText;

			// Without Mid4211 only a present or absent license text is shown.
			if (mid_4211 == null)
			{
				if (mid_4202.LicenseOkay)
				{
					Global.menuDevicesController.ControllerLicense.Text        = Global.GetLoc("Device_Info_License_Okay");
					Global.menuDevicesController.ControllerLicense.Foreground  = Global.programVariants.TextBrush;
				}
				else
				{
					Global.menuDevicesController.ControllerLicense.Text        = Global.GetLoc("Device_Info_License_NotPresent");
					Global.menuDevicesController.ControllerLicense.Foreground  = Global.RedBrush;
				}
			}
			else
			{
				// Remaining days are truncated toward zero: 10.9 days gives 10, and an expiry half
				// a day ago gives 0.
				TimeSpan warnTimeSpan = mid_4211.ExpireDate - DateTime.Now;
				int warnTimeSpanDays = (int) warnTimeSpan.TotalDays;

				// Any earlier warning under this identifier is removed first, so a warning remains
				// only when the current level is Warn.
				Global.priorityWarning.RemWarning(controllerLicenseIdentifier);
				Brush textColorL;
				switch ((HardwareValidation.LicenseInfo.LicenseWarnLevel)(mid_4211.WarnLevel))
				{
					case HardwareValidation.LicenseInfo.LicenseWarnLevel.Error:
						textColorL = Brushes.Red;
						break;
					case HardwareValidation.LicenseInfo.LicenseWarnLevel.Warn:
						textColorL = Brushes.IndianRed;
						Global.priorityWarning.AddWarning(SolteLor.PriorityWarning.WarnType.MarkedTask, controllerLicenseIdentifier, HardwareValidation.LicenseInfo.GetExpireWarnText(controllerLicenseName, warnTimeSpanDays));
						break;
					case HardwareValidation.LicenseInfo.LicenseWarnLevel.Okay:
						textColorL = Global.programVariants.TextBrush;
						break;
					default:
						textColorL = Brushes.Black;
						break;
				}
				
				// The same status text and color go to both the controller panel and the RalreTro
				// panel.
				string licenseStatustext_Controller = HardwareValidation.Validation.GetLicenseStatusText((HardwareValidation.LicenseInfo.LicenseInfoStatus)(mid_4211.InfoStatus), mid_4211.ExpireDate, Global.settings.GuiLanguage);
				Global.menuDevicesController.ControllerLicense.Text       = licenseStatustext_Controller;
				Global.menuDevicesController.ControllerLicense.Foreground = textColorL;

				Global.menuDevicesRalreTro.License_TextBlock.Text = licenseStatustext_Controller;
				Global.menuDevicesRalreTro.License_TextBlock.Foreground = textColorL;
			}

			// Taken from Mid4202 only, even when Mid4211 details were shown.
			Global.controllerLicenseOkay = mid_4202.LicenseOkay;

			if (mid_4202.OperatingSystem == Mid4202.OsType.Linux)
			{
				// For Linux, a "+" is appended for systems 2 to 5 when
				// Global.ControllerHasV6Scripts is set, e.g. "Controller, System v3+".
				string systemText = (mid_4202.ControllerSystem >= 2 && mid_4202.ControllerSystem < 6 && Global.ControllerHasV6Scripts) ? "+" : "";
				Global.menuDevicesController.ControllerSystem.Text         = $"Controller, System v{mid_4202.ControllerSystem}{systemText}";
				Global.controllerSystem                                    = mid_4202.ControllerSystem;
				Global.menuDevicesController.UpdateGuiFromSystem(mid_4202.ControllerSystem);
			}
			else
			{
				// Any non-Linux OS, including unknown, is shown as Windows and updates the GUI as
				// system 0.
				Global.menuDevicesController.ControllerSystem.Text         = $"Computer, Windows, {(mid_4202.SystemSize64 ? 64 : 32)} Bit";
				Global.menuDevicesController.UpdateGuiFromSystem(0);
			}

			// Mid4211 at revision 2 or later with a valid license file counts as expiry
			// information, which suppresses the no-license message box.
			bool expireWarningValid = mid_4211 != null && mid_4211.HeaderData.Revision >= 2 && mid_4211.XmlLicenseValid;
			if (!mid_4202.LicenseOkay && !expireWarningValid)
			{
				MsgBox.Show(Global.GetLoc("Device_Req_ControllerNoLicense"), MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Tells the controller which integrating software is connecting, as a Mid4203, and is
		/// skipped entirely without custom MIDs. The reply is read and logged but changes no state.
		/// </summary>
		private static void SendIntegratorInfos()
		{
			if (!Global.customMidsAllowed)
				return;

			MyDbg.WriteLine("  sending Mid4203");

			Mid4203 mid = new Mid4203();
			mid.CompanyName        = "Obbetix";
			// The reported name depends on whether the pro license is active at connect time.
			mid.SoftwareName       = Global.ProLicenseIsActive(false) ? "GuideMaster Pro" : "GuideMaster";
			mid.SoftwareVersion    = Constants.versionString;
			// Information carries the configured connection port type, e.g. "Connection:Multi".
			mid.Information        = $"Connection:{Global.settings.ConnectionPortType}";

			connection.SendMid(mid);

			Mid replyMid = connection.GetReply();
			if (replyMid != null)
			{
				MyDbg.WriteLine("  got reply");
				if (replyMid.HeaderData.Mid == Mid0005.MID)
				{
					MyDbg.WriteLine("  got Mid0005");
				}
			}
		}

		/// <summary>
		/// Closes all repository connections only when a session had started, then removes the
		/// license warning and clears the global tool, tightening and job lists.
		/// </summary>
		public static void CloseConnection()
		{
			MyDbg.WriteLine("----- CloseConnection() -----");
			Global.detailWindow.Clear();
			Global.detailWindow.AppendStart(Global.GetLoc("Connect_ClosingConnections"));

			// closes all (also wrench) connections:
			if (communicationRunning)
			{
				Global.connectionRepository.CloseAllConnections();
				communicationRunning = false;
			}

			Global.priorityWarning.RemWarning(controllerLicenseIdentifier);

			Global.controllerToolRepository                   = null;
			Global.controllerTighteningRepository             = null;

			Global.SetAllTools(null);
			Global.SetAllTightenings(null);
			Global.SetAllJobs(null);
		}

		/// <summary>
		/// Requests the job id list with Mid0030 and then each job's details. Returns null when
		/// there is no reply, when the reply is not Mid0031, or when IntGetJobs returns null.
		/// </summary>
		public static List<GmJob> GetJobs(Connection connection)
		{
			MyDbg.WriteLine("GetJobs()...");

			// get jobIds:
			Mid mid;
			Mid0030 mid_0030 = new Mid0030();
			connection.SendMid(mid_0030);
			mid = connection.GetReply();
			if (mid == null)
			{
				MyDbg.WriteLine("GetJobs(), mid == null XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX");
				return null;
			}
			else if (mid.HeaderData.Mid != Mid0031.MID)
			{
				MyDbg.WriteLine($"mid != 31: {mid.HeaderData.Mid}");
				return null;
			}

			Mid0031 mid_0031 = (Mid0031) mid;
			// Both the list count and the TotalJobs field are logged so they can be compared.
			List<int> jobIds = mid_0031.JobIds;
			MyDbg.WriteLine($"  received {jobIds.Count} Jobs");

			// are the attributes to 'NumberOfJobIDs' and 'TotalParameterSets' helping to verify transmission errors?
			MyDbg.WriteLine($"  received {mid_0031.TotalJobs} Jobs");
			MyDbg.WriteLine("  " + string.Join(',', jobIds));

			// now we have the available jobIds, load all parameters and build up the list
			List<GmJob> jobList = IntGetJobs(connection, jobIds);

			MyDbg.WriteLine("GetJobs() done");

			return jobList;
		}

		/// <summary>
		/// Requests each job with Mid0032 revision 3 and builds a GmJob from the Mid0033 reply, and
		/// needs custom MIDs, otherwise it returns null. A job with no reply or another reply MID
		/// is skipped, while a Mid0005 reply aborts and returns null for the whole list.
		/// </summary>
		private static List<GmJob> IntGetJobs(Connection connection, List<int> jobIds)
		{
			List<GmJob> jobList = new List<GmJob>();

			if (!Global.customMidsAllowed)
				return null;

			foreach (int jobId in jobIds)
			{
				Mid0032 mid_0032 = new Mid0032(3);
				mid_0032.JobId = jobId;
				connection.SendMid(mid_0032);
				Mid mid = connection.GetReply();
				if (mid == null)
					continue;
				
				if (mid.HeaderData.Mid == Mid0005.MID)
					return null;

				if (mid.HeaderData.Mid == Mid0033.MID)
				{
					Mid0033 mid_0033 = (Mid0033) mid;
					// The GmJob is created with the requested id, then Id is overwritten with the
					// id the controller reports in Mid0033.
					GmJob job = new GmJob(jobId);
					job.Id                 = mid_0033.JobId;
					job.Name               = mid_0033.JobName.Trim();
					job.ForcedOrder        = (int) mid_0033.ForcedOrder;
					job.JobBatchMode       = (int) mid_0033.JobBatchMode;
					job.ToolLoosening      = (int) mid_0033.ToolLoosening;
					job.LockAtJobDone      = mid_0033.LockAtJobDone;

					job.StepList = new List<GmJobStep>();
					// Steps are numbered from 1 in the order of the parameter set list, e.g. three
					// entries become steps 1, 2 and 3.
					int i = 1;
					foreach (OpenProtocolInterpreter.Job.ParameterSet ps in mid_0033.ParameterSetList)
					{
						GmJobStep step = new GmJobStep(job, ps.TypeId, ps.BatchSize, ps.JobStepName.Trim());
						step.Number = i++;
						job.StepList.Add(step);
					}

					jobList.Add(job);
				}
			}

			return jobList;
		}

		/// <summary>
		/// Asks for the tool table with a Mid0006 data request for MID 0701, reads the raw reply
		/// string and lets ParseMid0701 turn it into tools. Returns null when the reply is missing
		/// or is not Mid0701, otherwise a list that may be empty.
		/// </summary>
		public static List<GmTool> GetTools(Connection connection)
		{
			MyDbg.WriteLine("GetTools()...");

			List<GmTool> tools = new List<GmTool>();

			Mid0006 mid_0006;

			// request Mid0701:
			MyDbg.WriteLine("  sending Mid0006...");
			mid_0006 = new Mid0006("0701", 1, "");
			connection.SendMid(mid_0006);
			MyDbg.WriteLine("  sent Mid0006");

			// fetch the Mid0701 reply message:
			string r = connection.GetReplyString(1000);
			MyDbg.WriteLine("  got ReplyString: '" + r + "'");
			// The first 20 characters are the Open Protocol header, whose characters 4 to 7 hold
			// the MID number; shorter replies or any other MID are rejected.
			if (r == null || r.Length < 20 || r.Substring(4, 4) != "0701")
			{
				MyDbg.WriteLine("  not Mid0701");
				return null;
			}
			MyDbg.WriteLine("  got Mid0701");
			Global.detailWindow.AppendReceive(Global.GetLoc("Details_ReceivedMid") + " 0701 " + ControllerCore766.MidNames.GetName(701));

			// parse and use the Mid0701 reply GmMessage:
			ParseMid0701(r, tools);

			MyDbg.WriteLine($"GetTools() done, tools: {tools.Count}");

			return tools;
		}

		/// <summary>
		/// Requests the pset id list with Mid0010 and then reads each pset. The extended Mid4204
		/// path is tried first; when it yields null (custom MIDs off, or a Mid0005 reply), all
		/// psets are read again through standard Mid0012 requests.
		/// </summary>
		public static List<GmTightening> GetPsets(Connection connection)
		{
			Mid mid;
			MyDbg.WriteLine("GetPsets()...");
			// request indices of available psets:
			Mid0010 mid_0010 = new Mid0010();
			connection.SendMid(mid_0010);
			mid = connection.GetReply();
			if (mid == null)
			{
				MyDbg.WriteLine("GetPsets(), mid == null XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX");
				return null;
			}
			else if (mid.HeaderData.Mid != Mid0011.MID)
			{
				MyDbg.WriteLine($"mid != 11: {mid.HeaderData.Mid}");
				return null;
			}
			Mid0011 mid_0011 = (Mid0011) mid;
			List<int> psetIds = mid_0011.ParameterSets;
			MyDbg.WriteLine($"  received {psetIds.Count} Psets");
			// are the attributes to 'NumberOfJobIDs' and 'TotalParameterSets' helping to verify transmission errors?
			MyDbg.WriteLine($"  received {mid_0011.TotalParameterSets} Psets");
			MyDbg.WriteLine("  " + string.Join(',', psetIds));

			List<GmTightening> tighteningList = GetPsetsNew(connection, psetIds);
			// Only null triggers the fallback; an empty list from the extended path is returned as
			// it is.
			if (tighteningList == null)
				tighteningList = GetPsetsOld(connection, psetIds);

			MyDbg.WriteLine("GetPsets() done");

			return tighteningList;
		}

		/// <summary>
		/// Builds one GmTightening per pset from the extended Mid4205 reply, including fix values,
		/// extension length, tool reference and the mode, type and unit enums. Psets with no reply
		/// or another reply MID are skipped; a Mid0005 reply returns null at once, so GetPsets
		/// switches to GetPsetsOld.
		/// </summary>
		private static List<GmTightening> GetPsetsNew(Connection connection, List<int> psets)
		{
			List<GmTightening> tighteningList = new List<GmTightening>();

			if (!Global.customMidsAllowed)
				return null;

			foreach (int pset in psets)
			{
				Mid4204 mid_4204 = new Mid4204();
				mid_4204.PsetId = pset;
				connection.SendMid(mid_4204);
				Mid mid = connection.GetReply();
				if (mid == null)
					continue;

				if (mid.HeaderData.Mid == Mid0005.MID)
					return null;

				if (mid.HeaderData.Mid == Mid4205.MID)
				{
					Mid4205 mid_4205 = (Mid4205) mid;
					GmTightening t = new GmTightening(pset);
					t.tighteningType = GmTightening.GmTighteningType.Pset;

					t.Name                 = mid_4205.ParameterSetName.Trim();
					t.TorqueMin            = (double) mid_4205.MinTorque;
					t.TorqueTarget         = (double) mid_4205.TorqueFinalTarget;
					t.TorqueMax            = (double) mid_4205.MaxTorque;
					t.AngleMin             = mid_4205.MinAngle;
					t.AngleTarget          = mid_4205.AngleFinalTarget;
					t.AngleMax             = mid_4205.MaxAngle;
					t.TorqueSnug           = (double) mid_4205.AngleSnugPoint;
					t.BatchSize            = mid_4205.BatchSize;
					t.TorqueFix            = (double) mid_4205.TorqueFix;
					t.AngleFix             = (double) mid_4205.AngleFix;
					t.ExtLen               = (double) mid_4205.ExtensionLength;
					t.ToolRef              = mid_4205.ToolReference;
					t.Mode                 = (MeasureMode.GmMeasureMode) mid_4205.MeasuringMode;
					t.Type                 = (MeasureType.GmMeasureType) mid_4205.TighteningType;
					t.Unit                 = (MeasureUnit.GmUnit) mid_4205.Unit;
					tighteningList.Add(t);
				}
			}

			return tighteningList;
		}

		/// <summary>
		/// Requests each pset with Mid0012 revision 2 and reads a typed Mid0013 reply; a pset with
		/// no reply is only logged and left out. Fix values and extension length are set to 0 on
		/// this path, while tool reference, mode, type and unit are decoded from FirstTarget.
		/// </summary>
		private static List<GmTightening> GetPsetsOld(Connection connection, List<int> psets)
		{
			List<GmTightening> tighteningList = new List<GmTightening>();

			foreach (int pset in psets)
			{
				// revision:2 gets certain additional infos:
				Mid0012 mid_0012 = new Mid0012(pset, 2);
				connection.SendMid(mid_0012);
				Mid0013 mid_0013 = connection.GetReply<Mid0013>(1000);
				if (mid_0013 == null)
				{
					MyDbg.WriteLine("GetReply<Mid0013>() returned null");
				}
				else
				{
					GmTightening t = new GmTightening(pset);
					t.tighteningType = GmTightening.GmTighteningType.Pset;

					t.Name                 = mid_0013.ParameterSetName.Trim();
					t.TorqueMin            = (double) mid_0013.MinTorque;
					t.TorqueTarget         = (double) mid_0013.TorqueFinalTarget;
					t.TorqueMax            = (double) mid_0013.MaxTorque;
					t.AngleMin             = mid_0013.MinAngle;
					t.AngleTarget          = mid_0013.AngleFinalTarget;
					t.AngleMax             = mid_0013.MaxAngle;
					t.TorqueSnug           = (double) mid_0013.StartFinalAngle;
					t.BatchSize            = mid_0013.BatchSize;
					t.TorqueFix            = 0.0;
					t.AngleFix             = 0.0;
					t.ExtLen               = 0.0;

					decimal              decValue;
					decimal              truncatedValue;
					ControllerCore766.Constants.Units           unit;
					ControllerCore766.Constants.TighteningType  tighteningTypeEnum;
					ControllerCore766.Constants.MeasuringMode   measuringModeEnum;
					int                  toolReference  = 0;

					// FirstTarget packs four values. After dividing by 1000, the integer part is
					// the unit, the next decimal digit the tightening type, the next the measuring
					// mode, and the remaining fraction times 1000 the tool reference. Example:
					// 2135.5 becomes 2.1355, giving unit 2, type 1, mode 3, and 0.55 times 1000
					// gives tool reference 550.
					decValue       = mid_0013.FirstTarget;
					decValue       = decValue / 1000;
					truncatedValue = Math.Truncate(decValue);
					unit           = (ControllerCore766.Constants.Units) (int) truncatedValue;
					decValue       = (decValue - truncatedValue) * 10;

					truncatedValue = Math.Truncate(decValue);
					tighteningTypeEnum = (ControllerCore766.Constants.TighteningType) (int) truncatedValue;
					decValue       = (decValue - truncatedValue) * 10;

					truncatedValue = Math.Truncate(decValue);
					measuringModeEnum = (ControllerCore766.Constants.MeasuringMode) (int) truncatedValue;
					truncatedValue = (decValue - truncatedValue) * 1000;
					// The cast drops any fraction left after the last multiplication.
					toolReference  = (int) truncatedValue;

					t.ToolRef = toolReference;
					t.Mode    = (MeasureMode.GmMeasureMode) measuringModeEnum;
					t.Type    = (MeasureType.GmMeasureType) tighteningTypeEnum;
					t.Unit    = (MeasureUnit.GmUnit) unit;

					MyDbg.WriteLine($"  Pset {pset}  FirstTarget: {mid_0013.FirstTarget}: '{t.Name}' {t.Mode} {t.Type} {t.Unit} {t.ToolRef}");

					tighteningList.Add(t);
				}
			}

			return tighteningList;
		}

		/// <summary>
		/// Parses the raw Mid0701 tool table and appends valid tools to the given list; malformed
		/// entries are skipped, and a non-numeric entry count returns without adding anything.
		/// </summary>
		private static void ParseMid0701(string s, List<GmTool> tools)
		{
			int id     = 0;
			int serNum = 0;
			int port   = 0;
			int portA  = 0;
			int portB  = 0;
			MyDbg.WriteLine("ParseMid0701()...");
			// The fixed offsets below count positions in the string after NUL characters have been
			// removed.
			s = s.Replace("\0", "");
			// Characters 20 to 22, right after the header, hold the number of entries.
			if (!int.TryParse(s.Substring(20, 3), out int entries))
				return;
			MyDbg.WriteLine($"  entries: {entries}");
			// Each entry is 94 characters long, starting at offset 23: a 4-digit id, a
			// 30-character "serial,port[,unit]" field, a 30-character name and a 30-character type
			// name. Example: the third entry starts at 23 + 2*94 = 211.
			const int off    = 23;
			const int oSize  = 4;
			const int nSize  = 30;
			ControllerCore766.Constants.Units unit;
			string name, typeName;
			int index = off;
			// Skipped entries still advance index by one entry size, so later entries stay
			// aligned.
			for (int i = 0; i < entries; i++, index += oSize + 3*nSize)
			{
				if (!int.TryParse(s.Substring(index, oSize), out id))
					continue;	// ID not found or valid

				string joinedString = s.Substring(index + oSize, nSize).Trim();
				MyDbg.WriteLine(joinedString);
				string[] tokens = joinedString.Split(',');
				// Exactly two or three comma-separated tokens are accepted, e.g. "1234,3" or
				// "1234,5/6,Nm".
				if(tokens.Length<2 || tokens.Length>3)	// tool entry has at least 2, at most 3 entries: serialnum,port,[Unit]
					continue;

				MyDbg.WriteLine("Sernum: "+tokens[0] + "   Ports: "+tokens[1] + "   Unit: "+(tokens.Length>2 ? tokens[2] : "-"));

				if (!int.TryParse(tokens[0], out serNum))
					continue;	// SerNum not found or valid

				// Ports are reset for each entry, so single-port tools keep PortA and PortB at 0
				// and A/B tools keep Port at 0.
				port = 0;
				portA = 0;
				portB = 0;
				// An "A/B" port pair is accepted only for RalreTro connections, and a single port
				// number only for Controller766. With any other connection type, every entry is
				// skipped.
				if (tokens[1].Contains('/'))
				{
					// Port A/Port B

					if (Global.currentConnectionType != ConnectionType.RalreTro)
						continue;	// no A/B connection with serial connection

					// Only the first two parts are read: "5/6" gives portA 5 and portB 6, while
					// "5/" is skipped because its second part is empty.
					var toolPorts = tokens[1].Split('/');
					if (!int.TryParse(toolPorts[0], out portA))
						continue;
					if (!int.TryParse(toolPorts[1], out portB))
						continue;
				}
				else
				{
					// USB port
					if (Global.currentConnectionType != ConnectionType.Controller766)
						continue;	// no A/B connection in USB
					if (!int.TryParse(tokens[1], out port))
						continue;	// Port not found or valid
				}

				// A missing unit token gives Unknown, but a unit token that Enum.TryParse rejects
				// as a Units name or number drops the entry.
				if (tokens.Length < 3)
					unit = ControllerCore766.Constants.Units.Unknown;
				else if (!Enum.TryParse(tokens[2], out unit))
					continue;

				name = s.Substring(index + oSize + nSize, nSize).Trim();
				typeName = s.Substring(index + oSize + 2*nSize, nSize).Trim();

				var tool = new GmTool();
				tool.Id        = id;
				tool.SerNum    = serNum;
				tool.Port      = port;
				tool.PortA     = portA;
				tool.PortB     = portB;
				tool.Unit      = (MeasureUnit.GmUnit) unit;
				tool.Name      = name;
				// A type name that is not a WrenchType leaves tool.Type at its GmTool default.
				if (Enum.TryParse(typeName, out WrenchType wrenchType))
					tool.Type = wrenchType;

				MyDbg.WriteLine($"  Tool Id: {tool.Id}   SerNum: {tool.SerNum}   Type: '{tool.Type}'");

				tools.Add(tool);
			}
		}

		/// <summary>
		/// Compares the controller version against the minimums in Constants and sets
		/// Global.customMidsAllowed and Global.obsoleteControllerSoftware. Returns false only for
		/// versions below the required minimum, after a warning box. An empty string, or one whose
		/// first word has fewer than three dot-separated parts, returns true without changing
		/// either flag.
		/// </summary>
		private static bool CheckControllerSoftwareVersion(string versionString)
		{
			if (string.IsNullOrEmpty(versionString))
				return true;

			var split = versionString.Split(new [] {' '}, StringSplitOptions.RemoveEmptyEntries);
			var tokens = split[0].Split('.');
			if (tokens.Length < 3) 
				return true;

			int major = int.Parse(tokens[0]);
			int minor = int.Parse(tokens[1]);
			int rev = int.Parse(tokens[2]);
			// Packs the first three parts into one number, giving minor and revision three digits
			// each: "1.12.5 beta" becomes 1012005.
			int number = (major * 1000000) + (minor * 1000) + rev;
			string numberShow = " (" + versionString.Trim() + ")";

			Global.obsoleteControllerSoftware = false;
			Global.customMidsAllowed = number >= Constants.minCustomMidsAllowedVersion;

			if (number < Constants.minRequiredControllerTotalVersion)
			{
				// Controller-App is too old and not released for public yet, so do not allow to use it
				MsgBox.Show(Global.GetLoc("Device_Req_ControllerTooOld_Text"), Global.GetLoc("Device_Req_ControllerOld_Title") + numberShow, MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}
			
			// Versions between the required and the recommended minimum connect but are flagged as
			// obsolete, which GetAndDisplaySystemInfos shows in red.
			if (number < Constants.minRecommandedControllerTotalVersion)
			{
				// Controller-App is old, so show warning
				Global.obsoleteControllerSoftware = true;
				MsgBox.Show(Global.GetLoc("Device_Req_ControllerOld_Text"), Global.GetLoc("Device_Req_ControllerOld_Title") + numberShow, MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			return true;
		}

		/// <summary>
		/// Reads controller settings into the device menus, preferring the extended Mid4206/Mid4207
		/// exchange and falling back to one standard request per setting when no Mid4207 arrives.
		/// </summary>
		private static void LoadControllerSettings(Connection connection)
		{
			Mid mid = null;

			// Extended MID for settings from Controller-App requires a recent Controller-App version
			MyDbg.WriteLine("LoadControllerSettings()...");
			if (Global.customMidsAllowed)
			{
				Mid4206 mid_4206 = new Mid4206();
				connection.SendMid(mid_4206);
				mid = connection.GetReply(1000);
				// A Mid0004 error for an unsupported revision triggers one retry with revision 1.
				if (mid != null && mid.HeaderData.Mid == Mid0004.MID && ((Mid0004)mid).ErrorCode == Error.MidRevisionUnsupported)
				{
					// on Controller-App 1.1 data rev 1 was required
					mid_4206 = new Mid4206(1);
					connection.SendMid(mid_4206);
					mid = connection.GetReply(1000);
				}
			}

			// Also reached when custom MIDs are not allowed, since mid is then still null.
			if(mid == null || mid.HeaderData.Mid != Mid4207.MID)
			{
				LoadControllerSettingsOld(connection);
				return;
			}

			Mid4207 mid_4207;

			// The header revision decides whether the old tightening results field is used.
			int revision = mid.HeaderData.Revision;
			mid_4207 = (Mid4207) mid;

			Global.menuDevicesController.AutoRetightenCheckBox.IsChecked	= mid_4207.AutoRetighten;
			Global.menuDevicesController.AddOkCheckBox.IsChecked			= mid_4207.AddOkay;
			Global.SetCountInfinite(mid_4207.BatchSize0Endless);
			Global.menuDevicesController.CountInfiniteCheckBox.IsChecked	= Global.batchSize0IsInfinite;
			// A watchdog value of 0 means off; any other value checks the box.
			Global.menuDevicesController.WatchdogCheckBox.IsChecked			= mid_4207.Watchdog != 0;	// 0 = off
			Global.menuDevicesController.TimeoutTextBox.Text				= mid_4207.Timeout.ToString();
			Global.menuDevicesRalreTro.Timeout_TextBox.Text					= mid_4207.Timeout.ToString();
			// Retries and unit values are used directly as combo box indices, so the combo item
			// order must match the controller's numbering.
			Global.menuDevicesController.RetriesCombo.SelectedIndex			= mid_4207.Retries;
			Global.menuDevicesRalreTro.Retries_ComboBox.SelectedIndex			= mid_4207.Retries;
			Global.menuDevicesController.UnitCombo.SelectedIndex			= mid_4207.Unit;

			// Before revision 2 the old tightening results input is cleared and disabled.
			if(revision >= 2)
			{
				Global.menuDevicesController.OldTightenings_TextBox.Text        = mid_4207.OldTighteningResults.ToString();
				Global.menuDevicesController.OldTightenings_TextBox.IsEnabled	= true;
				Global.menuDevicesController.OldTightenings_TextBlock.IsEnabled	= true;
			}
			else
			{
				Global.menuDevicesController.OldTightenings_TextBox.Text        = "";
				Global.menuDevicesController.OldTightenings_TextBox.IsEnabled = false;
				Global.menuDevicesController.OldTightenings_TextBlock.IsEnabled = false;
			}

			if (!Global.customMidsAllowed)
				return;

			MyDbg.WriteLine("LoadControllerSettings() done");
		}

		/// <summary>
		/// Each setting here is a separate Mid0012 round trip, seven in total, sent in the order
		/// below.
		/// </summary>
		private static void LoadControllerSettingsOld(Connection connection)
		{
			MyDbg.WriteLine("LoadControllerSettingsOld()...");

			Global.menuDevicesController.AutoRetightenCheckBox.IsChecked	= GetSettingsEntryBool(connection, Mid12Command.AutoRetighten);
			Global.menuDevicesController.AddOkCheckBox.IsChecked			= GetSettingsEntryBool(connection, Mid12Command.AddOk);
			Global.SetCountInfinite(GetSettingsEntryBool(connection, Mid12Command.BatchSize0Inf));
			Global.menuDevicesController.CountInfiniteCheckBox.IsChecked	= Global.batchSize0IsInfinite;
			string watchdogEntry = GetSettingsEntry(connection, Mid12Command.WatchDog);	//on/off
			// Any reply other than "off", including an empty one from a failed request, checks the
			// watchdog box.
			Global.menuDevicesController.WatchdogCheckBox.IsChecked			= watchdogEntry.ToLower() != "off";		// off
			Global.menuDevicesController.TimeoutTextBox.Text			    = GetSettingsEntry(connection, Mid12Command.Timeout);
			Global.menuDevicesController.RetriesCombo.SelectedIndex			= GetSettingsEntryInt(connection, Mid12Command.Retries);
			var unitText = GetSettingsEntry(connection, Mid12Command.Unit);				//Nm, ...
			// MeasureUnit.GetUnit maps the unit text, e.g. "Nm", and its enum value becomes the
			// combo index.
			Global.menuDevicesController.UnitCombo.SelectedIndex			= (int) MeasureUnit.GetUnit(unitText);

			MyDbg.WriteLine("LoadControllerSettingsOld() done");
		}

		/// <summary>
		/// Returns 0 for an empty or non-numeric reply.
		/// </summary>
		private static int GetSettingsEntryInt(Connection connection, Mid12Command cmd)
		{
			string s = GetSettingsEntry(connection, cmd);
			if (string.IsNullOrEmpty(s))
				return 0;
			if (!int.TryParse(s, out int result))
				return 0;

			return result;
		}

		/// <summary>
		/// Returns false for an empty reply or one that bool.TryParse rejects; only "true" or
		/// "false" in any letter case parse.
		/// </summary>
		private static bool GetSettingsEntryBool(Connection connection, Mid12Command cmd)
		{
			string s = GetSettingsEntry(connection, cmd);
			if (string.IsNullOrEmpty(s))
				return false;
			if (!bool.TryParse(s, out bool result))
				return false;

			return result;
		}

		/// <summary>
		/// Fetches one controller setting by sending Mid0012 with the setting command number as the
		/// pset id and revision 1, and returns the trimmed parameter set name of the Mid0013 reply.
		/// Every failure (no repository, no connection, no reply or a different MID) returns an
		/// empty string.
		/// </summary>
		private static string GetSettingsEntry(Connection connection, Mid12Command cmd)
		{
			MyDbg.WriteLine($"GetSettingsEntry({cmd})");

			//check for available tool-link dongle:
			if (Global.connectionRepository == null)
			{
				MyDbg.WriteLine("no connectionRepository");
				return "";
			}

			if (connection == null)
			{
				MyDbg.WriteLine("no connection tp port 4544");
				return "";
			}

			// revision:1 -> only ParameterSetName without tag is valid (allows to get all settings)
			Mid0012 mid_0012 = new Mid0012((int)cmd, 1);
			connection.SendMid(mid_0012);

			Mid mid = connection.GetReply(1000);
			if (mid == null)
			{
				MyDbg.WriteLine("reply mid == null");
				return "";
			}
			
			if (mid.HeaderData.Mid != Mid0013.MID)
			{
				MyDbg.WriteLine("reply mid != 13");
				return "";
			}

			// a settings Mid0013 reply apparently only has two formats:

			// StartPageDefaultView      '/R/ 0'
			// JBJog-SecondarySpeed      '/A/ 675 RPM'

			string ParameterSetName = ((Mid0013)mid).ParameterSetName.Trim();
			// The value, e.g. "/A/ 675 RPM", is returned unparsed, so callers compare or parse the
			// raw text.
			MyDbg.WriteLine("ParameterSetName: '" + ParameterSetName + "'");

			return ParameterSetName;
		}
	}
}
