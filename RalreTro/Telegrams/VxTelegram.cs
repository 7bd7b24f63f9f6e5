/*
 * Base of all telegrams: a header plus an XML body assembled from VxTag elements. The body is
 * built lazily. The first AddTag adds an XML title and root, and optionally an MSL_MSG or PRC_SST
 * container holding a PNR tag; from then on tags go into container. GetDataToSend serialises the
 * body as UTF-8 behind the header, and CreateTelegram instantiates a subclass by its class name.
 */
using System;
using System.Text;
using RalreTro.Tags;

namespace RalreTro.Telegrams
{
    // XML specific
    //   xml - header
    //     msl-msg
    //       pnr revision = 2 '2.1'

    public class VxTelegram : VxElement
    {
        public VxHeader Header { get; private set; }
        /// <summary>
        /// Element that AddTag fills; it stays null until AddXml runs.
        /// </summary>
        public VxElement container { get; set; } = null;
        private ContainerType containerType;

        /// <summary>
        /// Counts characters of the content, which can differ from the UTF-8 byte count
        /// GetDataToSend writes into SIZ when the text contains characters such as "ö".
        /// </summary>
        public int Size { get { return GetContent().Length; } }

        /// <summary>
        /// AT is an alias with the same value as PNR_MSG.
        /// </summary>
        public enum ContainerType { Empty, PNR_MSG, PRC_SST, AT = PNR_MSG }

        public VxTelegram(VxHeader.MessageType type, ContainerType container = ContainerType.PNR_MSG)
        {
            containerType = container;
            Header = new VxHeader(type);
        }

        public virtual void AddTag(VxTag element)
        {
            // An empty element list means the frame isn't built yet; once built, the title and
            // root make the list non-empty, so later calls skip this.
            if (elementList.Count == 0)
                AddXml();

            container.AddElement(element);
        }

        protected void AddXml()
        {
            // The title and root are added before the nested AddTag below, so that call sees a
            // non-empty list and doesn't re-enter AddXml.
            AddElement(new XmlTitle());
            container = new XmlRoot();
            AddElement(container);                  // <xml...> part

            switch (containerType)
            {
                // Here container stays the XmlRoot and no PNR is added.
                case ContainerType.Empty:
                    break;

                case ContainerType.PNR_MSG:
                    MSL_MSG mslMsg = new MSL_MSG();
                    container.AddElement(mslMsg);
                    container = mslMsg;
                    AddTag(new PNR());
                    break;

                case ContainerType.PRC_SST:
                    PRC_SST prcSst = new PRC_SST();
                    container.AddElement(prcSst);
                    container = prcSst;
                    AddTag(new PNR());
                    break;
    }
        }

        public override string ToString()
        {
            string content = GetContent();
            // no isEmpty Check because of Keep-Alive
            return $"VxTelegram: {Header}{(String.IsNullOrEmpty(content) ? "" : "\n" +content)}";
        }

        public override string GetContent()
        {
            string s = "";
            MyDebug.MyDbg.WriteLine("VxTelegram.GetContent() '" + Name + "'");
            foreach (var item in elementList)
                s += item.GetContent();

            return s;
        }

        public byte[] GetDataToSend()
        {
            Header.SIZ = 0;
            byte[] dataToSend = Header.Data;
            // Keep-alive telegrams go out as header bytes only, with SIZ left at 0.
            if (Header.TYP != VxHeader.MessageType.KeepAliveMessage)
            {
                byte[] xmlBytes = Encoding.UTF8.GetBytes(GetContent());
                // SIZ becomes the UTF-8 byte count, and it is set before Header.Data is read again
                // for the copy below.
                Header.SIZ = xmlBytes.Length;

                dataToSend = new byte[VxHeader.Size + Header.SIZ];
                Array.Copy(Header.Data, dataToSend, VxHeader.Size);
                Array.Copy(xmlBytes, 0, dataToSend, VxHeader.Size, xmlBytes.Length);
            }
            return dataToSend;
        }

        public static VxTelegram CreateTelegram(string name)
        {
            // Without an assembly-qualified name, Type.GetType looks only in the calling assembly
            // and mscorlib; a name such as "Tel_Init" becomes "RalreTro.Telegrams.Tel_Init".
            Type t = Type.GetType(typeof(VxTelegram).Namespace + "." + name);
            if (t == null)
            {
                MyDebug.MyDbg.WriteLine("VxTelegram Typ '" + name + "' konnte nicht ermittelt werden");
                return null;
            }

            // Requires a public parameterless constructor, so CreateInstance throws for Tel_TOL
            // and Tel_Reply, which have none; a type that isn't a VxTelegram yields null.
            return Activator.CreateInstance(t) as VxTelegram;
        }
    }
}
