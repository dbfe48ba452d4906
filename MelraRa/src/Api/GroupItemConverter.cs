/*
 * Read-only Json.NET converter that picks the concrete Group subtype from the JSON type of title:
 * a string title yields GroupStrTitle, and anything else yields GroupObjTitle. The serializer then
 * fills the chosen object from the same JSON object.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TeacherPro;

namespace Api
{
    public class GroupItemConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Group).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            var isString = jsonObject["title"].Type == JTokenType.String;
            Group group;
            if (isString)
                group = new GroupStrTitle();
            else
                group = new GroupObjTitle();

            serializer.Populate(jsonObject.CreateReader(), group);

            return group;
        }
        
        /// <summary>
        /// Writing is disabled, so Json.NET uses its default handling when writing Group types, and
        /// WriteJson is not called.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
