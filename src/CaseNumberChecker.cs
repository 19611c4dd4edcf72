/*
 * Checks case numbers against the configured regular expression when the CheckCaseNumber setting
 * is on. During service initialisation it reports a missing pattern as a configuration error.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BriraRa.CaseLauncher
{
    public static class CaseNumberChecker
    {
        public static List<string> CheckConfiguration()
        {
            List<string> errors = new List<string>();
            if(ConfigManager.CheckCaseNumber && ConfigManager.CheckRegEx == null)
            {
                errors.Add("No regular expression for checking the case number defined.");
            }

            return errors;
        }

        public static bool CheckNumber(string caseNumber)
        {
            if (!ConfigManager.CheckCaseNumber)
            {
                return true;
            }

            // The pattern is compiled on every call. A partial match anywhere in the string counts
            // as valid unless the expression itself is anchored.
            Regex regex = new Regex(ConfigManager.CheckRegEx);

            return regex.Match(caseNumber).Success;
        }
    }
}
