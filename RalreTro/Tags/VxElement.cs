/*
 * Base node of a tree of markup elements. Each element keeps its children in elementList, and
 * subclasses override GetContent to render text and GetVars to summarize values. Name falls back
 * to the runtime type name, and StartName and EndName fall back to Name. A subclass can therefore
 * change only the opening or closing tag text and keep the rest.
 */
using AlredorBasics;
using System.Collections.Generic;

namespace RalreTro.Tags
{
    public class VxElement
    {
        /// <summary>
        /// Size renders the whole subtree on every read, just to measure its length.
        /// </summary>
        public int Size => GetContent().Length;
        /// <summary>
        /// Static per thread, so one indent level is shared by all elements rendered on that thread.
        /// </summary>
        [field: System.ThreadStatic]
        protected static int Indent { get; set; }

        protected string IndentString => "".PadLeft(Indent, ' ');

        public List<VxElement> elementList;


        string name;
        public string Name { get => name ?? GetInstanceName(); private set => name = value; }

        string startName;
        protected string StartName
        {
            get => startName ?? Name;
            set => startName = value;
        }

        string endName;
        protected string EndName
        {
            get => endName ?? Name;
            set => endName = value;
        }


        public VxElement() : this(null)
        { }

        public VxElement(string name)
        {
            Name = name;
            elementList = new List<VxElement>();
        }

        public void AddElement(VxElement element)
        {
            elementList.Add(element);
        }

        public override string ToString()
        {
            return "VxElement " + Name;
        }

        public virtual string GetContent()
        {
            return null;
        }

        public virtual string GetVars()
        {
            return "";
        }

        private string GetInstanceName()
        {
            string fullName = GetType().Name;

            // If the second-to-last character is an underscore, the last two characters are cut
            // off, so a type named Foo_2 yields the name Foo.
            if(fullName[fullName.Length-2]=='_') {
                return fullName.Left(fullName.Length - 2);
            }
            return fullName;
            
        }
    }
}
