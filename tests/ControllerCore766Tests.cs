using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ControllerCore766;
using ControllerCore766.OpenProtocol;
using OpenProtocolInterpreter;
using Xunit;
using static ControllerCore766.Wrench;

namespace Tests
{
    /// <summary>
    /// ControllerCore766: data store, wrench catalogue, tables and the custom MIDs 4201-4214.
    /// The data store tests share the static ControllerCore.controllerCore, so they run one by one.
    /// </summary>
    [Collection("ControllerCore766")]
    public class ControllerCore766Tests : IDisposable
    {
        private readonly List<string> folders = new List<string>();
        private readonly List<ControllerCore> cores = new List<ControllerCore>();

        public void Dispose()
        {
            // watchers off first, so deleting the files starts no reload
            foreach (ControllerCore core in cores)
            {
                core.toolRepository.notifyToolList.Stop();
                core.jointRepository.notifyJointList.Stop();
                core.optionsRepository.notifyOptions.Stop();
            }
            foreach (string folder in folders)
            {
                // A folder still held open is left behind rather than failing the whole test run.
                try { Directory.Delete(folder, true); } catch (Exception) { }
            }
        }

        //------------------------------------------------------------------------------------------
        private string NewFolder()
        {
            // A new folder per test keeps leftovers from earlier runs out of this data store.
            string folder = Path.Combine(Path.GetTempPath(), "cc766-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            folders.Add(folder);
            return folder;
        }

        private ControllerCore NewCore(string folder)
        {
            var core = new ControllerCore(folder);
            // Kept so Dispose can stop this core's file watchers.
            cores.Add(core);
            return core;
        }

        private static Tool NewTool(ControllerCore core, int id, int port)
        {
            // The serial number is 100000000 + id, so tool 1 has serial 100000001, the value the
            // reload test looks it up by.
            return new Tool(core, id, "Tool " + id, 100000000 + id, Constants.Units.Nm)
            {
                Port = port, Wrench = WrenchType.Wrench766_20, minTorque_mNm = 20000, maxTorque_mNm = 200000,
            };
        }

        //------------------------------------------------------------------------------------------
        [Fact]
        public void DataStore_SavesAndReloadsIntoNewInstance()
        {
            string folder = NewFolder(), saveFolder = NewFolder();
            var core = NewCore(folder);
            Assert.True(core.toolRepository.AddTool(NewTool(core, 1, 4546)));
            // After the name come min, set point and max, as the reload assert shows: 10000,
            // 12345, 15000.
            var joint = new Joint(5, "M8", 10000, 12345, 15000) { toolRef = 1 };
            Assert.True(core.jointRepository.AddJoint(joint));
            // AddJoint takes the tool port from the tool that toolRef names.
            Assert.Equal(4546, joint.toolPort);
            // A joint whose toolRef names no tool is refused.
            Assert.False(core.jointRepository.AddJoint(new Joint(6, "no tool", 5000) { toolRef = 9 }));
            // Port 0 and the command port both find the joint whatever its tool port; any other
            // port must match it.
            Assert.Same(joint, core.jointRepository.GetJoint(5, 0));
            Assert.Same(joint, core.jointRepository.GetJoint(5, Constants.commandPortNumber));
            Assert.Null(core.jointRepository.GetJoint(5, 4547));
            var job = new Job(3, "Door");
            job.AddJobStep(new JobStep(5, 2, "left"));
            core.jobRepository.AddJob(job);
            core.optionsRepository.options.Retries = 3;
            core.infosRepository.infos.Name = "Line 4";
            // Adding a tool already writes the tool list; no explicit save is needed.
            Assert.True(File.Exists(Path.Combine(folder, Constants.toolListFileName)));

            // The copy goes to another folder, so the reload below reads only what SaveAll wrote.
            core.SaveAll(saveFolder);

            var reloaded = NewCore(saveFolder);
            // Each list is loaded explicitly here and each load must report success.
            Assert.True(reloaded.toolRepository.LoadList());
            Assert.True(reloaded.jointRepository.LoadList());
            Assert.True(reloaded.jobRepository.LoadList());
            Assert.True(reloaded.optionsRepository.Load());
            Assert.True(reloaded.infosRepository.Load());
            // Looked up by serial 100000001; the duplicate test looks the same tool up by its id
            // 1.
            Tool tool = reloaded.toolRepository.GetTool(100000001);
            Assert.Equal((1, 4546, WrenchType.Wrench766_20, 20000, 200000), (tool.identifier, tool.Port, tool.Wrench, tool.minTorque_mNm, tool.maxTorque_mNm));
            Joint j = reloaded.jointRepository.GetJoint(5, 4546);
            Assert.Equal((12345, 10000, 15000, 4546), (j.torqueSetPoint_mNm, j.torqueMin_mNm, j.torqueMax_mNm, j.toolPort));
            Assert.Equal("left", reloaded.jobRepository.GetJob(3).StepList.Single().JobStepName);
            Assert.Equal(3, reloaded.optionsRepository.options.Retries);
            Assert.Equal("Line 4", reloaded.infosRepository.infos.Name);
        }

        [Fact]
        public void DataStore_RefusesDuplicatesAndKeepsListsOnBadFiles()
        {
            var core = NewCore(NewFolder());
            core.toolRepository.AddTool(NewTool(core, 1, 4546));
            // The same id is refused without overwrite; with it the tool is replaced and its port
            // becomes 4547.
            Assert.False(core.toolRepository.AddTool(NewTool(core, 1, 4547)));
            Assert.True(core.toolRepository.AddTool(NewTool(core, 1, 4547), true));
            Assert.Equal(4547, core.toolRepository.GetTool(1).Port);

            // joints: an existing id only with overwrite, numbers from 1000 on are invalid, delete needs the exact port
            Assert.True(core.jointRepository.AddJoint(new Joint(5, "a", 1000) { toolRef = 1 }));
            Assert.False(core.jointRepository.AddJoint(new Joint(5, "b", 1000) { toolRef = 1 }));
            Assert.Null(core.jointRepository.GetJoint(1000, 0));
            // Unlike GetJoint, port 0 is no wildcard here; 4547 is the port tool 1 got through the
            // overwrite above.
            Assert.False(core.jointRepository.DeleteJoint(5, 0));
            Assert.True(core.jointRepository.DeleteJoint(5, 4547));

            // a broken file is refused and the list stays
            File.WriteAllText(core.loadSave.GetFullName(Constants.toolListFileName), "<broken");
            Assert.False(core.toolRepository.LoadList());
            Assert.Equal(1, core.toolRepository.Count());
            // A failed load must not switch saving off.
            Assert.False(core.loadSave.IsSaveDisabled());
        }

        [Fact]
        public void DataStore_ReloadsToolListChangedOnDisk()
        {
            string folder = NewFolder();
            var core = NewCore(folder);
            core.toolRepository.AddTool(NewTool(core, 1, 4546));

            // reading the file is no change: one load adds the tool once
            int added = 0;
            // Counted with Interlocked because the callback may run on the watcher's thread.
            core.toolRepository.addToolPort = port => Interlocked.Increment(ref added);
            Assert.True(core.toolRepository.LoadList());
            // Gives the watcher time to fire; had the read counted as a change, a reload would
            // raise the count to 2.
            Thread.Sleep(300);
            Assert.Equal(1, added);

            // another program writes the file: the watcher reloads it
            string file = Path.Combine(folder, Constants.toolListFileName);
            File.WriteAllText(file, File.ReadAllText(file).Replace("Tool 1", "Renamed"));
            // Polls up to 50 × 100 ms = 5 s for the watcher to pick up the change.
            for (int i = 0; i < 50 && core.toolRepository.GetTool(1)?.Name != "Renamed"; i++)
                Thread.Sleep(100);
            Assert.Equal("Renamed", core.toolRepository.GetTool(1).Name);
        }

        [Fact]
        public void DataStore_ReaderNeverSeesJointListHalfReloaded()
        {
            var core = NewCore(NewFolder());
            core.toolRepository.AddTool(NewTool(core, 1, 4546));
            for (int id = 1; id <= 20; id++)
                core.jointRepository.AddJoint(new Joint(id, "J" + id, 1000) { toolRef = 1 });

            // the watcher reloads the file while the controller reads the joints
            var reload = new Thread(() => { for (int i = 0; i < 100; i++) core.jointRepository.LoadList(); });
            reload.Start();
            var counts = new HashSet<int>();
            while (reload.IsAlive)
                counts.Add(core.jointRepository.GetEntries(4546).Count);
            reload.Join();
            // Only 20 may ever be seen: no reader may catch the list empty or partly filled.
            Assert.Equal(new[] { 20 }, counts);
        }

        //------------------------------------------------------------------------------------------
        [Fact]
        public void WrenchCatalogue_SizesNamesRangesAndParsing()
        {
            // Ten wrench types are listed for N·m.
            Assert.Equal(10, GetWrenches(Constants.Units.Nm).Count);
            // The range follows the unit: size 20 shows 15-150 in ft·lb.
            Assert.Equal("W/20 (15-150 ft·lb)", new Wrench(WrenchType.Wrench766_20, Constants.Units.lbf_ft).FullName);
            var w = new Wrench(65, Constants.Units.lbf_in);
            Assert.Equal((WrenchType.Wrench766_65, WrenchSize.Size_65, "580-5800 in·lb", 55.0), (w.Type, w.Size, w.Range, w.DefaultExtLen));
            Assert.Equal("Manoskop 1 (1-10 N·m)", new Wrench(WrenchType.Wrench766_1, Constants.Units.Nm).FullLongName);
            Assert.Equal("W/40", GetShortName(WrenchType.Wrench765_40));
            Assert.Equal(WrenchType.Wrench766_20, ParseType("W766 20"));
            Assert.Equal(WrenchModel.Manoskop765, ParseModel("W765 40"));
            Assert.Equal(WrenchModel.Manoskop766, ParseModel("W766 40"));
        }

        [Fact]
        public void WrenchCatalogue_765TypesAndUnknownInput()
        {
            Assert.Equal("40", GetSizeString(WrenchType.Wrench765_40));
            Assert.Equal(WrenchSize.Size_40, GetSize(WrenchType.Wrench765_40));
            // A 765 type maps to the 766 type of the same size.
            Assert.Equal(WrenchType.Wrench766_100, GetFixedType(WrenchType.Wrench765_100));
            // A 765 type, like an unknown unit, has no name and gives "???".
            Assert.Equal("???", new Wrench(WrenchType.Wrench765_10, Constants.Units.Nm).Name);
            Assert.Equal("???", new Wrench(WrenchType.Wrench766_10, Constants.Units.Unknown).Name);
            Assert.Equal("?", GetSizeString(WrenchType.Unknown));
            Assert.Equal(WrenchSize.Unknown, GetSize(5));
            Assert.Equal(WrenchType.Unknown, ParseType("W76"));
            // 5 is no wrench size, so "W766 5" parses to Unknown.
            Assert.Equal(WrenchType.Unknown, ParseType("W766 5"));
            Assert.Equal(WrenchModel.Unknown, ParseModel("W700"));
        }

        //------------------------------------------------------------------------------------------
        [Fact]
        public void Tables_UnitsAndMidNames()
        {
            Assert.Equal("ft lb", Constants.unitCmdList[Constants.Units.lbf_ft]);
            Assert.Equal("in·lb", Constants.unitCmdListGui[Constants.Units.lbf_in]);
            Assert.Equal("angle + torque", Constants.tighteningTypeNames[Constants.TighteningType.JAT]);
            // -18 is three characters, the width of MID 0012's id field, which takes negative ids
            // as they are.
            Assert.Equal(-18, (int)Constants.Mid12Command.BatchSize0Inf);
            Assert.Equal("License info upload reply", MidNames.GetName(Mid4211.MID));
            // A MID without a name gives "???".
            Assert.Equal("???", MidNames.GetName(7));
        }

        //------------------------------------------------------------------------------------------
        [Fact]
        public void CustomMids_PackToExactFrames()
        {
            // 0040 is the length, 4212 the MID, 001 the revision, then the no-ack flag and blanks
            // to 20 characters; 20 + "011" + "02" + 15-character address = 40.
            Assert.Equal("004042120010        011" + "02192.168.1.10   ", new Mid4212(true, "192.168.1.10", revision: 1).Pack());
            var mid4208 = new Mid4208 { Entry = Mid4208.SettingsEntry.WatchDog, IntArg = 1 };
            // 140 = 20 header + "015" + "020" + "03" with a 10-digit IntArg + "04" with a
            // 100-character text left blank.
            Assert.Equal("014042080010        015020030000000001" + "04" + new string(' ', 100), mid4208.Pack());
            // 26 = 20 + "01" + the job id left-aligned and blank-padded to 4 characters.
            Assert.Equal("002642090010        014   ", new Mid4209 { JobId = 4 }.Pack());
            // 30 = 20 + "014" + "0205" + "031": mode, 5 and true in prefixed fields.
            Assert.Equal("003042130010        0140205031", new Mid4213(Mid4213.PowerMode.OffOnCustom, 5, true).Pack());
        }

        [Fact]
        public void CustomMids_ParseFramesIntoTypedMids()
        {
            MidInterpreter interpreter = Init.InitMidInterpreter();

            // The length 0057 counts the 20-character header and the 37 data characters; the
            // trailing NUL terminator is not counted.
            var m4207 = (Mid4207)interpreter.Parse("005742070020        " + "011" + "020" + "031" + "0403" + "051500" + "061" + "072" + "080" + "091" + "1025  " + "\0");
            Assert.Equal((true, false, true, 3, 1500, 1, 2, 25), (m4207.AutoRetighten, m4207.AddOkay, m4207.BatchSize0Endless, m4207.Retries, m4207.Timeout, m4207.Watchdog, m4207.Unit, m4207.OldTighteningResults));

            string text = "Licence expires soon".PadRight(40);
            // 95 = 20 + 9 + "04" with 40 characters of text + "05" with a 19-character
            // yyyy-MM-dd:HH:mm:ss date + "061".
            var m4211 = (Mid4211)interpreter.Parse("009542110020        011022031" + "04" + text + "052027-03-31:23:59:00" + "061");
            Assert.Equal((1, 2, new DateTime(2027, 3, 31, 23, 59, 0), true), (m4211.InfoStatus, m4211.WarnLevel, m4211.ExpireDate, m4211.XmlLicenseValid));
            Assert.Equal(text, m4211.StatusText);

            // Built without a revision this gives revision 2, which also carries subnet mask,
            // gateway and the other address.
            var m4212 = (Mid4212)interpreter.Parse(new Mid4212(true, "10.0.0.2", "255.255.255.0", "10.0.0.1", "10.0.0.1").Pack());
            Assert.Equal((2, true, "10.0.0.2", "255.255.255.0"), (m4212.HeaderData.Revision, m4212.FixedIP, m4212.IPAddress.Trim(), m4212.SubnetMask.Trim()));

            // 58 = 20 + "012" + "022" + "031" + "0403" + "05" with the 17-character MAC address +
            // "061" + "070".
            var m4202 = (Mid4202)interpreter.Parse("005842020010        012022031040305AA:BB:CC:DD:EE:FF061070");
            Assert.Equal((Mid4202.OsType.Linux, Mid4202.HwType.Hardware, true, 3, true, false), (m4202.OperatingSystem, m4202.HardwareType, m4202.SystemSize64, m4202.ControllerSystem, m4202.LicenseOkay, m4202.DhcpActive));

            // 11.999 comes back as 11.99: the two-decimal converter truncates rather than rounds.
            var sent = new Mid4205(7, "M8 bolt", RotationDirection.Clockwise, 3, 10.5m, 12.5m, 11.999m, 0, 90, 45, 2.25m, 0m, 0m, 17.5m, 1)
            {
                ToolReference = 0, TighteningType = 1, MeasuringMode = 3, Unit = 1,
            };
            var m4205 = (Mid4205)interpreter.Parse(sent.Pack());
            Assert.Equal(150, sent.Pack().Length);
            Assert.Equal((7, "M8 bolt", RotationDirection.Clockwise, 3, 11.99m, 90, 17.5m, 3), (m4205.ParameterSetId, m4205.ParameterSetName.Trim(), m4205.RotationDirection, m4205.BatchSize, m4205.TorqueFinalTarget, m4205.MaxAngle, m4205.ExtensionLength, m4205.MeasuringMode));
        }

        [Fact]
        public void CustomMids_Revision1LeavesRevision2FieldsOut()
        {
            MidInterpreter interpreter = Init.InitMidInterpreter();
            // Revision 1 leaves field 10 out: 57 - 6 = 51.
            Assert.Equal(51, new Mid4207(1).Pack().Length);
            // Revision 1 has no field 06, so the length is 95 - 3 = 92 and XmlLicenseValid stays
            // false.
            var m4211 = (Mid4211)interpreter.Parse("009242110010        011022031" + "04" + new string(' ', 40) + "052027-03-31:23:59:00");
            Assert.Equal((1, false), (m4211.HeaderData.Revision, m4211.XmlLicenseValid));
        }
    }
}
