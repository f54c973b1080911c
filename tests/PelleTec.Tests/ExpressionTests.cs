/*
 * Calls the expression commands directly, with every operand and result as a string. Numbers are
 * 32-bit integers: text counts as 0 and overflow wraps around. Booleans come out as "TRUE" or
 * "FALSE", and only "true" in any case with spaces around it counts as true. Dates are written as
 * yyyyMMdd#HHmmss#fff; adding or subtracting seconds gives "yyyy-MM-dd HH-mm-ss", subtracting two
 * dates gives seconds, and any other mix gives "INVALID". Match, ChrOf and the text commands
 * return their own codes for edge cases.
 */
using System;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>
    /// Job 12: the expression commands. The class is itself a LauncherScript, so its tests may
    /// call the protected commands the way a translated script does.
    /// </summary>
    public class ExpressionTests : LauncherScript
    {

        [Fact]
        public void ExpressionsGiveTheResultsTheirCommentsSay()
        {
            Assert.Equal("5", Add("2", "3"));
            Assert.Equal("-3", Substract("2", "5"));
            Assert.Equal("-12", Multiply("4", "-3"));
            // Division truncates: 7 / 2 is 3.
            Assert.Equal("3", Divide("7", "2"));
            Assert.Equal("ab", Concatenate("a", "b"));
            Assert.Equal("TRUE", IsMore("3", "2"));
            Assert.Equal("TRUE", IsMoreOrEqual("2", "2"));
            Assert.Equal("TRUE", IsLess("1", "2"));
            Assert.Equal("FALSE", IsLessOrEqual("3", "2"));
            Assert.Equal("TRUE", IsEqual("x", "x"));
            Assert.Equal("TRUE", IsNotEqual("x", "y"));
            // " TRUE " is trimmed and compared without case, so it counts as true.
            Assert.Equal("TRUE", And("true", " TRUE "));
            Assert.Equal("TRUE", Or("false", "true"));
            Assert.Equal("TRUE", Not("false"));
            // 23:59:59 on 31 January plus one second rolls over to 1 February at midnight.
            Assert.Equal("2024-02-01 00-00-00", Add("20240131#235959#000", "1"));
            // Match answers "1" or "0", not "TRUE" or "FALSE".
            Assert.Equal("1", Match("a.txt", "*.txt", MatchIgnoreCaseParameter.CaseSensitive));
            Assert.Equal("A", ChrOf("65"));
            Assert.Equal("ab", Concat("a", "b"));
            Assert.Equal("3", TextLength("abc"));
            // The start is 1-based, so from position 2 with length 3, "abcdef" gives "bcd".
            Assert.Equal("bcd", TextCut("abcdef", "2", "3"));
            Assert.Equal("a %x.y% b", ExpandString("a $(x.y) b"));
            Assert.Equal("2", CountElements("a\nb"));
        }

        [Fact]
        public void IntegerRulesCountTextAsZeroAndWrap()
        {
            Assert.Equal("4", Add("abc", "4"));
            // Int32.MaxValue + 1 wraps around to Int32.MinValue.
            Assert.Equal("-2147483648", Add("2147483647", "1"));
            Assert.Equal("TRUE", IsMore("abc", "-1"));
            // IsEqual compares the text, so "01" and "1" differ.
            Assert.Equal("FALSE", IsEqual("01", "1"));
            Assert.Equal("FALSE", And("1", "true"));
            Assert.Equal("FALSE", Or("yes", ""));
            // Neg puts a "-" in front of the text without parsing it.
            Assert.Equal("--5", Neg("-5"));
        }

        [Fact]
        public void DivisionFailuresGiveInt32MinValue()
        {
            // Division by zero and the overflow of MinValue / -1 both give Int32.MinValue.
            Assert.Equal("-2147483648", Divide("1", "0"));
            Assert.Equal("-2147483648", Divide("-2147483648", "-1"));
        }

        [Fact]
        public void DateArithmeticFollowsTheOrderOfItsOperands()
        {
            string date = "20240131#235959#000";
            Assert.Equal("2024-02-01 00-00-00", Add("1", date));
            // A date with a number added is valid in either order, but two dates cannot be added.
            Assert.Equal("INVALID", Add(date, date));
            Assert.Equal("2024-01-31 23-58-59", Substract(date, "60"));
            // The seconds between two dates: 00:01:30 minus 00:00:00 is 90.
            Assert.Equal("90", Substract("20240101#000130#000", "20240101#000000#000"));
            // Milliseconds are ignored: 00:00:00 minus 01:00:00.999 is exactly -3600.
            Assert.Equal("-3600", Substract("20240101#000000#000", "20240101#010000#999"));
            Assert.Equal("INVALID", Substract("5", date));
            // Unlike plain integer addition, non-numeric text next to a date gives "INVALID", not
            // 0.
            Assert.Equal("INVALID", Add(date, "x"));
            // A date that only has the digit layout parses to DateTime.MinValue.
            Assert.Equal("INVALID", Add("20241399#999999#000", "-1"));
        }

        [Fact]
        public void ComparisonsCompareDatesOnlyWhenBothSidesAreDates()
        {
            string earlier = "20240101#000000#000";
            string later = "20240102#000000#000";
            Assert.Equal("TRUE", IsMore(later, earlier));
            Assert.Equal("FALSE", IsMoreOrEqual(earlier, later));
            Assert.Equal("TRUE", IsLess(earlier, later));
            Assert.Equal("TRUE", IsLessOrEqual(earlier, earlier));
            // Against a number the date counts as 0.
            Assert.Equal("TRUE", IsLess(later, "1"));
        }

        [Fact]
        public void MatchIsAnchoredAndHonoursItsCaseParameter()
        {
            // The pattern must match the whole text, so "*.txt" does not match "a.txt.bak".
            Assert.Equal("0", Match("a.txt.bak", "*.txt", MatchIgnoreCaseParameter.CaseSensitive));
            Assert.Equal("0", Match("A.TXT", "*.txt", MatchIgnoreCaseParameter.CaseSensitive));
            Assert.Equal("1", Match("A.TXT", "*.txt", MatchIgnoreCaseParameter.Yes));
            Assert.Equal("1", Match("ab.c", "a?.c", MatchIgnoreCaseParameter.NotDefined));
            // Only "*" and "?" are wildcards; "." matches a literal dot only.
            Assert.Equal("0", Match("abc", "a.c", MatchIgnoreCaseParameter.NotDefined));
            // A null text returns "3".
            Assert.Equal("3", Match(null, "*", MatchIgnoreCaseParameter.Yes));
        }

        [Fact]
        public void ChrOfTruncatesToSixteenBitsAndReadsTextAsZero()
        {
            // 65601 is 65536 + 65, so the low 16 bits give 65, which is "A".
            Assert.Equal("A", ChrOf("65601"));
            Assert.Equal("\0", ChrOf("abc"));
        }

        [Fact]
        public void TextCommandsEdgesAndErrors()
        {
            Assert.Equal("0", TextLength(""));
            // A null text returns "3", the same as Match does.
            Assert.Equal("3", TextLength(null));
            // An empty length or a length of 0 both cut to the end of the text.
            Assert.Equal("bcdef", TextCut("abcdef", "2", ""));
            Assert.Equal("bcdef", TextCut("abcdef", "2", "0"));
            // Start 0 and length -1 both give the c_CONVERT_FAIL code.
            Assert.Equal(((int)PelleTec.Logic.ErrorCodes.c_CONVERT_FAIL).ToString(), TextCut("abc", "0", ""));
            Assert.Equal(((int)PelleTec.Logic.ErrorCodes.c_CONVERT_FAIL).ToString(), TextCut("abc", "1", "-1"));
            // Asking for 5 characters from position 2 of a three-character text returns "3".
            Assert.Equal("3", TextCut("abc", "2", "5"));
            Assert.Equal("no $(var", ExpandString("no $(var"));
            // The trailing newline adds an element: "a\nb\n" gives 3.
            Assert.Equal("3", CountElements("a\nb\n"));
            Assert.Equal("0", CountElements(" \t "));
        }
    }
}
