/*
 * Builds output strings from a token stream, one method for each construct. Each method checks a
 * fixed sequence of token codes with Expect, collects values through ReadValue, and joins those
 * values with StringTable entries into its out parameter. Several methods test
 * Session.CurrentToken to take an optional or alternative branch, calling Advance on the matched
 * token before they go on. Token codes, array sizes and array slots come from Constants.Value, so
 * the accepted grammar and the output layout both depend on those lookups. All methods share
 * Session, so the order of their Expect and ReadValue calls is the sequence they accept.
 */
namespace App.Archive {
  public partial class ReportBuilder
  {
    /// <summary>
    /// Reads two values, each after an expected token. An optional token pair may follow, which
    /// replaces the third piece (entry 28152 by default) with entry 28223. The result is entry
    /// 28300, the two values and that piece, with entry 13254 between each and entry 9786 at the
    /// end.
    /// </summary>
    private void BuildSectionWithFlag(out string result)
    {
      string text;
      string text2;
      string text3 = StringTable.Get(28152);
      Expect(Constants.Value(11691));
      Expect(Constants.Value(11695));
      ReadValue(out text);
      Expect(Constants.Value(11699));
      ReadValue(out text2);
      // The override applies only when the current token matches this code; otherwise text3 keeps
      // its default.
      if (Session.CurrentToken == Constants.Value(11703))
      {
        Advance();
        Expect(Constants.Value(11707));
        text3 = StringTable.Get(28223);
      }
      Expect(Constants.Value(11711));
      // The array size and every slot index come from Constants.Value. string.Concat joins slots
      // in index order, not in assignment order. A size smaller than any index throws
      // IndexOutOfRangeException.
      string[] array = new string[Constants.Value(11715)];
      array[Constants.Value(11719)] = StringTable.Get(28300);
      array[Constants.Value(11723)] = text;
      array[Constants.Value(11727)] = StringTable.Get(13254);
      array[Constants.Value(11731)] = text2;
      array[Constants.Value(11735)] = StringTable.Get(13254);
      array[Constants.Value(11739)] = text3;
      array[Constants.Value(11743)] = StringTable.Get(9786);
      result = string.Concat(array);
    }
    /// <summary>
    /// Accepts one expected token, plus one more pair when the current token matches a second code.
    /// The result is entry 28313 on both paths.
    /// </summary>
    private void BuildPlainSection(out string result)
    {
      Expect(Constants.Value(11747));
      if (Session.CurrentToken == Constants.Value(11751))
      {
        Advance();
        Expect(Constants.Value(11755));
      }
      result = StringTable.Get(28313);
    }
    private void BuildPrefixedValue(out string result)
    {
      Expect(Constants.Value(11759));
      Expect(Constants.Value(11763));
      string text;
      ReadValue(out text);
      Expect(Constants.Value(11767));
      // The single value is framed by entries 28340 and 9786.
      result = StringTable.Get(28340) + text + StringTable.Get(9786);
    }
    /// <summary>
    /// Reads two values and joins them with entry 13254 between entries 28363 and 9786, like
    /// BuildSectionWithFlag without its optional part.
    /// </summary>
    private void BuildValuePair(out string result)
    {
      Expect(Constants.Value(11771));
      Expect(Constants.Value(11775));
      string text;
      ReadValue(out text);
      Expect(Constants.Value(11779));
      string text2;
      ReadValue(out text2);
      Expect(Constants.Value(11783));
      string[] array = new string[Constants.Value(11787)];
      array[Constants.Value(11791)] = StringTable.Get(28363);
      array[Constants.Value(11795)] = text;
      array[Constants.Value(11799)] = StringTable.Get(13254);
      array[Constants.Value(11803)] = text2;
      array[Constants.Value(11807)] = StringTable.Get(9786);
      result = string.Concat(array);
    }
    /// <summary>
    /// Reads three values, then an optional token that selects a suffix. The result lists the three
    /// values and the suffix, separated by entry 13254 and closed with entry 26100.
    /// </summary>
    private void BuildTypedBlock(out string result)
    {
      string text;
      string text2;
      // This default suffix is kept when no optional token follows the third value.
      string suffix = StringTable.Get(28378);
      Expect(Constants.Value(11811));
      Expect(Constants.Value(11815));
      ReadValue(out text);
      Expect(Constants.Value(11819));
      ReadValue(out text2);
      Expect(Constants.Value(11823));
      string text3;
      ReadValue(out text3);
      if (Session.CurrentToken == Constants.Value(11827))
      {
        Advance();
        // After the optional token, one of four codes must follow, each mapped to its own suffix
        // entry. Any other token goes to ReportError, and the suffix is not changed here.
        if (Session.CurrentToken == Constants.Value(11831))
        {
          Advance();
          suffix = StringTable.Get(28435);
        }
        else if (Session.CurrentToken == Constants.Value(11835))
        {
          Advance();
          suffix = StringTable.Get(28486);
        }
        else if (Session.CurrentToken == Constants.Value(11839))
        {
          Advance();
          suffix = StringTable.Get(28537);
        }
        else if (Session.CurrentToken == Constants.Value(11843))
        {
          Advance();
          suffix = StringTable.Get(28588);
        }
        else
        {
          ReportError(Constants.Value(11847));
        }
      }
      Expect(Constants.Value(11851));
      string[] array = new string[Constants.Value(11855)];
      array[Constants.Value(11859)] = StringTable.Get(28637);
      array[Constants.Value(11863)] = text;
      array[Constants.Value(11867)] = StringTable.Get(13254);
      array[Constants.Value(11871)] = text2;
      array[Constants.Value(11875)] = StringTable.Get(13254);
      array[Constants.Value(11879)] = text3;
      array[Constants.Value(11883)] = StringTable.Get(13254);
      array[Constants.Value(11887)] = suffix;
      array[Constants.Value(11891)] = StringTable.Get(26100);
      result = string.Concat(array);
    }
    private void BuildSingleValue(out string result)
    {
      Expect(Constants.Value(11895));
      Expect(Constants.Value(11899));
      string text;
      ReadValue(out text);
      Expect(Constants.Value(11903));
      // The value is framed by entries 28668 and 26100.
      result = StringTable.Get(28668) + text + StringTable.Get(26100);
    }
    /// <summary>
    /// Reads six required values, each after its own expected token, then an optional seventh. All
    /// seven are joined with entry 13254 between entries 28707 and 26100.
    /// </summary>
    private void BuildLongRecord(out string result)
    {
      string text;
      string text2;
      string text3;
      string text4;
      string text5;
      string text6;
      // This default stands for the seventh value when the optional token is absent; only the
      // branch below replaces it.
      string text7 = StringTable.Get(25702);
      Expect(Constants.Value(11907));
      Expect(Constants.Value(11911));
      ReadValue(out text);
      Expect(Constants.Value(11915));
      ReadValue(out text2);
      Expect(Constants.Value(11919));
      ReadValue(out text3);
      Expect(Constants.Value(11923));
      ReadValue(out text4);
      Expect(Constants.Value(11927));
      ReadValue(out text5);
      Expect(Constants.Value(11931));
      ReadValue(out text6);
      if (Session.CurrentToken == Constants.Value(11935))
      {
        Advance();
        ReadValue(out text7);
      }
      Expect(Constants.Value(11939));
      string[] array = new string[Constants.Value(11943)];
      array[Constants.Value(11947)] = StringTable.Get(28707);
      array[Constants.Value(11951)] = text;
      array[Constants.Value(11955)] = StringTable.Get(13254);
      array[Constants.Value(11959)] = text2;
      array[Constants.Value(11963)] = StringTable.Get(13254);
      array[Constants.Value(11967)] = text3;
      array[Constants.Value(11971)] = StringTable.Get(13254);
      array[Constants.Value(11975)] = text4;
      array[Constants.Value(11979)] = StringTable.Get(13254);
      array[Constants.Value(11983)] = text5;
      array[Constants.Value(11987)] = StringTable.Get(13254);
      array[Constants.Value(11991)] = text6;
      array[Constants.Value(11995)] = StringTable.Get(13254);
      array[Constants.Value(11999)] = text7;
      array[Constants.Value(12003)] = StringTable.Get(26100);
      result = string.Concat(array);
    }
    /// <summary>
    /// BuildWrappedValue, BuildWrappedAlt and BuildWrappedB each expect different token codes but
    /// frame their value with the same entries, 28728 and 26100, so their outputs share one format.
    /// </summary>
    private void BuildWrappedValue(out string result)
    {
      Expect(Constants.Value(12007));
      Expect(Constants.Value(12011));
      string text;
      ReadValue(out text);
      Expect(Constants.Value(12015));
      result = StringTable.Get(28728) + text + StringTable.Get(26100);
    }
    /// <summary>
    /// Same output shape as BuildWrappedValue; only the accepted token codes differ.
    /// </summary>
    private void BuildWrappedAlt(out string result)
    {
      Expect(Constants.Value(12019));
      Expect(Constants.Value(12023));
      string text;
      ReadValue(out text);
      Expect(Constants.Value(12027));
      result = StringTable.Get(28728) + text + StringTable.Get(26100);
    }
    private void BuildWrappedB(out string result)
    {
      Expect(Constants.Value(12031));
      Expect(Constants.Value(12035));
      string text;
      ReadValue(out text);
      Expect(Constants.Value(12039));
      result = StringTable.Get(28728) + text + StringTable.Get(26100);
    }
    /// <summary>
    /// Maps one of four token codes, read between two expected tokens and a closing one, to a
    /// matching StringTable entry.
    /// </summary>
    private void SelectKeyword(out string result)
    {
      // Stays empty when no code matches and ReportError returns; the closing Expect still runs in
      // that case.
      result = "";
      Expect(Constants.Value(12043));
      Expect(Constants.Value(12047));
      if (Session.CurrentToken == Constants.Value(12051))
      {
        Advance();
        result = StringTable.Get(28747);
      }
      else if (Session.CurrentToken == Constants.Value(12055))
      {
        Advance();
        result = StringTable.Get(28824);
      }
      else if (Session.CurrentToken == Constants.Value(12059))
      {
        Advance();
        result = StringTable.Get(28901);
      }
      else if (Session.CurrentToken == Constants.Value(12063))
      {
        Advance();
        result = StringTable.Get(28980);
      }
      else
      {
        ReportError(Constants.Value(12067));
      }
      Expect(Constants.Value(12071));
    }
    /// <summary>
    /// Same token shape as BuildPlainSection, but yields entry 29055.
    /// </summary>
    private void BuildOptionalEnd(out string result)
    {
      result = "";
      Expect(Constants.Value(12075));
      if (Session.CurrentToken == Constants.Value(12079))
      {
        Advance();
        Expect(Constants.Value(12083));
      }
      result = StringTable.Get(29055);
    }
    private void BuildTaggedValue(out string result)
    {
      Expect(Constants.Value(12087));
      Expect(Constants.Value(12091));
      string text;
      ReadValue(out text);
      Expect(Constants.Value(12095));
      // The value is framed by entries 29108 and 9786.
      result = StringTable.Get(29108) + text + StringTable.Get(9786);
    }
    /// <summary>
    /// Chooses between two forms. When IsNext reports code 12099, BuildAlternative produces the
    /// whole result. Otherwise a matching current token is stepped past, and ReadValue fills the
    /// result before a closing expected token.
    /// </summary>
    private void BuildChoice(out string result)
    {
      result = "";
      if (IsNext(Constants.Value(12099)))
      {
        BuildAlternative(out result);
        return;
      }
      if (Session.CurrentToken == Constants.Value(12103))
      {
        Advance();
        ReadValue(out result);
        Expect(Constants.Value(12107));
        return;
      }
      // Neither form matched, so result keeps the value set at the top of the method.
      ReportError(Constants.Value(12111));
    }
  }
}
