using AlredorBasics;
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using MyDebug;

namespace RalreTro.Tags
{
    /// <summary>
    /// Base for all message elements. Renders itself as indented XML, holds child elements and
    /// reads typed child values. Subclasses are matched to XML element names by their class name.
    /// </summary>
    public class VxTag : VxElement
    {
        /// <summary>
        /// Verarbeitungsreihenfolge der Informationsübertragungsframes im
        /// Infoteil des Telegramms T50.
        /// </summary>
        enum Priority
        {
            /// <summary>
            /// Tags whose name is not listed here get priority 0, so only these names take part in
            /// the fixed processing order.
            /// </summary>
            None = 0,

            /// <summary>
            /// Information über eine Neuinitialisierung des Clients 
            /// </summary>
            RST = 1,

            /// <summary>
            /// Die Ablaufsteuerung im Client wird zurückgesetzt 
            /// </summary>
            SYN = 2,

            /// <summary>
            /// Programmidentifikation des Transponderprogramms
            /// </summary>
            PID = 3,

            /// <summary>
            /// Schichtidentifikation
            /// </summary>
            SID = 4,

            /// <summary>
            /// Freigabe der Haupt-  Nebenuhrimpulslinie
            /// </summary>
            NUT = 5,

            /// <summary>
            /// Dynamische Software wird für geplante Zeitdauer angezeigt 
            /// </summary>
            SDR = 6,

            /// <summary>
            /// Parameterdatenübergabe an den Client
            /// </summary>
            PDC = 7,

            /// <summary>
            /// Internet-Updatetimeout des Clients
            /// </summary>
            UDR = 8,

            /// <summary>
            /// Kennung der aktuell laufenden Programmversion im Transponder 
            /// </summary>
            PRS = 9,

            /// <summary>
            /// Kennung der tatsächlich laufenden Programmversion im Client 
            /// </summary>
            GRS = 10,

            /// <summary>
            /// Funkempfangsmodul Statusmeldung 
            /// </summary>
            RDM = 11,

            /// <summary>
            /// Information über aktualisiertes Lieferschein
            /// </summary>
            LSN = 12,

            /// <summary>
            /// Information über vollzogenes Softwareupdate
            /// </summary>
            TOL = 13,

            /// <summary>
            /// Sonderbehandlung einer bestimmten Zeichenkette 
            /// z.B. Service93 Seriennummer, Servive93 Software-Versionsnummer
            /// </summary>
            STR = 14,
        }

        private string stringValue;
        public string StringValue
        {
            get => stringValue;
            // Text longer than MaxLength is cut to MaxLength characters. A MaxLength of 0 or less
            // keeps the text whole. MaxLength must be set before this setter runs, which is why
            // the two-argument constructor assigns it first.
            set => stringValue = MaxLength > 0 ? value.Left(MaxLength) : value;
        }
        public int MaxLength { get; }
        public string Tag
        {
            // An explicitly set tag wins over the generated one. With neither a tag nor a value
            // the result is null, and GetContent then renders the element as empty or with
            // children.
            get
            {
                if(tag != null)
                    return tag;

                if(StringValue == null)
                    return null;

                return $"<{Name}>{System.Security.SecurityElement.Escape(StringValue)}</{Name}>";
            }
            protected set => tag = value;
        }

        string tag;

        public XElement xElement;
        protected bool AutoNotifyMain { get; set; }
        public int ExecutionPriority { get; }

        public VxTag()
        {
            Tag = null;
            // The priority is taken from the element name, so a subclass named SYN gets 2 and any
            // unlisted name gets 0.
            bool parsed = Enum.TryParse(Name, out Priority parsedPriority);
            ExecutionPriority = parsed ? (int)parsedPriority : 0;
        }
        public VxTag(string stringValue)
        {
            StringValue = stringValue;
            bool parsed = Enum.TryParse(Name, out Priority parsedPriority);
            ExecutionPriority = parsed ? (int)parsedPriority : 0;
        }
        public VxTag(string stringValue, int maxLen)
        {
            MaxLength = maxLen;
            StringValue = stringValue;
            bool parsed = Enum.TryParse(Name, out Priority parsedPriority);
            ExecutionPriority = parsed ? (int)parsedPriority : 0;

        }
        /// <summary>
        /// Renders this element and its children, each line ending with a newline. Indent is static
        /// per thread and shared by all elements rendered there. It is raised by 2 per nesting level
        /// and lowered again, so an exception while rendering leaves it shifted for every later call
        /// on that thread.
        /// </summary>
        public override string GetContent()
        {
            string content = "";
            if(!string.IsNullOrEmpty(Tag))
            {
                // A tag or value takes precedence: any child elements are then not rendered.
                content += IndentString + Tag + Constants.newLine;
            }
            else if(elementList.Count == 0)
            {
                content += IndentString + $"<{StartName}/>" + Constants.newLine;
            }
            else
            {
                content += IndentString + $"<{StartName}>" + Constants.newLine;
                Indent += Constants.indentSize;
                foreach(VxElement element in elementList)
                {
                    content += element.GetContent();
                }
                Indent -= Constants.indentSize;
                content += IndentString + $"</{EndName}>" + Constants.newLine;

            }
            return content;
        }


        /// <summary>
        /// Base parsing always succeeds and stores the raw element text. Subclasses may return
        /// false.
        /// </summary>
        public virtual bool Parse(XElement xe)
        {
            StringValue = xe.Value;
            return true;
        }
      
        public virtual void Parsed()
        {
            if (AutoNotifyMain)
            {
                NotifyMain();
            }
        }

        public void NotifyMain()
        {
            VxGlobal.NotifyMain(this);

        }

        /// <summary>
        /// Looks up a class by name in the VxTag namespace. The name must match the class name
        /// exactly. An unknown name returns null after a debug line. A type that is not a VxTag
        /// makes the cast throw.
        /// </summary>
        public static VxTag CreateTag(string name)
        {
            string typeName = typeof(VxTag).Namespace + "." + name;

            Type type = Type.GetType(typeName);

            if(type == null)
            {
                MyDbg.WriteLine("VxTag Typ '" + name + "' konnte nicht ermittelt werden");
                return null;
            }

            return (VxTag)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Combines the DAT and TIM child values into one time, for example a time string
        /// "12:30:05" with the DAT format. A missing TIM or DAT child, or a failed parse, falls
        /// back to the current local time instead of failing.
        /// </summary>
        protected DateTime GetTimeFromTags()
        {
            DateTime dateTime = DateTime.Now;

            if(GetChildValue("TIM") is string timeStr)
            {
                if(GetChildValue("DAT") is string dateStr)
                {
                    string format = DAT.Format + " " + TIM.Format;
                    dateTime = DateTime.TryParseExact(dateStr + " " + timeStr, format, CultureInfo.InvariantCulture,
                                                     DateTimeStyles.None, out DateTime parsed) ? parsed : DateTime.Now ;
                }
            }
            return dateTime;
        }


        /// <summary>
        /// Leaf children are shown as "Name:value ". Children with their own children are shown as
        /// "Name:[...] ". Children that are not VxTag are skipped.
        /// </summary>
        public override string GetVars()
        {
            string vars = "";
            foreach(VxElement element in elementList)
            {
                VxTag tag = element as VxTag;
                if(tag == null)
                    continue;

                if (tag.elementList.Count == 0)
                {
                    vars += $"{tag.Name}:{GetValue(tag)} ";
                }
                else
                {
                    vars += $"{tag.Name}:[...] ";
                }
            }
            return vars;
        }

        public object this[string name] => GetChildValue(name);
        public object GetChildValue(string name)
        {
            VxTag t = GetChild(name);

            if(t == null)
                return null;

            return GetValue(t);

        }

        public bool IsChildValueTrue(string s)
        {
            // Returns false when the child is missing or holds a non-bool value, so non-bool tags
            // never count as true.
            object obj = GetChildValue(s);
            if(obj == null)
                return false;

            if(obj.GetType() != typeof(bool))
                return false;

            return (bool)obj;

        }

        public VxTag GetChild(string name)
        {
            // Only the first child with that name is found. If that child is not a VxTag, the
            // result is null even when a later child with the same name is a VxTag.
            return elementList.FirstOrDefault(t => t.Name == name) as VxTag;
        }

        /// <summary>
        /// Returns the typed value: int, bool or ComesGoes. Any other tag returns its text.
        /// </summary>
        private object GetValue(VxTag tag)
        {
            if(tag is VxTagInt intTag)
                return intTag.IntValue;

            if(tag is VxTagBool boolTag)
                return boolTag.BoolValue;

            if(tag is VxTagComesGoes cgTag)
                return cgTag.CgValue;

            return tag.StringValue;
        }

        public override string ToString()
        {
            string strPrio = ExecutionPriority > 0 ? $" (Prio {ExecutionPriority})" : "";
            string strVars = GetVars();
            string strContent = GetContent();

            return $"VxTag {Name}: {strVars}{strPrio}\n{strContent}";
        }
    }
}
