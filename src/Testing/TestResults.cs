/*
 * Collects error messages in order and turns them into text with one line per error, each prefixed
 * by "Error: "; with no errors the text is empty.
 */
using System.Collections.Generic;
using System.Text;

namespace LansaLix.Testing
{
    public class TestResults : ITestResults
    {
        public List<string> errors = new List<string>();

        public int ErrorCount => errors.Count;

        public void AddError(string message)
        {
            errors.Add(message);
        }

        public string BuildErrorAndWarningText()
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var errorText in errors)
            {
                stringBuilder.AppendLine("Error: " + errorText);
            }
            return stringBuilder.ToString();
        }
    }
}
