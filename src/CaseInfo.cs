/*
 * Holds a list of case numbers that starts empty rather than null.
 */
using System.Collections.Generic;

namespace BriraRa.CaseLauncher
{
    public class CaseInfo
    {
        public List<string> CaseNumbers { get; set; }

        public CaseInfo()
        {
            CaseNumbers = new List<string>();
        }
    }
}
