/*
 * Validation rules for text input; each Condition checks a value passed as object and supplies an
 * error message. ConditionEqual compares against a string fetched at validation time.
 * ConditionRange parses a number and checks it against bounds that can also be read when it
 * validates. ConditionWithDynamicErrorMessage calls its message function on every request instead
 * of storing a fixed text.
 */
using System;
using PeldaRia.Backend.Utils;

namespace Sydenor.Utils
{
    public abstract class Condition
    {
        private readonly string message;

        protected Condition(string message = "")
        {
            this.message = message;
        }

        public abstract bool Validate(object value);

        public virtual string GetErrorMessage()
        {
            return message;
        }
    }

    public class ConditionEqual : Condition
    {
        private readonly Func<string> getStringToCompare;
        
        public ConditionEqual(Func<string> getStringToCompare, string message) : base(message)
        {
            this.getStringToCompare = getStringToCompare;
        }

        public override bool Validate(object value)
        {
            // The cast needs value to be a string or null; any other type throws
            // InvalidCastException.
            return getStringToCompare() == (string)value;
        }
    }

    public class ConditionRange : ConditionWithDynamicErrorMessage
    {
        private readonly Func<double> getValueFrom;
        private readonly Func<double> getValueTo;

        public ConditionRange(double from, double to, Func<string> getErrorMessageFunc) : base(getErrorMessageFunc)
        {
            // Fixed bounds are wrapped in lambdas, so both constructors share the same Validate
            // path.
            getValueFrom = () => from;
            getValueTo = () => to;
        }
        
        public ConditionRange(Func<double> getValueFrom, Func<double> getValueTo, Func<string> getErrorMessageFunc) : base(getErrorMessageFunc)
        {
            this.getValueFrom = getValueFrom;
            this.getValueTo = getValueTo;
        }

        public override bool Validate(object value)
        {
            if (!ParserUtils.TryParseDouble((string) value, out var parsedValue))
            {
                return false;
            }
            
            var valueFrom = getValueFrom();
            var valueTo = getValueTo();
            // Both bounds are inclusive: with 1 and 10, "10" passes, while "10.5" or text that
            // does not parse fails.
            return valueFrom <= parsedValue && parsedValue <= valueTo;
        }
    }
    
    public abstract class ConditionWithDynamicErrorMessage : Condition
    {
        private readonly Func<string> getErrorMessageFunc;

        protected ConditionWithDynamicErrorMessage(Func<string> getErrorMessageFunc) : base("")
        {
            if (getErrorMessageFunc == null)
            {
                throw new ArgumentNullException("Missing error message function");
            }
            this.getErrorMessageFunc = getErrorMessageFunc;
        }

        public override string GetErrorMessage()
        {
            return getErrorMessageFunc();
        }
    }
}
