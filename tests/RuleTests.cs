/*
 * Tests the case number rules. CaseNumberChecker checks by regex only when enabled, and Replacer's
 * remove regex keeps only its groups and takes precedence over replacing. Grouped replacement uses
 * "/" escapes and needs a value for each group but the last, and CheckConfiguration reports
 * incomplete settings.
 */
using Xunit;

namespace BriraRa.CaseLauncher.Tests
{
    public class RuleTests
    {
        [Fact]
        public void CaseNumberIsCheckedByRegexOnlyWhenSet()
        {
            // "A12" matches, while "A12x" fails on its trailing letter.
            Setup.Configure("CheckCaseNumber true", "CheckRegEx ^[A-Z]\\d+$");
            Assert.True(CaseNumberChecker.CheckNumber("A12"));
            Assert.False(CaseNumberChecker.CheckNumber("A12x"));
            Assert.Empty(CaseNumberChecker.CheckConfiguration());

            // With CheckCaseNumber off, any number passes even though a regex is set.
            Setup.Configure("CheckRegEx ^[A-Z]\\d+$");
            Assert.True(CaseNumberChecker.CheckNumber("A12x"));

            Setup.Configure("CheckCaseNumber true");
            // Enabling the check without a regex gives one configuration error.
            Assert.Single(CaseNumberChecker.CheckConfiguration());
        }

        [Fact]
        public void RemoveByRegexKeepsTheGroupsAndWinsOverReplacing()
        {
            // "12-34" matches and its groups join to "1234". "12_34" does not match and comes back
            // as is, without the 1 becoming 9, so replacing does not run while RemoveByRegex is
            // on.
            Setup.Configure("RemoveByRegex true", "RemoveRegEx ^(\\d+)-(\\d+)$", "ReplaceCaseNumber true", "ValuesToBeReplaced 1", "ValuesToReplace 9");
            Assert.Equal("1234", Replacer.Replace("12-34"));
            Assert.Equal("12_34", Replacer.Replace("12_34"));
            Assert.Empty(Replacer.CheckConfiguration());

            Setup.Configure("RemoveByRegex true");
            Assert.Single(Replacer.CheckConfiguration());
        }

        [Fact]
        public void ReplaceAppliesGroupsWithEscapesThenRemovesInvalidFileNameCharacters()
        {
            // Groups: [a, b], [c;d], [e,f]; replacements: "X/", "," and "" for the last group.
            Setup.Configure("ReplaceCaseNumber true", "ValuesToBeReplaced a,b;c/;d;e/,f", "ValuesToReplace X//;/,");
            // "a" and "b" become "X/", "c;d" becomes "," and "e,f" becomes empty, which gives
            // "X/-X//-,-". Dropping "/" as an invalid file name character then leaves "X-X-,-".
            Assert.Equal("X-X-,-", Replacer.Replace("a-b/-c;d-e,f"));
            Assert.Empty(Replacer.CheckConfiguration());
        }

        [Fact]
        public void ReplaceNeedsAValueForEachGroupButTheLast()
        {
            // Three groups with one value leave the middle group without a value. Two groups with
            // no values at all also give one error.
            Setup.Configure("ReplaceCaseNumber true", "ValuesToBeReplaced a;b;c", "ValuesToReplace X");
            Assert.Single(Replacer.CheckConfiguration());

            Setup.Configure("ReplaceCaseNumber true", "ValuesToBeReplaced a;b");
            Assert.Single(Replacer.CheckConfiguration());
        }
    }
}
