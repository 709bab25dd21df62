using System.Text.RegularExpressions;

namespace Sydenor.Utils
{
    /// <summary>
    /// Valid when the whole value matches the regular expression.
    /// </summary>
    public class ConditionPattern : Condition
    {
        private readonly Regex regex;

        public ConditionPattern(string pattern, string message) : base(message)
        {
            regex = new Regex(pattern);
        }

        public override bool Validate(object value)
        {
            return value is string text && regex.IsMatch(text);
        }
    }
}
