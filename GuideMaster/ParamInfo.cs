/*
 * Serializable record that holds an integer id, a name and a content string as public fields,
 * filled by the constructor or left at their defaults.
 */
using System;

namespace GuideMaster
{
    [Serializable]
    public class ParamInfo
    {
        public ParamInfo()
        {
        }

        public ParamInfo(int id, string name, string content)
        {
            this.Id = id;
            this.Name = name;
            this.Content = content;
        }

        public int Id;
        public string Name;
        public string Content;

    }
}
