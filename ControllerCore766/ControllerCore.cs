/*
 * Builds the controller core from one LoadSave and five repositories created in a fixed order, and
 * publishes the new instance in a static field so repository constructors can reach LoadSave
 * through it; SaveAll writes the repositories to a chosen data path.
 */
using System;
using System.Collections.Generic;

namespace ControllerCore766
{
    public class ControllerCore
    {
        /// <summary>
        /// Has no leading slash, so it is relative; for user name op it gives
        /// home/op/controller766.
        /// </summary>
        public static string xmlPathLinux = string.Concat("home/", Environment.UserName, "/controller766");

        public void SaveAll(string path)
        {
            // The path is set first so each following save resolves its file name under the new
            // folder.
            loadSave.SetDataPath(path);
            toolRepository.SaveList();
            jointRepository.SaveList();
            jobRepository.SaveList();
            optionsRepository.Save();
            infosRepository.Save();
        }

        private Dictionary<Constants.AlarmType, string> alarmErrorNames = new Dictionary<Constants.AlarmType, string>()
        {
            { Constants.AlarmType.None, "okay" },
            { Constants.AlarmType.Init, "initializing" },
            { Constants.AlarmType.NoNetwork, "network not active" },
            { Constants.AlarmType.NoBaseStation, "base station not found" },
            { Constants.AlarmType.NoToolReply, "tool communication failed" },
        };
        /// <summary>
        /// Types without an entry, such as NoLicense, return "???" instead of throwing.
        /// </summary>
        public string GetAlarmTypeString(Constants.AlarmType alarmType)
        {
            if (!alarmErrorNames.ContainsKey(alarmType))
            {
                return "???";
            }
            return alarmErrorNames[alarmType];
        }
        public LoadSave loadSave;
        public ToolRepository toolRepository;
        public JointRepository jointRepository;
        public OptionsRepository optionsRepository;
        public InfosRepository infosRepository;
        public JobRepository jobRepository;
        public static ControllerCore controllerCore;

        public ControllerCore() : this(null) { }

        public ControllerCore(string dataFolderName)
        {
            // Must run first, with loadSave built next, because the InfosRepository and
            // JobRepository constructors read
            // ControllerCore.controllerCore.loadSave.GetDataPath(); each new ControllerCore
            // replaces this static reference.
            controllerCore = this;
            loadSave = new LoadSave(this, dataFolderName);
            toolRepository = new ToolRepository(this, true);
            jointRepository = new JointRepository(this, true);
            optionsRepository = new OptionsRepository(true);
            infosRepository = new InfosRepository();
            jobRepository = new JobRepository(this);
        }

    }
}
