/*
 * Copies one Homework's settings (the text of HomeworkType, width, and the inline, Eabacus,
 * symmetric, rounding and base values) into public fields. GetJson serializes the whole object
 * with Newtonsoft, so these field names become the JSON keys.
 */
using Newtonsoft.Json;

namespace Api.Types
{
    internal class CommitSeq
    {
        public string Type;
        public int Width;
        public bool Inline;
        public bool Eabacus;
        public bool Symmetric;
        public bool Rounding;
        public int Base;

        public CommitSeq(Homework currentHomework)
        {
            Type = currentHomework.HomeworkType.ToString();
            Width = currentHomework.width;
            Inline = currentHomework.inline;
            Eabacus = currentHomework.eabacus;
            Symmetric = currentHomework.symmetric;
            Rounding = currentHomework.rounding;
            Base = currentHomework.@base;
        }

        public string GetJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
