/*
 * Turns a raw case number into its final form. It either keeps only the capture groups of a
 * configured regex or applies configured string replacements, then strips characters not allowed
 * in file names. CheckConfiguration validates the same settings during service initialisation,
 * which keeps ReplaceParts within its index range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace BriraRa.CaseLauncher
{
    public static class Replacer
    {
        public static List<string> CheckConfiguration()
        {
            List<string> errors = new List<string>();
            if (ConfigManager.RemoveByRegex && ConfigManager.RemoveRegEx == null)
            {
                errors.Add("No regular expression for removing parts from case number defined.");
            }

            if (ConfigManager.ReplaceCaseNumber)
            {
                List<List<string>> valTBR = ConfigManager.ValuesToBeReplaced;
                List<string> valTR = ConfigManager.ValuesToReplace;
                if (valTBR.Count > 0)
                {
                    // Valid when each group has a replacement or only the last one lacks it. Three
                    // groups with two values is accepted, and the last group is then replaced by
                    // an empty string.
                    if (valTR.Count != valTBR.Count && valTR.Count != (valTBR.Count -1))
                    {
                        errors.Add("For all values to be replaced have to a value to replace defined. Only for the last no one have to be defined.");
                    }
                }
                else
                {
                    Logger.Instance.WriteMessage("No values to be replaced defined.");
                }
            }

            return errors;
        }

        public static string Replace(string caseNumber)
        {
            // Regex removal takes precedence, so when both options are on, the replacement lists
            // are ignored.
            if (ConfigManager.RemoveByRegex)
            {
                caseNumber = RemoveByRegex(caseNumber);
            }
            else if (ConfigManager.ReplaceCaseNumber)
            {
                caseNumber = ReplaceParts(caseNumber);
            }

            // Applied every time, even when neither option is on, so characters such as / never
            // reach the result.
            caseNumber = RemoveStrings(caseNumber, Path.GetInvalidFileNameChars());

            return caseNumber;
        }

        private static string RemoveByRegex(string caseNumber)
        {
            Regex regex = new Regex(ConfigManager.RemoveRegEx);
            Match match = regex.Match(caseNumber);
            string newCaseNumber = "";
            if (match.Success)
            {
                // Concatenates groups 1 to n and skips group 0, the whole match: the pattern
                // (\d+)-(\d+) on 12-34 gives 1234. A group that did not take part adds nothing.
                for (int i = 1; i < match.Groups.Count; i++)
                {
                    newCaseNumber += match.Groups[i].ToString();
                }
            }

            // No match, or groups that are all empty, leave the case number unchanged.
            return (!string.IsNullOrEmpty(newCaseNumber)) ? newCaseNumber : caseNumber;
        }

        private static string RemoveStrings(string caseNumber, char[] signsToReplace)
        {
            foreach (char sign in signsToReplace)
            {
                caseNumber = caseNumber.Replace(sign.ToString(), "");
            }

            return caseNumber;
        }

        private static string ReplaceParts(string caseNumber)
        {
            List<List<string>> valTBR = ConfigManager.ValuesToBeReplaced;
            List<string> valTR = ConfigManager.ValuesToReplace;

            if (valTBR.Count != 0)
            {
                if (valTBR.Count > valTR.Count)
                {
                    // Pads the missing last replacement with an empty string. This changes the
                    // cached ValuesToReplace list, so later calls find the counts equal.
                    valTR.Add("");
                }

                for (int i = 0; i < valTBR.Count ; i++)
                {
                    // Groups apply in order, each working on the result of the previous ones.
                    // Example: groups [-, /] and [X] with values [.] turn 12-34/X into 12.34/X,
                    // then 12.34.X, and finally 12.34. once X is replaced by the padded empty
                    // string.
                    foreach (string valTBRPart in valTBR[i])
                    {
                        caseNumber = caseNumber.Replace(valTBRPart, valTR[i]);
                    }
                }
            }

            return caseNumber;
        }
    }
}
