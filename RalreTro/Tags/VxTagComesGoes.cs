/*
 * Tag holding a comes/goes state, read from the texts KOMMT and GEHT. Setting CgValue keeps
 * StringValue in step, so the tag renders the upper-case text. For Undefined, StringValue is empty
 * rather than null, so Tag renders an empty element instead of nothing.
 */
using System;
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class VxTagComesGoes : VxTag
    {
        const string comesText = "KOMMT";
        const string goesText = "GEHT";

        public enum ComesGoes
        {
            Undefined,
            Comes,
            Goes
        }
        private ComesGoes cgValue;
        public ComesGoes CgValue
        {
            get => cgValue;
            private set
            {
                cgValue = value;
                StringValue = value switch
                {
                    ComesGoes.Comes => comesText,
                    ComesGoes.Goes => goesText,
                    _ => "",
                };
            }
        }
        public VxTagComesGoes()
        {
        }
        public VxTagComesGoes(ComesGoes cg)
        {
            CgValue = cg;
        }
        public override bool Parse(XElement xe)
        {
            // Matching ignores case through ToUpper, so "kommt" gives Comes. Any other text gives
            // Undefined, and Parse then returns false.
            CgValue = xe.Value.ToUpper() switch 
            {
                comesText => ComesGoes.Comes,
                goesText => ComesGoes.Goes,
                _ => ComesGoes.Undefined,
            };
            return CgValue != ComesGoes.Undefined;
        }
        /// <summary>
        /// Unlike the integer tag, this omits Name and shows only the state text.
        /// </summary>
        public override string ToString() => CgValue switch
        {
            ComesGoes.Comes => comesText,
            ComesGoes.Goes => goesText,
            _ => "<undefined>",
        };
    }
}
