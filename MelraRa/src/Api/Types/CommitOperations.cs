/*
 * Copies each given operation into a new Operation holding its value and start time, so the input
 * objects stay unchanged. It then combines each copy's value with the running total of the earlier
 * operations' numbers, and GetJson serializes that array with Newtonsoft.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Api.Types
{
    internal class CommitOperations
    {
        public Operation[] operations;

        public CommitOperations(Operation[] value)
        {
            operations = value.Select(x => new Operation()
            {
                operation = x.operation,
                time = x.startTime
            }).ToArray();

            var lastNumber = 0;
            for (var i = 0; i < operations.Length; i++)
            {
                var operation = operations[i];
                // The number is read before the value is rewritten, so the total grows by each
                // operation's own number.
                var number = operation.GetNumber();
                operation.operation = lastNumber + operation.operation;
                lastNumber += number;
            }
        }

        public string GetJson()
        {
            return JsonConvert.SerializeObject(operations);
        }
    }
}
