/*
 * Builds a fixed demo sequence with hand-set results and timings, pairs it with a header, and
 * hands both to CreateSequencePdf.Create for rendering. The tightening elements are built first,
 * so their overall start and end can be taken from their result lists before they are placed into
 * the sequence. All times are offsets from DateTime.Now, so each run gives current timestamps
 * while keeping the same spacing between elements. Display names come from GetLocPdf keys, while
 * the header parameter values are literal text.
 */
using GuideMaster.Database;
using System;
using System.Linq;

namespace GuideMaster.PDF
{
    /// <summary>
    /// Static holder with no state, so every call to CreateAndShow builds a new sequence and header
    /// from scratch.
    /// </summary>
    public static class DemoPage
    {
        /// <summary>
        /// Builds a fixed sample sequence with made-up results and renders it, so the report layout
        /// can be checked without running a real sequence.
        /// </summary>
        public static void CreateAndShow()
        {
            // One result of 25.77 against a 23 to 27 torque window, so this row shows a single
            // passing value even though the batch size is 3.
            var tightening1 = new SE_Tightening()
            {
                Tightening = new GmTightening(90)
                {
                    Name = CreateSequencePdf.GetLocPdf("PDF_Demo_Screw1"),
                    BatchSize = 3,
                    Mode = MeasureMode.GmMeasureMode.Click,
                    Type = MeasureType.GmMeasureType.JNT,
                    TorqueMin = 23,
                    TorqueTarget = 25,
                    TorqueMax = 27,
                },
                TighteningResultList = {
                    new GmResultValues(DateTime.Now, ResultStatus.Pass, 25.77, 0)
                    {
                        // Each DateTime.Now is read separately, so all offsets are only accurate
                        // to a few milliseconds.
                        ExecutionTimeStart = DateTime.Now + new TimeSpan(0, 0, 0, 5, 230),
                        ExecutionTimeEnd = DateTime.Now + new TimeSpan(0, 0, 0, 7, 763),
                    },
                },
            };
            // A tightening row spans from its earliest result start to its latest result end. Here
            // that is 5.230 s to 7.763 s, about 2.5 s.
            tightening1.ExecutionTimeStart = tightening1.TighteningResultList.Min(r => r.ExecutionTimeStart);
            tightening1.ExecutionTimeEnd = tightening1.TighteningResultList.Max(r => r.ExecutionTimeEnd);

            // Three results for batch size 3. The 12.87 value lies above TorqueMax 11 and is
            // marked Fail, so one red value shows among passing ones.
            var tightening2 = new SE_Tightening()
            {
                Tightening = new GmTightening(90)
                {
                    Name = CreateSequencePdf.GetLocPdf("PDF_Demo_Screw1"),
                    BatchSize = 3,
                    Mode = MeasureMode.GmMeasureMode.Click,
                    Type = MeasureType.GmMeasureType.JNT,
                    TorqueMin = 9,
                    TorqueTarget = 10,
                    TorqueMax = 11,
                },
                TighteningResultList = {
                    new GmResultValues(DateTime.Now, ResultStatus.Pass, 10.32, 0)
                    {
                        // Results start at about 10.6 s, 20.7 s and 30.0 s, so the report shows
                        // gaps of several seconds between attempts on the same screw.
                        ExecutionTimeStart = DateTime.Now + new TimeSpan(0, 0, 0, 10, 567),
                        ExecutionTimeEnd = DateTime.Now + new TimeSpan(0, 0, 0, 12, 982),
                    },
                    new GmResultValues(DateTime.Now, ResultStatus.Fail, 12.87, 0)
                    {
                        ExecutionTimeStart = DateTime.Now + new TimeSpan(0, 0, 0, 20, 735),
                        ExecutionTimeEnd = DateTime.Now + new TimeSpan(0, 0, 0, 24, 891),
                    },
                    new GmResultValues(DateTime.Now, ResultStatus.Pass, 10.10, 0)
                    {
                        ExecutionTimeStart = DateTime.Now + new TimeSpan(0, 0, 0, 30, 012),
                        ExecutionTimeEnd = DateTime.Now + new TimeSpan(0, 0, 0, 33, 774),
                    },
                },
            };
            // Spans all three results, 10.567 s to 33.774 s, about 23.2 s.
            tightening2.ExecutionTimeStart = tightening2.TighteningResultList.Min(r => r.ExecutionTimeStart);
            tightening2.ExecutionTimeEnd = tightening2.TighteningResultList.Max(r => r.ExecutionTimeEnd);

            // Elements are listed in run order: unlock, text, the two tightenings, a wait, then
            // lock. The wait is given 40.826 s to 45.642 s, about 4.8 s, together with a 5000 ms
            // delay and a Timeout sub-type.
            var seq = new Sequence(CreateSequencePdf.GetLocPdf("PDF_Demo_Name"), 999)
            {
                ElementList = {
                    new SE_Action(SE_Action.ActionType.Unlock, 123)
                    {
                        // Both action elements set only ExecutionSuccess and get no execution
                        // times.
                        ExecutionSuccess = true,
                    },
                    new SE_Text(new SE_Text.TextInput(true, CreateSequencePdf.GetLocPdf("PDF_Demo_HelloWorld"), TextColor.GmTextColors.Green), new SE_Text.TextInput(false), new SE_Text.TextInput(false), new SE_Text.TextInput(false), new SE_Text.TextInput(false))
                    {
                        // The text element spans 120 ms starting at now, earlier than either
                        // tightening.
                        ExecutionTimeStart = DateTime.Now,
                        ExecutionTimeEnd = DateTime.Now + new TimeSpan(0, 0, 0, 0, 120),
                        ExecutionSuccess = true,
                    },
                    tightening1,
                    tightening2,
                    new SE_Wait()
                    {
                        WaitForKeyOKAY = true,
                        WaitForDelayMs = 5000,
                        ExecutionTimeStart = DateTime.Now + new TimeSpan(0, 0, 0, 40, 826),
                        ExecutionTimeEnd = DateTime.Now + new TimeSpan(0, 0, 0, 45, 642),
                        ExecutionSuccess = true,
                        ResultConditionSubType = SequenceElement.ConditionSubType.Timeout,
                    },
                    new SE_Action(SE_Action.ActionType.Lock, 123)
                    {
                        ExecutionSuccess = true,
                    },
                }
            };
            // The header is filled separately, and its name, start time and end time are copied
            // from the sequence rather than set directly.
            var header = new SequenceHeader();

            header.Name = seq.Name;
            header.Name = seq.Name;
            header.StartTime = seq.ExecutionTimeStart;
            header.EndTime = seq.ExecutionTimeEnd;
            // Each of the three parameter rows passes 1 as the first argument, then a localized
            // label and a literal value.
            header.ParamInfoList.Add(new ParamInfo(
                1, CreateSequencePdf.GetLocPdf("PDF_Demo_Worker"), "X. Y."));
            header.ParamInfoList.Add(new ParamInfo(
                1, CreateSequencePdf.GetLocPdf("PDF_Demo_Location"), "Garage"));
            header.ParamInfoList.Add(new ParamInfo(
                1, CreateSequencePdf.GetLocPdf("PDF_Demo_Workpiece"), "Van"));

            // The busy pointer stays on while the document is created and is reset after Create
            // returns.
            SolteLor.Misc.ShowBusyPointer();

            // A new creator is made on each call, and Create receives the header, the sequence and
            // true.
            var pdfCreator = new CreateSequencePdf();

            pdfCreator.Create(header, seq, true);
            SolteLor.Misc.ShowNormalPointer();
        }
    }
}
