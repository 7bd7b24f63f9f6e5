/*
 * Configures a tightening wrench with a parameter set, runs one tightening or a batch, and records
 * each result. There are two ways to run it. On the serial command path, SendViaCmd calls
 * SendCmdToWrench for the setup and then polls the wrench for a status. On the Open Protocol path,
 * SendViaOpenProtocol selects the set, subscribes and waits for result messages. Both paths write
 * TighteningTorque, TighteningAngle, TighteningResultList and ResultConditionSubType, store
 * results through AddToDatabaseAsync and update the status display. Both clear the shared
 * abortSend flag when they start, and their wait loops read it so Abort can end a run.
 */
namespace GuideMaster
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using Connections;
	using Database;
	using ImageAssistant;
	using MsgBoxDialog;
	using OpenProtocolInterpreter;
	using OpenProtocolInterpreter.ParameterSet;
	using OpenProtocolInterpreter.Tightening;
	using AlredorBasics;
	using SolteLor;
	using TalriZo;

	/// <summary>
	/// XmlInclude registers GmResultValues with the XmlSerializer, so the entries of
	/// TighteningResultList can be written and read back.
	/// </summary>
	[Serializable]
	[System.Xml.Serialization.XmlInclude(typeof(GmResultValues))]
	public class SE_Tightening : SequenceElement
	{
		#region Header

		/// <summary>
		/// Scratch buffer that GetDescription rebuilds from empty on each call through Append.
		/// </summary>
		private string description;

		/// <summary>
		/// Shared stop flag. Abort sets it, both Send methods clear it at their start, and their
		/// wait loops read it, directly or through CheckAbort.
		/// </summary>
		private bool abortSend = false;

		private const int HeaderLength = 20;

		/// <summary>
		/// Derived from the constants around it: 9999 - 20 - 1 = 9978. A const may use EndLength
		/// even though EndLength is declared below.
		/// </summary>
		private const int maxDataFieldLength = 9999 - HeaderLength - EndLength;

		private const int EndLength = 1;

		private const int maxMessageLength = 9999;

		private const int maxMessageLength0 = 10000;

		/// <summary>
		/// By the XmlSerializer "...Specified" naming pattern, the TighteningPassed element is
		/// written only when this is true, so a null value leaves the element out. The two
		/// properties below follow the same pattern.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool TighteningPassedSpecified { get { return (TighteningPassed != null); } }

		public bool? TighteningPassed { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		public bool TighteningTorqueSpecified { get { return (TighteningTorque != null); } }

		public double? TighteningTorque { get; set; }

		[System.Xml.Serialization.XmlIgnore]
		public bool TighteningAngleSpecified { get { return (TighteningAngle != null); } }

		public double? TighteningAngle { get; set; }

		/// <summary>
		/// Holds one entry per finished tightening, with timestamp, status, torque and angle. Each
		/// Send method replaces it with a fresh list before running, so it only holds the latest
		/// run.
		/// </summary>
		public List<GmResultValues> TighteningResultList { get; set; }

		/// <summary>
		/// Starts with an empty result list so that ClearResultValues and Clone can use it without
		/// a null check.
		/// </summary>
		public SE_Tightening()
		{
			ElementType = SequenceElementType.Tightening;
			this.TighteningResultList = new List<GmResultValues>();
		}

		#endregion Header

		#region public Methods

		/// <summary>
		/// Resets the stored outcome of the last run. The configured Tightening and
		/// ResultConditionSubType are left as they are.
		/// </summary>
		public override void ClearResultValues()
		{
			TighteningPassed = null;
			TighteningTorque = null;
			TighteningAngle = null;
			TighteningResultList.Clear();
		}

		/// <summary>
		/// The base clone is cast back to this type. Giving the copy its own list means that adding
		/// or clearing results on one element does not show up in the other, though both lists
		/// start with the same entries.
		/// </summary>
		public override SE_Tightening Clone()
		{
			var se = (SE_Tightening)base.Clone();
			se.TighteningResultList = new List<GmResultValues>(TighteningResultList);
			return se;
		}

		/// <summary>
		/// Unlike Clone, this also replaces the referenced tightening with its own deep copy, so
		/// editing the set on the copy leaves the original alone. Tightening must be non-null here,
		/// since DeepClone is called on it directly.
		/// </summary>
		public SequenceElement DeepClone()
		{
			var se = Clone();
			se.Tightening = Tightening.DeepClone();
			return se;
		}

		/// <summary>
		/// Only raises the flag. A running SendViaCmd notices it after its current 100 ms poll.
		/// SendViaOpenProtocol notices it through CheckAbort and its wait loop.
		/// </summary>
		public override void Abort()
		{
			MyDebug.MyDbg.WriteLine("SE_Tightening.Abort()");
			abortSend = true;
		}

		/// <summary>
		/// Joins the quoted name, type, mode and DataString with single spaces; for example, name A
		/// gives "\"A\" &lt;type&gt; &lt;mode&gt; &lt;data&gt;". An empty part still adds its
		/// separator, so an empty DataString leaves a trailing space.
		/// </summary>
		public override string GetDescription(string language = null)
		{
			if (Tightening == null) return "-";
			description = "";
			Append($"\"{Tightening.Name}\"", " ");
			Append(Tightening.Type.ToString(), " ");
			Append(Tightening.Mode.ToString(), " ");
			Append(Tightening.DataString, " ");

			return description;
		}

		/// <summary>
		/// The separator is added only when something is already there, so the first part gets no
		/// leading space.
		/// </summary>
		private void Append(string s, string sep = " ")
		{
			if (description != "")
				description += sep;
			description += s;
		}

		/// <summary>
		/// Selects the row of this element's tightening in the pset grid. The list comes from the
		/// controller repository when a controller is selected and from the local repository
		/// otherwise. Rows are matched by Id, not by reference, so a copy with the same Id still
		/// finds its row.
		/// </summary>
		public override void UpdateGuiFromClass()
		{
			MyDebug.MyDbg.WriteLine("SE_Tightening.UpdateGuiFromClass()");

			if (Tightening == null)
			{
				// Setting the index to -1 clears the grid selection. The same reset is used in
				// each case where no row can be shown.
				Global.menuSequences.Tightenings.DataGridPsets.SelectedIndex = -1;
				return;
			}
			ObservableCollection<GmTightening> tighteningList = null;
			// When a controller is selected but its repository is null, tighteningList stays null
			// and the check below clears the selection.
			if (Global.IsAnyControllerSelected())
			{
				if (Global.controllerTighteningRepository != null)
					tighteningList = Global.controllerTighteningRepository.observableGmTighteningList;
			}
			else
			{
				tighteningList = Global.gmTighteningRepository.observableGmTighteningList;
			}
			if (tighteningList == null || tighteningList.Count == 0)
			{
				Global.menuSequences.Tightenings.DataGridPsets.SelectedIndex = -1;
				return;
			}

			GmTightening pset = tighteningList.FirstOrDefault(t => t.Id == Tightening.Id);
			if (pset == null)
			{
				Global.menuSequences.Tightenings.DataGridPsets.SelectedIndex = -1;
				return;
			}

			Global.menuSequences.Tightenings.DataGridPsets.SelectedItem = pset;
			Global.menuSequences.Tightenings.DataGridPsets.ScrollIntoView(pset);
		}

		/// <summary>
		/// Clears only the parameter set reference. Results of a previous run stay until
		/// ClearResultValues is called.
		/// </summary>
		public override void SetToDefault()
		{
			this.Tightening = null;
		}

		/// <summary>
		/// Runs the tightening over the serial command interface using three nested loops. The
		/// outer loop counts batch items, the middle loop repeats an item after a retry, and the
		/// inner loop polls every 100 ms with the command that matches the measure type until a
		/// status arrives. It returns false on a rejected setup or an abort. Otherwise it returns
		/// the last command result held in success, so a failed tightening can still return true.
		/// </summary>
		public override bool SendViaCmd(GmTool tool, bool waitForResult = true)
		{
			int totalWaitTime = 0;
			bool success;
			TighteningResultList = new List<GmResultValues>();

			abortSend = false;
			GmTightening tightening = Tightening;
			if (tightening == null) return false;

			// Normalises the batch size: 0 means one tightening, and a negative value means no
			// end, shown as "∞". For example, -1 becomes Int32.MaxValue.
			int batchSize = tightening.BatchSize;
			if (batchSize == 0) batchSize = 1;
			if (batchSize < 0) batchSize = Int32.MaxValue;
			int loopCountCurrent = 1;
			// Set when the retry dialog is cancelled: the failure is already stored.
			bool retryCancelled = false;
			// One connection entry covers the whole run, and each return path below disconnects
			// it. SendCmdToWrench opens and closes its own entry for every setup.
			ConnectEntry connectEntry = Global.connectManager.Connect(tool);
			var serialCore = Global.connectManager.GetSerialCore(tool);

			// Shows this tightening's image assist and sets all markers to neutral first, so each
			// item can then be marked active, IO or NIO by its loop count.
			Global.currentAssistControl?.CurrentAssistEntry = tightening.ImageAssist;
			tightening.ImageAssist?.SetVisualModeForAll(Marker.MarkerMode.Neutral);
			do
			{
				// The timestamp is taken once per batch item, before any retry, so a retried item
				// keeps the time of its first attempt in TighteningResultList.
				DateTime tighteningTimestamp = DateTime.Now;
				string prefix;
				double torque;
				double angle;
				StwCommand.TighteningResultStatus tighteningResultStatus;
				string statusStr;
				string statusStr2;
				string statusStr3;
				bool retry;
				do
				{
					retry = false;
					prefix = "";
					if (batchSize > 1)
					{
						//  Zeige die xte Schraubung von insgesamt n Schraubungen aus Batch als prefix (z.B. "3/5")
						string totalString = (batchSize == Int32.MaxValue) ? "∞" : batchSize.ToString();
						prefix = $"{loopCountCurrent}/{totalString}";
					}
					MyDebug.MyDbg.WriteLine(Global.GetLoc("Details_SendViaCmd_Sending"));
					Global.detailWindow.AppendSend(Global.GetLoc("Details_Tightening_Sending"));
					NewStatus = new ExtendedStatus(prefix, Global.GetLoc("Execution_Status_Sending"), ExtendedStatus.Color.Black);
					tightening.ImageAssist?.SetVisualMode(loopCountCurrent, Marker.MarkerMode.Active);
					tightening.ImageAssist?.ShowInfo(loopCountCurrent);

					// True means the wrench accepted the setup, and false ends the step with
					// false after disconnecting.
					success = SendCmdToWrench(tightening, tool, prefix);
					if (!success)
					{
						Global.connectManager.Disconnect(connectEntry);
						return false;
					}
					// Without waiting, only the first item of a batch is set up, and no result is
					// recorded or stored.
					if (!waitForResult)
					{
						//  falls kein wait 
						Global.connectManager.Disconnect(connectEntry);
						return true;
					}
					//  warte auf Schrauberreaktion
					Global.detailWindow.AppendSend(Global.GetLoc("Details_SendViaCmd_Waiting"));
					// These are reset before each poll series so an attempt never reports the
					// previous one's values. If every poll fails, they stay at zero and
					// MS_NoStatus.
					torque = 0;
					angle = 0;
					tighteningResultStatus = StwCommand.TighteningResultStatus.MS_NoStatus;
					statusStr = "";
					statusStr2 = null;
					statusStr3 = null;

					// These limits only decide the green or red colour of the running status; pass
					// or fail comes from the status the wrench reports. A missing limit falls back
					// to ±10% of the target, so a target of 20 with no min or max gives 18 and 22.
					double torqueMin = tightening.TorqueMin != 0 ? tightening.TorqueMin : tightening.TorqueTarget * 0.9;
					double torqueMax = tightening.TorqueMax != 0 ? tightening.TorqueMax : tightening.TorqueTarget * 1.1;
					double angleMin = tightening.AngleMin != 0 ? tightening.AngleMin : tightening.AngleTarget * 0.9;
					double angleMax = tightening.AngleMax != 0 ? tightening.AngleMax : tightening.AngleTarget * 1.1;
					// The command objects are created once per attempt and reused for every poll.
					var cmdJNT = new Command_JNT(serialCore);
					var cmdJNA = new Command_JNA(serialCore);
					var cmdJTA = new Command_JTA(serialCore);
					var cmdJAT = new Command_JAT(serialCore);

					do
					{
						Thread.Sleep(100);
						totalWaitTime += 100;
						var pass = false;
						// Each measure type checks its own values for the colour. JNT checks
						// torque only and forces the angle to 0, JNA checks angle only, and JTA
						// and JAT check both. A failed poll leaves the values unchanged and the
						// loop polls again.
						switch (tightening.Type)
						{
							case MeasureType.GmMeasureType.JNT:
								{
									Global.detailWindow.AppendSend(cmdJNT, tool);
									success = cmdJNT.ExecuteCommand(tool.SerNum);
									Global.detailWindow.AppendReceive(cmdJNT, tool, success);
									Global.menuMain.UpdateSuccessIndicator(success);
									if (success)
									{
										torque = cmdJNT.PresentTorque;
										pass = ((torque >= torqueMin) && (torque <= torqueMax));
										angle = 0;
										tighteningResultStatus = cmdJNT.Status;
										statusStr = $"{torque} {tightening.UnitString}";
										statusStr2 = $"{torque} {tightening.UnitString}";
									}
									break;
								}

							case MeasureType.GmMeasureType.JNA:
								{
									Global.detailWindow.AppendSend(cmdJNA, tool);
									success = cmdJNA.ExecuteCommand(tool.SerNum);
									Global.detailWindow.AppendReceive(cmdJNA, tool, success);
									Global.menuMain.UpdateSuccessIndicator(success);
									if (success)
									{
										torque = cmdJNA.PresentTorque;
										angle = cmdJNA.PresentAngle;
										pass = ((angle >= angleMin) && (angle <= angleMax));
										tighteningResultStatus = cmdJNA.Status;
										statusStr = $"{torque} {tightening.UnitString}  {angle} °";
										statusStr2 = $"{torque} {tightening.UnitString}";
										statusStr3 = $"{angle} °";
									}
									break;
								}

							case MeasureType.GmMeasureType.JTA:
								{
									Global.detailWindow.AppendSend(cmdJTA, tool);
									success = cmdJTA.ExecuteCommand(tool.SerNum);
									Global.detailWindow.AppendReceive(cmdJTA, tool, success);
									Global.menuMain.UpdateSuccessIndicator(success);
									if (success)
									{
										torque = cmdJTA.PresentTorque;
										angle = cmdJTA.PresentAngle;
										pass = ((torque >= torqueMin) && (torque <= torqueMax) && (angle >= angleMin) && (angle <= angleMax));
										tighteningResultStatus = cmdJTA.Status;
										statusStr = $"{torque} {tightening.UnitString}  {angle} °";
										statusStr2 = $"{torque} {tightening.UnitString}";
										statusStr3 = $"{angle} °";
									}
									break;
								}

							case MeasureType.GmMeasureType.JAT:
								{
									Global.detailWindow.AppendSend(cmdJAT, tool);
									success = cmdJAT.ExecuteCommand(tool.SerNum);
									Global.detailWindow.AppendReceive(cmdJAT, tool, success);
									Global.menuMain.UpdateSuccessIndicator(success);
									if (success)
									{
										torque = cmdJAT.PresentTorque;
										angle = cmdJAT.PresentAngle;
										pass = ((torque >= torqueMin) && (torque <= torqueMax) && (angle >= angleMin) && (angle <= angleMax));
										tighteningResultStatus = cmdJAT.Status;
										statusStr = $"{torque} {tightening.UnitString}  {angle} °";
										statusStr2 = $"{torque} {tightening.UnitString}";
										statusStr3 = $"{angle} °";
									}
									break;
								}
						}

						// A skip request ends polling at once, before the status is examined. The
						// code after the loops turns it into a skipped item.
						if (MenuExecution.SkipTightening) break;    //  wird danach gehandled

						// The downgrade happens before the status display and the checks below, so
						// such a result is retried or recorded as a fail like any other fail.
						if (tighteningResultStatus == StwCommand.TighteningResultStatus.MS_Pass &&
							torque < 0)
						{   //  hack für 2245 manchmal negatives torque
							MyDebug.MyDbg.WriteLine($"negative torque: {torque} PASS ==> FAIL");
							tighteningResultStatus = StwCommand.TighteningResultStatus.MS_Fail;
						}
						NewStatus = new ExtendedStatus(prefix, statusStr2, statusStr3, pass ? ExtendedStatus.Color.Green : ExtendedStatus.Color.Red);
						// A Pass ends polling. The result is recorded once, after the loops.
						if (tighteningResultStatus == StwCommand.TighteningResultStatus.MS_Pass)
						{
							Global.detailWindow.Append(Synonym.PassValue + " " + statusStr);
							break;
						}
						else if (tighteningResultStatus == StwCommand.TighteningResultStatus.MS_Fail || tighteningResultStatus == StwCommand.TighteningResultStatus.MS_FALSE_PASS)
						{
							// With RetryAfterFail off, a Fail or FALSE_PASS ends polling and is
							// recorded after the loops. The retry branch below stores the attempt
							// right away instead.
							if (!Global.settings.RetryAfterFail)
								break;
							ResultStatus resultStatus;
							if (tighteningResultStatus == StwCommand.TighteningResultStatus.MS_Fail)
							{
								Global.detailWindow.Append(Synonym.FailValue + " " + statusStr);
								resultStatus = ResultStatus.Fail;
							}
							else
							{
								Global.detailWindow.Append(Global.GetLoc("Details_TighteningFixed") + " " + statusStr);
								resultStatus = ResultStatus.Fixed;
							}
							NewStatus = new ExtendedStatus(prefix, Synonym.FailValue, statusStr2, statusStr3, ExtendedStatus.Color.Red);
							// The failed attempt is stored now because a retry overwrites the
							// values. If the operator later cancels, retryCancelled stops the code
							// after the loops from storing it a second time.
							AddToDatabaseAsync(tightening, tool, resultStatus, (decimal)torque, (decimal)angle);
							Thread.Sleep(1000);

							Global.detailWindow.Append(Global.GetLoc("Details_TighteningRetry"));
							NewStatus = new ExtendedStatus(prefix, Global.GetLoc("Execution_Retry_Retry"), ExtendedStatus.Color.Red);
							// With RetryWithDialog, the wrench shows a message and the PC shows a
							// dialog, and either the dialog buttons or the wrench key SK_STERN
							// decide. Without it, the item is retried after a further pause.
							if (Global.settings.RetryWithDialog)
							{
								var cmdRKS = new Command_RKS(serialCore);
								var cmdDKS = new Command_DKS(serialCore);
								var cmdLCK = new Command_LCK(serialCore);
								var cmdMsgClear = new Command_MSG(serialCore);
								// DKS, LCK and a cleared message run on the wrench before the
								// warning text is shown. The matching EKS, UCK and clear run after
								// the dialog closes.
								cmdDKS.ExecuteCommand(tool.SerNum);
								cmdLCK.ExecuteCommand(tool.SerNum);
								cmdMsgClear.ExecuteCommand(tool.SerNum);
								string headline = Global.GetLoc("Execution_Retry_WrenchError_ASCIImax10");   //  ASCII
								// The headline is cut to 10 characters and centred by left
								// padding. A 6-character text gets (10 - 6) / 2 = 2 spaces, making
								// 8 characters in all.
								headline = headline.Left(10);
								headline = headline.PadLeft(headline.Length + (10 - headline.Length) / 2);
								var cmdMsg = new Command_MSG(serialCore, 3, Command_MSG.Colors.RedOnBlack, $"{headline}");
								var cmdFLS = new Command_FLS(serialCore, Command_FLS.Colors.Red, 2, true);
								cmdMsg.ExecuteCommand(tool.SerNum);
								cmdFLS.ExecuteCommand(tool.SerNum);
								Thread.Sleep(2000);
								MsgBox box = null;
								MessageBoxResult mbr = MessageBoxResult.None;
								// The dialog is built on the UI thread. With DontWaitForButton
								// set, its result is read from box.Result in the loop below rather
								// than from the return value of Show.
								Global.menuMain.Dispatcher.Invoke(() =>
								{
									box = new MsgBox((string)null, MessageBoxButton.OKCancel, MessageBoxImage.Warning) { FontSize = 40 };
									System.Windows.Controls.TextBlock tb = box.SetMainTextBlock(Global.GetLoc("Execution_Retry_TighteningFailed"));
									tb.FontWeight = FontWeights.Bold;
									string[] steps = {
										Global.GetLoc("Execution_Retry_Step1"),
										Global.GetLoc("Execution_Retry_Step2"),
										Global.GetLoc("Execution_Retry_Step3"),
									};
									box.AddListing(steps);
									box.DontWaitForButton = true;
									box.BorderColor = System.Windows.Media.Brushes.Red;
									box.BorderThickness = 6;
									mbr = box.Show();
								}, System.Windows.Threading.DispatcherPriority.Background);
								// Writes three text rows on the wrench (rows 1, 2 and 3), each
								// converted to ASCII before sending.
								cmdMsg = new Command_MSG(serialCore, 1, Command_MSG.Colors.YellowOnBlack, Basics.UnicodeToAscii(Global.GetLoc("Execution_Retry_Wrench1_ASCIImax20")));
								cmdMsg.ExecuteCommand(tool.SerNum);
								cmdMsg = new Command_MSG(serialCore, 2, Command_MSG.Colors.YellowOnBlack, Basics.UnicodeToAscii(Global.GetLoc("Execution_Retry_Wrench2_ASCIImax20")));
								cmdMsg.ExecuteCommand(tool.SerNum);
								cmdMsg = new Command_MSG(serialCore, 3, Command_MSG.Colors.RedOnYellow, Basics.UnicodeToAscii(Global.GetLoc("Execution_Retry_Wrench3_ASCIImax10")));
								cmdMsg.ExecuteCommand(tool.SerNum);

								MyDebug.MyDbg.WriteLine("warte auf Close...");
								// Polls the wrench keys once per second while the dialog has no
								// result. SK_STERN closes the dialog with OK from the wrench side.
								// Each poll overwrites success with the key-read result.
								while (box.Result == MessageBoxResult.None)
								{
									success = cmdRKS.ExecuteCommand(tool.SerNum);
									MyDebug.MyDbg.WriteLine($"############################################################### {success}   {cmdRKS.KeyPressed}");
									if (cmdRKS.KeyPressed == Command_RKS.Keys.SK_STERN)
									{
										Global.menuMain.Dispatcher.Invoke(() =>
										{
											box.Close(MessageBoxResult.OK);
										}, System.Windows.Threading.DispatcherPriority.Background);
										break;
									}
									Thread.Sleep(1000);
								}
								MyDebug.MyDbg.WriteLine($"Closed with {box.Result}");
								// mbr is read again from box.Result, because closing by key or by
								// button happens after Show.
								mbr = box.Result;
								var cmdEKS = new Command_EKS(serialCore);
								var cmdUCK = new Command_UCK(serialCore);
								var cmdMsgClearAfterDialog = new Command_MSG(serialCore);
								cmdEKS.ExecuteCommand(tool.SerNum);
								cmdUCK.ExecuteCommand(tool.SerNum);
								cmdMsgClearAfterDialog.ExecuteCommand(tool.SerNum);
								// OK retries the same item, which resends the setup. Any other
								// result ends the whole batch by setting loopCountCurrent to
								// batchSize and raising retryCancelled. The status is then
								// recorded below without a second database entry.
								if (mbr == MessageBoxResult.OK)
								{
									retry = true;
									break;
								}
								else
								{
									loopCountCurrent = batchSize;
									retryCancelled = true;
									break;
								}
							}
							else
							{
								// Automatic retry after another second, without operator input.
								Thread.Sleep(1000);
								retry = true;
								break;
							}
						}
					} while (!abortSend);
				} while (retry);
				// The values of the last poll are kept, even for a skipped or aborted item.
				this.TighteningTorque = torque;
				this.TighteningAngle = angle;

				// A skip clears the flag so the next step is not skipped too, sets the marker to
				// neutral and leaves the batch loop. Nothing goes to the result list, the database
				// or the callback, and the method returns the last success value.
				if (MenuExecution.SkipTightening)
				{
					MenuExecution.SkipTightening = false;
					NewStatus = new ExtendedStatus(prefix, Global.GetLoc("Execution_TighteningSkipped"), ExtendedStatus.Color.Black);
					tighteningResultStatus = StwCommand.TighteningResultStatus.MS_Fail;
					tightening.ImageAssist?.SetVisualMode(loopCountCurrent, Marker.MarkerMode.Neutral);
					tightening.ImageAssist?.HideInfo();
					break;
				}
				else if (tighteningResultStatus == StwCommand.TighteningResultStatus.MS_Pass)
				{
					// Each finished item gets one result list entry, one database entry, one
					// callback call and an IO or NIO marker. Only the Pass branch sets
					// TighteningPassed.
					NewStatus = new ExtendedStatus(prefix, Synonym.PassValue, statusStr2, statusStr3, ExtendedStatus.Color.Green);
					this.TighteningPassed = true;
					ResultConditionSubType = ConditionSubType.Pass;
					TighteningResultList.Add(new GmResultValues(tighteningTimestamp, ResultStatus.Pass, torque, angle));
					AddToDatabaseAsync(tightening, tool, ResultStatus.Pass, (decimal)torque, (decimal)angle);
					CallTighteningDoneCallback(loopCountCurrent, tightening, tool, ResultStatus.Pass, (decimal)torque, (decimal)angle);

					tightening.ImageAssist?.SetVisualMode(loopCountCurrent, Marker.MarkerMode.IO);
				}
				else if (tighteningResultStatus == StwCommand.TighteningResultStatus.MS_Fail)
				{
					NewStatus = new ExtendedStatus(prefix, Synonym.FailValue, statusStr2, statusStr3, ExtendedStatus.Color.Red);
					ResultConditionSubType = ConditionSubType.Fail;
					TighteningResultList.Add(new GmResultValues(tighteningTimestamp, ResultStatus.Fail, torque, angle));
					// The database is skipped when retryCancelled is set, because the retry branch
					// has already stored this fail.
					if (!retryCancelled) AddToDatabaseAsync(tightening, tool, ResultStatus.Fail, (decimal)torque, (decimal)angle);
					CallTighteningDoneCallback(loopCountCurrent, tightening, tool, ResultStatus.Fail, (decimal)torque, (decimal)angle);

					tightening.ImageAssist?.SetVisualMode(loopCountCurrent, Marker.MarkerMode.NIO);
				}
				else if (tighteningResultStatus == StwCommand.TighteningResultStatus.MS_FALSE_PASS)
				{
					NewStatus = new ExtendedStatus(prefix, Global.GetLoc("Sequences_Condition_Fixed"), statusStr2, statusStr3, ExtendedStatus.Color.Red);
					ResultConditionSubType = ConditionSubType.Fixed;
					TighteningResultList.Add(new GmResultValues(tighteningTimestamp, ResultStatus.Fixed, torque, angle));
					if (!retryCancelled) AddToDatabaseAsync(tightening, tool, ResultStatus.Fixed, (decimal)torque, (decimal)angle);
					CallTighteningDoneCallback(loopCountCurrent, tightening, tool, ResultStatus.Fixed, (decimal)torque, (decimal)angle);

					tightening.ImageAssist?.SetVisualMode(loopCountCurrent, Marker.MarkerMode.NIO);
				}
				else
				{   //  wichtig sonst bleibt das letzte rot
					// Reached when the wait ended by abort without a Pass, Fail or FALSE_PASS
					// status.
					tightening.ImageAssist?.SetVisualMode(loopCountCurrent, Marker.MarkerMode.Neutral);
				}
				// Abort is checked after recording, so an item that finished just before the abort
				// is still recorded.
				if (abortSend)
				{
					tightening.ImageAssist?.HideInfo();
					Global.connectManager.Disconnect(connectEntry);
					return false;
				}
				Global.menuExecution.execution?.bigStatus?.UpdateStep();

				// retryCancelled also ends an endless batch, where loopCountCurrent++ from
				// int.MaxValue would wrap around.
				loopCountCurrent++;

			} while (loopCountCurrent <= batchSize && !retryCancelled);

			Global.connectManager.Disconnect(connectEntry);
			return success;
		}

		/// <summary>
		/// The callback receives a zero-based index, so the third batch item passes 2. Nothing
		/// happens when no delegate is set.
		/// </summary>
		private void CallTighteningDoneCallback(int loopCount, GmTightening tightening, GmTool tool, ResultStatus status, decimal presentTorque, decimal presentAngle)
		{
			Execution.tighteningDoneCallbackDelegate?.Invoke(loopCount - 1, tightening, tool, status, presentTorque, presentAngle);
		}

		/// <summary>
		/// Given to GetReply as its abort check while waiting for a reply.
		/// </summary>
		public bool CheckAbort()
		{
			return abortSend;
		}

		/// <summary>
		/// Runs the tightening over Open Protocol. It selects the parameter set with MID 0018,
		/// subscribes with MID 0060, then waits for MID 0061 messages, one per tightening. The wait
		/// ends when the batch is done, a fail is recorded or Abort is called. A retry after a fail
		/// starts again from the selection.
		/// </summary>
		public override bool SendViaOpenProtocol(Connection connection, GmTool tool, bool waitForResult = true)
		{
			this.abortSend = false;

			GmTightening tightening = Tightening;
			if (tightening == null) return false;

			TighteningResultList = new List<GmResultValues>();

			bool retry;
			do
			{
				retry = false;
				MyDebug.MyDbg.WriteLine("sending Pset select...");
				// The pset is selected by its Id on every attempt, including retries.
				Mid0018 mid18 = new Mid0018(tightening.Id);
				connection.SendMid(mid18);

				MyDebug.MyDbg.WriteLine("waiting for reply...");
				Mid mid = connection.GetReply(CheckAbort);
				Global.menuMain.UpdateSuccessIndicator(mid);
				MyDebug.MyDbg.WriteLine("got reply");
				// Only MID 0005 counts as acceptance. A null reply or any other MID ends the step
				// with false before subscribing.
				if (mid != null && mid.HeaderData.Mid == (int)MidType.MID_0005)
				{
					MyDebug.MyDbg.WriteLine("  got Command accepted");
					NewStatus = new ExtendedStatus("Pset selected", ExtendedStatus.Color.Black);
				}
				else
				{
					NewStatus = new ExtendedStatus(false);
					return false;
				}
				// Without waiting, the step ends after the selection and before subscribing, so no
				// Unsubscribe is needed.
				if (!waitForResult)
					return true;

				//  strange things get into the stream from time to time, so wait a little yo dump it
				Thread.Sleep(500);

				NewStatus = new ExtendedStatus("subscribing", ExtendedStatus.Color.Black);
				// Subscribe only logs a rejected subscription; the wait below still runs.
				Subscribe(connection);

				//  strange things get into the stream from time to time, so wait a little yo dump it
				Thread.Sleep(500);

				// Declared inside the retry loop, so a retry after a fail restarts the count at 1.
				// A batch size of 0 becomes endless or 1 depending on Global.batchSize0IsInfinite.
				// A negative size stays as it is, so batchSize > 1 is false and the first pass
				// ends the step.
				var loopCountCurrent = 1;
				var batchSize = tightening.BatchSize;
				if (batchSize == 0)
					batchSize = (Global.batchSize0IsInfinite ? int.MaxValue : 1);

				while (!abortSend)
				{
					string prefix = " ";
					if (batchSize > 1)
					{   //  Zeige die xte Schraubung von insgesamt n Schraubungen aus Batch als prefix (z.B. "3/5")
						string totalString = (batchSize == Int32.MaxValue) ? "∞" : $"{batchSize}";
						prefix = $" {loopCountCurrent}/{totalString} ";
					}
					NewStatus = new ExtendedStatus("waiting" + prefix + "...", ExtendedStatus.Color.Black);
					MyDebug.MyDbg.WriteLine("waiting for Mid0061...");
					// Any reply other than MID 0061, including null, is ignored and the loop waits
					// again until Abort.
					mid = connection.GetReply(CheckAbort);
					MyDebug.MyDbg.WriteLine("got reply");

					Global.menuMain.UpdateSuccessIndicator(mid);
					if (mid != null && mid.HeaderData.Mid == (int)MidType.MID_0061)
					{
						Mid0061 mid61 = (Mid0061)mid;
						MyDebug.MyDbg.WriteLine($"-------------------- Tightening  Mid: {mid.HeaderData.Mid}  PsetId: {mid61.ParameterSetId}  JobId: {mid61.JobId}  Status: {mid61.TighteningStatus} ----------------------");
						MyDebug.MyDbg.WriteLine($"-------------------- Tightening  BatchSize: {mid61.BatchSize}  BatchCounter: {mid61.BatchCounter}  BatchStatus: {mid61.BatchStatus} ----------------------");
						// Torque and angle are stored before the status check, so they reflect the
						// latest tightening whatever its outcome.
						this.TighteningTorque = (double)mid61.Torque;
						this.TighteningAngle = mid61.Angle;
						MeasureUnit.GmUnit unit = MeasureUnit.GetUnit(mid61.TorqueValuesUnit.ToString());
						if (mid61.TighteningStatus)
						{
							MyDebug.MyDbg.WriteLine("#### " + Synonym.PassValue + " ####");
							NewStatus = new ExtendedStatus($"{Synonym.PassValue}: {mid61.Torque} {MeasureUnit.GetUnitName(unit)}", ExtendedStatus.Color.Green);
							this.TighteningPassed = true;
							ResultConditionSubType = ConditionSubType.Pass;
							Global.detailWindow.Append(NewStatus.TotalText);
							TighteningResultList.Add(new GmResultValues(mid61.Timestamp, ResultStatus.Pass, TighteningTorque.Value, TighteningAngle.Value));

							AddToDatabaseAsync(tightening, tool, ResultStatus.Pass, mid61.Torque, mid61.Angle);
							// Only passes are counted. With a batch size of 3, the first two
							// passes raise the count to 2 and 3, and the third pass unsubscribes
							// and returns true.
							if (batchSize > 1 && loopCountCurrent < batchSize)
							{
								Thread.Sleep(1000);
								loopCountCurrent++;
							}
							else
							{
								Unsubscribe(connection);
								return true;
							}
						}
						else
						{
							MyDebug.MyDbg.WriteLine("#### not PASS ####");
							// The revision is checked first because rehit information is only read
							// from revision 2 or higher. A rehit is stored as Fixed; anything else
							// is stored as Fail.
							if (((Mid)mid61).HeaderData.Revision >= 2 && mid61.TighteningErrorStatus.Rehit)
							{
								MyDebug.MyDbg.WriteLine("#### Rehit ####");
								NewStatus = new ExtendedStatus($"{Global.GetLoc("Sequences_Condition_Fixed")}: {mid61.Torque} {MeasureUnit.GetUnitName(unit)}", ExtendedStatus.Color.Red);
								ResultConditionSubType = ConditionSubType.Fixed;
								TighteningResultList.Add(new GmResultValues(mid61.Timestamp, ResultStatus.Fixed, TighteningTorque.Value, TighteningAngle.Value));
							}
							else
							{
								MyDebug.MyDbg.WriteLine("#### " + Synonym.FailValue + " ####");
								NewStatus = new ExtendedStatus($"{Synonym.FailValue}: {mid61.Torque} {MeasureUnit.GetUnitName(unit)}", ExtendedStatus.Color.Red);
								ResultConditionSubType = ConditionSubType.Fail;
								TighteningResultList.Add(new GmResultValues(mid61.Timestamp, ResultStatus.Fail, TighteningTorque.Value, TighteningAngle.Value));
							}
							Global.detailWindow.Append(NewStatus.TotalText);
							AddToDatabaseAsync(tightening, tool, ResultConditionSubType == ConditionSubType.Fixed ? ResultStatus.Fixed : ResultStatus.Fail, mid61.Torque, mid61.Angle);
							// With RetryAfterFail, the method unsubscribes and loops back to
							// reselecting and resubscribing, and the batch count starts over.
							if (Global.settings.RetryAfterFail)
							{
								Unsubscribe(connection);
								Thread.Sleep(1000);
								NewStatus = new ExtendedStatus(Global.GetLoc("Execution_Retry_Retry"), ExtendedStatus.Color.Red);
								Thread.Sleep(1000);
								retry = true;
								break;
							}
							Unsubscribe(connection);
							// As on the serial path, a recorded fail returns true so the execution
							// takes ResultConditionSubType for a following If Fail / If Fixed.
							return true;
						}
					}
				}
			} while (retry);
			// Reached only after an abort. The subscription is ended before returning false.
			Unsubscribe(connection);
			return false;
		}

		/// <summary>
		/// Dispatcher.Invoke is synchronous: the calling worker thread waits until the UI thread
		/// has run AddToDatabase at Background priority.
		/// </summary>
		private void AddToDatabaseAsync(GmTightening tightening, GmTool tool, ResultStatus status, decimal finalTorque, decimal finalAngle)
		{
			Global.menuMain.DeviceStatus_TextBlock.Dispatcher.Invoke(() =>
			{
				Global.menuDatabase.AddToDatabase(tightening, tool, status, finalTorque, finalAngle);
			}, System.Windows.Threading.DispatcherPriority.Background);
		}

		/// <summary>
		/// Requests tightening result messages with MID 0060 and expects MID 0005 in reply. A
		/// rejection is only logged, so the caller cannot tell. This reply wait has no abort check.
		/// </summary>
		private void Subscribe(Connection connection)
		{
			MyDebug.MyDbg.WriteLine();

			Mid0060 mid60 = new Mid0060(3, 0);

			connection.SendMid(mid60);
			Mid mid = connection.GetReply();
			Global.menuMain.UpdateSuccessIndicator(mid);
			if (mid == null || mid.HeaderData.Mid != (int)MidType.MID_0005)
			{
				MyDebug.MyDbg.WriteLine(ConsoleColor.Red, "  Subscribe failed");
				return;
			}
			MyDebug.MyDbg.WriteLine(ConsoleColor.Green, "  Subscribe successful");
		}

		/// <summary>
		/// Ends the result subscription with MID 0063. As in Subscribe, a missing MID 0005 reply is
		/// only logged. A null connection is skipped.
		/// </summary>
		private void Unsubscribe(Connection connection)
		{
			if (connection == null)
				return;

			MyDebug.MyDbg.WriteLine();

			Mid0063 mid63 = new Mid0063();

			connection.SendMid(mid63);
			Mid mid = connection.GetReply();
			Global.menuMain.UpdateSuccessIndicator(mid);
			if (mid == null || mid.HeaderData.Mid != (int)MidType.MID_0005)
			{
				MyDebug.MyDbg.WriteLine(ConsoleColor.Red, "  Unsubscribe failed");
				return;
			}
			MyDebug.MyDbg.WriteLine(ConsoleColor.Green, "  Unsubscribe successful");
		}

		/// <summary>
		/// Writes the parameter set into the wrench over the serial core. It reads the current
		/// settings with SDJ and rewrites mode, unit, multiplier, extension length and joint name
		/// only where they differ or cannot be read. It then sends the measure-type command with
		/// the scaled limits. It returns false as soon as MOD, UNT or an explicit EXL fails;
		/// otherwise it returns the result of the final measure-type command.
		/// </summary>
		public static bool SendCmdToWrench(GmTightening tightening, GmTool tool, string statusPreText)
		{
			bool isOK = false;
			int minT, nomT, maxT, minA, nomA, maxA;
			bool hasFix;
			// Torque is sent in thousandths and angle in tenths, e.g. 12.5 becomes 12500 and 45.3°
			// becomes 453. Torque is rounded (32.3 * 1000 is 32299.99...); the angle cast drops
			// any further digits.
			minT = (int)Math.Round(tightening.TorqueMin * 1000);
			nomT = (int)Math.Round(tightening.TorqueTarget * 1000);
			maxT = (int)Math.Round(tightening.TorqueMax * 1000);
			int fixT = (int)Math.Round(tightening.TorqueFix * 1000);
			int snugT = (int)Math.Round(tightening.TorqueSnug * 1000);
			minA = (int)(tightening.AngleMin * 10);
			nomA = (int)(tightening.AngleTarget * 10);
			maxA = (int)(tightening.AngleMax * 10);
			int fixA = (int)(tightening.AngleFix * 10);

			ConnectEntry connectEntry = Global.connectManager.Connect(tool);
			var serialCore = Global.connectManager.GetSerialCore(tool);

			var cmdSDJ = new Command_SDJ(serialCore);
			// If SDJ fails, sdjOK is false and each setting below is written unconditionally,
			// since the current values are unknown.
			bool sdjOK = cmdSDJ.ExecuteCommand(tool.SerNum);

			if (!sdjOK || (int)tightening.Mode != (int)cmdSDJ.Defaults.MeasureMode)
			{
				var cmdMOD = new Command_MOD(serialCore, (ControllerCore766.Constants.MeasuringMode)tightening.Mode);
				Global.detailWindow.AppendSend(cmdMOD, tool);
				isOK = cmdMOD.ExecuteCommand(tool.SerNum);
				Global.detailWindow.AppendReceive(cmdMOD, tool, isOK);
				Global.menuMain.UpdateSuccessIndicator(isOK);
				if (!isOK)
				{
					Global.connectManager.Disconnect(connectEntry);
					return false;
				}
				MyDebug.MyDbg.WriteLine("sent MOD");
			}
			if (!sdjOK || (int)tightening.Unit != (int)cmdSDJ.Defaults.Unit)
			{
				var cmdUNT = new Command_UNT(serialCore, (ControllerCore766.Constants.Units)tightening.Unit);
				Global.detailWindow.AppendSend(cmdUNT, tool);
				isOK = cmdUNT.ExecuteCommand(tool.SerNum);
				Global.detailWindow.AppendReceive(cmdUNT, tool, isOK);
				Global.menuMain.UpdateSuccessIndicator(isOK);
				if (!isOK)
				{
					Global.connectManager.Disconnect(connectEntry);
					return false;
				}
				MyDebug.MyDbg.WriteLine("sent UNT");
			}
			// The multiplier is sent when a value other than 1.0 is set or the wrench reports a
			// multiplier active. Values go in tenths with three digits, so 1.5 becomes "015" and
			// 1.0 becomes "010". With EnableMultiplier off, both are sent as 010 regardless of the
			// set. The reply is only logged.
			if (!sdjOK ||
				tightening.TorqueMultiplier != 1.0 ||
				tightening.AngleMultiplier != 1.0 ||
				cmdSDJ.Defaults.Multiplier)
			{
				int torqueMulti, angleMulti;
				if (Global.settings.EnableMultiplier)
				{
					torqueMulti = (int)(tightening.TorqueMultiplier * 10);  //  war ohne *10 ==> fehlerhaft
					angleMulti = (int)(tightening.AngleMultiplier * 10);
				}
				else
				{
					torqueMulti = 10;
					angleMulti = 10;
				}
				string tmpCmd = $"TMP,{torqueMulti:D3},{angleMulti:D3}";
				MyDebug.MyDbg.WriteLine($"sending Multiplier command: '{tmpCmd}'");
				string result = serialCore.SendGet(tmpCmd, tool.SerNum);
				MyDebug.MyDbg.WriteLine($"received Multiplier result: '{result}'");
			}
			// With ExtLen 0, the size read by SNR is written instead. In that branch, neither
			// command result stops the setup.
			if (!sdjOK || tightening.ExtLen != 0 || cmdSDJ.Defaults.ExtensionLength != 0)
			{
				//  ist Extension Length 0, also nicht bekannt, dann die per SNR Command ermittelte Größe setzen
				if (tightening.ExtLen == 0)
				{
					var cmdSNR = new Command_SNR(serialCore);
					isOK = cmdSNR.ExecuteCommand(tool.SerNum);
					var cmdEXL = new Command_EXL(serialCore, cmdSNR.Size);
					isOK = cmdEXL.ExecuteCommand(tool.SerNum);
				}
				else
				{
					var cmdEXL = new Command_EXL(serialCore, tightening.ExtLen);
					Global.detailWindow.AppendSend(cmdEXL, tool);
					isOK = cmdEXL.ExecuteCommand(tool.SerNum);
					Global.detailWindow.AppendReceive(cmdEXL, tool, isOK);
					Global.menuMain.UpdateSuccessIndicator(isOK);
					if (!isOK)
					{
						Global.connectManager.Disconnect(connectEntry);
						return false;
					}
					MyDebug.MyDbg.WriteLine("sent EXL");
				}
			}
			// The title is written when SDJ failed, the title mode is not Standard, or the wrench
			// holds a joint name. Standard mode sends a bare "SJN".
			bool writeJointName = (!sdjOK || Global.settings.TitleMode != Settings.DmsTitleMode.Standard || cmdSDJ.Defaults.JointName != "");
			if (writeJointName)
			{
				string titleText = "SJN";
				int titleNum = 2;
				// For example, BothBoth with target 12.5, unit "N·m", statusPreText "3/5" and name
				// A gives "SJN,2,1,12.5 Nm 3/5A". The middle dot is dropped from the unit.
				string prefix = $"{tightening.TorqueTarget} {tightening.UnitString.Replace("·", "")}";
				switch (Global.settings.TitleMode)
				{
					case Settings.DmsTitleMode.Standard:
						titleText = "SJN";
						break;
					case Settings.DmsTitleMode.TextValue:
						titleText = $"SJN,{statusPreText}{tightening.Name}";
						break;
					case Settings.DmsTitleMode.TextText:
						titleText = $"SJN,{titleNum},1,{statusPreText}{tightening.Name}";
						break;
					case Settings.DmsTitleMode.BothBoth:
						titleText = $"SJN,{titleNum},1,{prefix} {statusPreText}{tightening.Name}";
						break;
				}
				serialCore.SendGet(titleText, tool.SerNum);
			}

			MyDebug.MyDbg.WriteLine($"JNT args: {minT}, {nomT}, {maxT}");

			// Fills in limits that are still zero, working on the scaled integers, before they go
			// into the measure-type command.
			CheckAndFixTolerance(ref minT, ref nomT, ref maxT, ref minA, ref nomA, ref maxA);
			MyDebug.MyDbg.WriteLine("prepared values");
			// With fixing detection on, each command below also carries fixT and fixA.
			hasFix = Global.settings.EnableFixingDetection;
			MyDebug.MyDbg.WriteLine("prepared values 2");
			switch (tightening.Type)
			{
				case MeasureType.GmMeasureType.JNT:
					Command_JNT cmdJNT;
					if (!hasFix)
					{
						MyDebug.MyDbg.WriteLine($"JNT args: {minT}, {nomT}, {maxT}");
						cmdJNT = new Command_JNT(serialCore, minT, nomT, maxT);
						MyDebug.MyDbg.WriteLine($"cmdJNT.CommandString: '{cmdJNT.CommandString}'");
					}
					else
					{   //  hat einen Fix
						cmdJNT = new Command_JNT(serialCore, minT, nomT, maxT, fixT, fixA);
					}
					Global.detailWindow.AppendSend(cmdJNT, tool);
					isOK = cmdJNT.ExecuteCommand(tool.SerNum);
					Global.detailWindow.AppendReceive(cmdJNT, tool, isOK);
					MyDebug.MyDbg.WriteLine("sent JNT");
					break;
				case MeasureType.GmMeasureType.JNA:
					Command_JNA cmdJNA;
					if (!hasFix)
					{
						// JNA sends the snug torque and the angle limits only; torque limits are
						// not part of it.
						cmdJNA = new Command_JNA(serialCore, snugT, minA, nomA, maxA);
					}
					else
					{   //  hat einen Fix
						cmdJNA = new Command_JNA(serialCore, snugT, minA, nomA, maxA, fixT, fixA);
					}
					Global.detailWindow.AppendSend(cmdJNA, tool);
					isOK = cmdJNA.ExecuteCommand(tool.SerNum);
					Global.detailWindow.AppendReceive(cmdJNA, tool, isOK);
					MyDebug.MyDbg.WriteLine("sent JNA");
					break;
				case MeasureType.GmMeasureType.JTA:
					Command_JTA cmdJTA;
					if (!hasFix)
					{
						cmdJTA = new Command_JTA(serialCore, minT, nomT, maxT, snugT, minA, nomA, maxA);
					}
					else
					{   //  hat einen Fix
						cmdJTA = new Command_JTA(serialCore, minT, nomT, maxT, snugT, minA, nomA, maxA, fixT, fixA);
					}
					Global.detailWindow.AppendSend(cmdJTA, tool);
					isOK = cmdJTA.ExecuteCommand(tool.SerNum);
					Global.detailWindow.AppendReceive(cmdJTA, tool, isOK);
					MyDebug.MyDbg.WriteLine("sent JTA");

					break;
				case MeasureType.GmMeasureType.JAT:
					Command_JAT cmdJAT;
					if (!hasFix)
					{
						cmdJAT = new Command_JAT(serialCore, minT, nomT, maxT, snugT, minA, nomA, maxA);
					}
					else
					{   //  hat einen Fix
						cmdJAT = new Command_JAT(serialCore, minT, nomT, maxT, snugT, minA, nomA, maxA, fixT, fixA);
					}
					Global.detailWindow.AppendSend(cmdJAT, tool);
					isOK = cmdJAT.ExecuteCommand(tool.SerNum);
					Global.detailWindow.AppendReceive(cmdJAT, tool, isOK);
					MyDebug.MyDbg.WriteLine("sent JAT");
					break;
			}
			Global.menuMain.UpdateSuccessIndicator(isOK);
			Global.connectManager.Disconnect(connectEntry);
			return isOK;
		}

		/// <summary>
		/// berechnet die Torque- bzw. Angle-Toleranzgrenzen, wenn der Mininimalwert bzw. der Maximalwert nicht im Pset definiert ist und auch nicht angegeben wird.
		/// </summary>
		private static void CheckAndFixTolerance(ref int minT, ref int nomT, ref int maxT, ref int minA, ref int nomA, ref int maxA)
		{
			// A zero nominal becomes the midpoint of the bounds, so 18000 and 22000 give 20000.
			// Otherwise a zero bound is derived from the nominal and the default tolerance
			// percent, so a nominal of 20000 with 10 gives 18000 and 22000. If the nominal and
			// both bounds are zero, all stay zero.
			if (nomT == 0)
			{
				nomT = (minT + maxT) / 2;
			}
			else
			{
				if (minT == 0)
				{
					minT = (int)(nomT - nomT * Global.defaultTorqueTolerance / 100);
				}

				if (maxT == 0)
				{
					maxT = (int)(nomT + nomT * Global.defaultTorqueTolerance / 100);
				}
			}

			// Angles follow the same rules with defaultAngleTolerance, on values in tenths of a
			// degree.
			if (nomA == 0)
			{
				nomA = (minA + maxA) / 2;
			}
			else
			{
				if (minA == 0)
				{
					minA = (int)(nomA - nomA * Global.defaultAngleTolerance / 100);
				}

				if (maxA == 0)
				{
					maxA = (int)(nomA + nomA * Global.defaultAngleTolerance / 100);
				}
			}

		}

		#endregion mandatory Methods

	}

}
