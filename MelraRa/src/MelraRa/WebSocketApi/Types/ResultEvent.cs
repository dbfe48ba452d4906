/*
 * Message shape for a result event whose result field may arrive either as a bare boolean or as a
 * full object; ResultConverter picks the form by token type. CheckCorrect can later recompute
 * correctness from the answer sequence.
 */
using System;
using Api;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;
using MelraRa.Utils;

namespace MelraRa.WebSocketApi.Types {
    public class Result {
        public string[] sequence;
        public bool teachServer;
        public int time_hint;
        public float speed;
        public int game;
        public int count_type;
        public string hashSequence;
        internal bool isCorrect;

        public Result(bool value) {
            isCorrect = value;
        }

        // - marks the result correct only when the parsed sequence sum matches the given value.
        internal void CheckCorrect(int value) {
            // Null or empty sequence leaves isCorrect unchanged.
            if (sequence == null || sequence.Length == 0) return;
            bool parsed = true;
            // An unparsable entry adds 0 and clears parsed, so isCorrect is then left as it was.
            // Example: ["3","4"] with value 7 gives true, and ["3","x"] changes nothing.
            int answerSum = sequence.Sum(x => { if (int.TryParse(x, out int num)) { return num; } parsed = false; return num; });
            if (parsed) isCorrect = answerSum == value;
        }
    }

    public class ResultEvent : WsApiBase {
        /// <summary>
        /// Server response to client request
        /// </summary>
        public string response;
        [JsonProperty]
        [JsonConverter(typeof(ResultConverter))]
        public Result result;
        public int token;

        public ResultEvent(Result result) {
            this.result = result;
        }

        /// <summary>
        /// Null or non-numeric response yields 0.
        /// </summary>
        internal int responseInt {
            get { int.TryParse(response, out int num); return num; }
        }

        /// <summary>
        /// -1 until some caller sets it.
        /// </summary>
        internal int correctNum = -1;
    }

    // - Parse bool, and regular Result objects
    internal class ResultConverter : JsonConverter {
        public override bool CanConvert(Type objectType) => objectType == typeof(Result);

        /// <summary>
        /// A JSON true or false becomes new Result(value); any other token is deserialized as a
        /// Result object.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Boolean) {
                return new Result((bool)reader.Value);
            } else {
                return serializer.Deserialize<Result>(reader);
            }
        }

        /// <summary>
        /// Serializing a ResultEvent that has a result therefore throws.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}
