/*
 * Checks named form inputs against registered lists of conditions and keeps one error message per
 * input. Validate trims the value, runs the input's conditions in order and joins the messages of
 * failing ones, one per line; with Cumulate off it stops at the first failure. ValidateAll runs
 * every input rather than stopping at the first invalid one, so all messages get filled. Clear
 * resets the messages but keeps the registrations.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Utils
{
    public class InputValidator
    {
        private readonly Dictionary<string, InputFieldValidationData> inputData = new Dictionary<string, InputFieldValidationData>();
        protected bool Cumulate { get; set; } = true;

        public void AddValidation(string inputName, List<Condition> conditions)
        {
            // Registering the same name twice throws, because Dictionary.Add rejects duplicate
            // keys.
            inputData.Add(inputName, new InputFieldValidationData(conditions));
        }

        protected void UpdateValidation(string inputName, List<Condition> conditions)
        {
            // Unknown names are ignored rather than added, and the old entry's message is
            // discarded along with it.
            if (inputData.ContainsKey(inputName))
            {
                inputData[inputName] = new InputFieldValidationData(conditions);
            }
        }

        public string GetErrorMessage(string inputName)
        {
            return inputData[inputName].message;
        }

        public bool Validate(KeyValuePair<string, string> input)
        {
            return Validate(input.Key, input.Value);
        }

        public bool Validate(string inputName, string value)
        {
            if (inputData[inputName] == null)
            {
                throw new Exception("form validator tries to validate unregistered input");
            }

            // A null value throws here, before any condition runs.
            value = value.Trim();
            var validationResult = true;
            inputData[inputName].message = null;

            foreach (var condition in inputData[inputName].conditions)
            {
                if (!condition.Validate(value))
                {
                    inputData[inputName].message += condition.GetErrorMessage() + Environment.NewLine;
                    validationResult = false;
                    if (!Cumulate)
                    {
                        break;
                    }
                }
            }

            if (inputData[inputName].message != null)
            {
                // Trimming removes the trailing newline, so two failures give "msg1" and "msg2" on
                // separate lines; with no failure the message stays null.
                inputData[inputName].message = inputData[inputName].message.Trim();
            }

            return validationResult;
        }

        public bool ValidateAll(IDictionary<string, string> inputs)
        {
            var result = true;
            foreach (var input in inputs)
            {
                // Using &= with a method call still evaluates Validate for every input.
                result &= Validate(input);
            }
            return result;
        }
        
        public void Clear()
        {
            foreach (var key in new List<string>(inputData.Keys))
            {
                inputData[key].message = null;
            }
        }
        
        private class InputFieldValidationData
        {
            public string message;
            public readonly List<Condition> conditions;
            
            public InputFieldValidationData(List<Condition> conditions)
            {
                this.conditions = conditions;
            }
        }
    }
}
