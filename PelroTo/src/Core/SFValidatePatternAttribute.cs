/*
 * Keeps a pattern and a message, and for each element of a parameter's value throws that message
 * when the element is null or its text does not match.
 */
using System.Management.Automation;
using System.Text.RegularExpressions;

namespace PelroTo.Core.Validation
{
    /// <summary>
    /// Like ValidatePattern, but rejects a value with the message given instead of the pattern.
    /// </summary>
    public class SFValidatePatternAttribute : ValidateEnumeratedArgumentsAttribute
    {
        private readonly string _regexPattern;
        private readonly string _mismatchMessage;

        public SFValidatePatternAttribute(string regexPattern, string mismatchMessage)
        {
            _regexPattern = regexPattern;
            _mismatchMessage = mismatchMessage;
        }

        protected override void ValidateElement(object element)
        {
            // The match ignores case and is not anchored, so a pattern without ^ and $ accepts any
            // text that contains a match; "ab" accepts "xABy".
            if (element == null || !Regex.IsMatch(element.ToString(), _regexPattern, RegexOptions.IgnoreCase))
            {
                throw new ValidationMetadataException(_mismatchMessage);
            }
        }
    }
}
