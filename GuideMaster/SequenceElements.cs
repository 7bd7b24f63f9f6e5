/*
 * Holds a whole sequence, with its name, station id, visible custom parameters and ordered
 * elements, and writes it to an XML file. HandleCustomParams takes a snapshot of the visible
 * execution parameters. Save fills in the two count properties before serializing, so the
 * parameter list should be refreshed before a file is written.
 */
using MyDebug;
using SolteLor.ExecutionDialog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Imaging;
using System.IO;
using Windows.Storage;
using System.Xml.Serialization;

namespace GuideMaster
{
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the derived element types held in
    /// ElementList, which is typed as the base SequenceElement.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(GmTool))]
    [XmlInclude(typeof(SE_Wait))]
    [XmlInclude(typeof(SE_Text))]
    [XmlInclude(typeof(SE_Tightening))]
    [XmlInclude(typeof(SE_Condition))]
    [XmlInclude(typeof(SE_Action))]
    [XmlInclude(typeof(SE_Dialog))]
    public class SequenceElements
    {
        public string SequenceName { get; set; }
        public string StationId { get; set; }
        public int CustomParamCount { get; set; }
        public List<ParamInfo> CustomParamList { get; set; }
        public int ElementCount { get; set; }
        public ObservableCollection<SequenceElement> ElementList { get; set; }

        public SequenceElements()
        {
            CustomParamList = new List<ParamInfo>();
            ElementList = new ObservableCollection<SequenceElement>();
            // New sequences take their station id from the current settings.
            StationId = Global.settings.StationId;
        }

        internal void HandleCustomParams()
        {
            // Replaces the list rather than appending to it, so repeated calls do not duplicate
            // parameters; hidden parameters are left out.
            CustomParamList = new List<ParamInfo>();

            foreach (ExecutionParam ep in Global.executionParamRepository.observableParamList)
            {
                if (ep.IsVisible)
                {
                    ParamInfo pi = new ParamInfo(ep.Id, ep.Name, ep.Content);
                    CustomParamList.Add(pi);
                }
            }
        }




        /// <summary>
        /// A failure to create the serializer is logged and rethrown, while a failure while opening
        /// or writing the file is logged and reported as false.
        /// </summary>
        internal bool Save(string fileName)
        {
            CustomParamCount = CustomParamList.Count;
            ElementCount = ElementList.Count;

            System.Xml.Serialization.XmlSerializer writer;
            try
            {
                writer = new System.Xml.Serialization.XmlSerializer(typeof(SequenceElements));
            }
            catch (Exception e)
            {
                MyDbg.WriteLine($"SequenceElemens.Save: new XmlSerializer({typeof(SequenceElements)}) failed: {e}");
                throw;
            }

            try
            {
                System.IO.TextWriter textWriter = new StreamWriter(fileName);
                writer.Serialize(textWriter, this);
                textWriter.Close();
                MyDbg.WriteLine("saved SequenceElements");
                return true;
            }
            catch (Exception)
            {
                MyDbg.WriteLine($"Save SequenceElements: unable to create stream writer '{fileName}'");
            }
            return false;
        }
    }
}
