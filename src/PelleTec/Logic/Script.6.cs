/*
 * Validates one exclusion path for a script and records it as a local or remote exclusion rule.
 * The path is split by SplitPath into a local mask, a remote mask and a recursive flag. The input
 * is checked, then a message is chosen that describes the rule. The message depends on the
 * recursive flag, on whether the local mask is empty, a wildcard pattern or plain text, and on
 * whether the remote mask holds a path separator. The rule is then stored in the shared
 * exclusionList and echoed back piece by piece.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using PelleTec;
using PelleTec.Logic;
using App.Archive;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Returns a status string rather than throwing. Success yields one string-table entry, and
        /// any exception, including the command exceptions raised here, is turned into a string by
        /// ExceptionHandler.
        /// </summary>
        protected string AddExclusion(PelleTec.Logic.Script.Location location, string path)
        {
            // Every validation failure below throws PelleTecCommandException inside this try, so
            // the catch clause is the only exit path for errors.
            try
            {
                // The Local and non-Local branches run the same steps. They differ in their
                // string-table and message-style keys, in the list method they call, and in the
                // length check that only the Local branch applies.
                if (location == PelleTec.Logic.Script.Location.Local)
                {
                    // The raw path is echoed before any validation, so it still appears when the
                    // checks below reject it.
                    ShowMessage(StringTable.Get(6963) + path + StringTable.Get(1813), (PelleTec.Logic.Script.MessageStyle)Constants.Get(6967), null);
                    // A blank path is rejected before SplitPath runs. Because Trim is applied,
                    // whitespace-only input such as "   " also fails here.
                    if (path.Trim().Length == 0)
                        throw new PelleTecCommandException() { error_message = StringTable.Get(7004), error_code = Constants.Get(6971) };

                    string maskLocal, maskRemote;
                    bool recursive;

                    // SplitPath fills all three out values, and every branch below reads only
                    // those values, never path itself.
                    SplitPath(path, out maskLocal, out maskRemote, out recursive);

                    // The local mask must not contain a path separator. Only the remote mask may
                    // carry directory parts.
                    if (HasPathSeparator(maskLocal))
                        throw new PelleTecCommandException() { error_message = StringTable.Get(7073), error_code = Constants.Get(6975) };

                    // A local mask longer than the configured threshold must be a rooted path.
                    // Otherwise the error message is built from the offending mask itself. This
                    // check runs only after the separator check has passed.
                    if (maskLocal.Length > Constants.Get(6979))
                    {
                        if (!Path.IsPathRooted(maskLocal))
                            throw new PelleTecCommandException() { error_message = maskLocal + StringTable.Get(7233), error_code = Constants.Get(6983) };
                    }

                    // The two outer branches differ only in their opening and closing string-table
                    // entries. The inner three-way test is the same in both: empty local mask,
                    // wildcard local mask, or plain local mask.
                    if (recursive)
                    {
                        // With an empty local mask, the message names only the remote mask.
                        if (maskLocal.Length == 0)
                        {
                            // The message prefix depends on whether the remote mask contains a
                            // separator. The same test picks the prefix in each of the six
                            // sub-cases.
                            if (HasPathSeparator(maskRemote))
                                ShowMessage(StringTable.Get(7585) + maskRemote + StringTable.Get(7664), (PelleTec.Logic.Script.MessageStyle)Constants.Get(6987), null);
                            else
                                ShowMessage(StringTable.Get(7751) + maskRemote + StringTable.Get(7664), (PelleTec.Logic.Script.MessageStyle)Constants.Get(6991), null);
                        }
                        else if (IsWildcardPattern(maskLocal))
                        {
                            // A wildcard local mask uses the joining entry 7812 between the two
                            // masks, while a plain local mask uses a different joining entry.
                            if (HasPathSeparator(maskRemote))
                                ShowMessage(StringTable.Get(7585) + maskRemote + StringTable.Get(7812) + maskLocal + StringTable.Get(7664), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7019), null);
                            else
                                ShowMessage(StringTable.Get(7751) + maskRemote + StringTable.Get(7812) + maskLocal + StringTable.Get(7664), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7047), null);
                        }
                        else if (HasPathSeparator(maskRemote))
                            ShowMessage(StringTable.Get(7585) + maskRemote + StringTable.Get(7821) + maskLocal + StringTable.Get(7664), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7075), null);
                        else
                            ShowMessage(StringTable.Get(7751) + maskRemote + StringTable.Get(7870) + maskLocal + StringTable.Get(7664), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7103), null);
                    }
                    else
                    {
                        // This is the non-recursive counterpart of the block above, with its own
                        // opening and closing entries.
                        if (maskLocal.Length == 0)
                        {
                            if (HasPathSeparator(maskRemote))
                                ShowMessage(StringTable.Get(7917) + maskRemote + StringTable.Get(7988), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7107), null);
                            else
                                ShowMessage(StringTable.Get(8073) + maskRemote + StringTable.Get(7988), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7111), null);
                        }
                        else if (IsWildcardPattern(maskLocal))
                        {
                            if (HasPathSeparator(maskRemote))
                                ShowMessage(StringTable.Get(7917) + maskRemote + StringTable.Get(7812) + maskLocal + StringTable.Get(7988), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7139), null);
                            else
                                ShowMessage(StringTable.Get(8073) + maskRemote + StringTable.Get(7812) + maskLocal + StringTable.Get(7988), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7167), null);
                        }
                        else if (HasPathSeparator(maskRemote))
                            ShowMessage(StringTable.Get(7917) + maskRemote + StringTable.Get(7821) + maskLocal + StringTable.Get(7988), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7195), null);
                        else
                            ShowMessage(StringTable.Get(8073) + maskRemote + StringTable.Get(7821) + maskLocal + StringTable.Get(7988), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7223), null);
                    }
                    // The rule is stored only after every validation has passed, so a rejected
                    // path never reaches exclusionList.
                    exclusionList.AddItemLocal(recursive, maskRemote, maskLocal);

                    // These follow-up messages run after the rule is stored and list its parts.
                    // The same entries 8205, 8236, 8257 and 8270 are reused by the remote branch.
                    ShowMessage(StringTable.Get(8124), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7227), null);
                    // Only one of two fixed messages is shown, chosen by the recursive flag that
                    // SplitPath produced.
                    if (recursive)
                        ShowMessage(StringTable.Get(8205), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7231), null);
                    else
                        ShowMessage(StringTable.Get(8236), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7235), null);
                    // The remote mask and the local mask are each shown on their own line. Either
                    // one may be empty, in which case only the label appears.
                    ShowMessage(StringTable.Get(8257) + maskRemote, (PelleTec.Logic.Script.MessageStyle)Constants.Get(7239), null);
                    ShowMessage(StringTable.Get(8270) + maskLocal, (PelleTec.Logic.Script.MessageStyle)Constants.Get(7243), null);
                }
                else
                {
                    // The remote branch echoes the path with its own leading entry but the same
                    // trailing entry 1813 as the local branch.
                    ShowMessage(StringTable.Get(8283) + path + StringTable.Get(1813), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7247), null);
                    if (path.Trim().Length == 0)
                        throw new PelleTecCommandException() { error_message = StringTable.Get(7004), error_code = Constants.Get(7251) };


                    string maskLocal, maskRemote;
                    bool recursive;

                    // The remote branch splits the path in the same way, and the out values are
                    // scoped to this branch.
                    SplitPath(path, out maskLocal, out maskRemote, out recursive);

                    // The same separator rule holds for the local mask here. No length or
                    // rootedness check follows it in this branch.
                    if (HasPathSeparator(maskLocal))
                        throw new PelleTecCommandException() { error_message = StringTable.Get(7073), error_code = Constants.Get(7255) };

                    // The message selection mirrors the local branch but uses the 8326/8498 and
                    // 8561/8725 prefixes with their matching closing entries.
                    if (recursive)
                    {
                        if (maskLocal.Length == 0)
                        {
                            if (HasPathSeparator(maskRemote))
                                ShowMessage(StringTable.Get(8326) + maskRemote + StringTable.Get(8405), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7259), null);
                            else
                                ShowMessage(StringTable.Get(8498) + maskRemote + StringTable.Get(8405), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7263), null);
                        }
                        else if (IsWildcardPattern(maskLocal))
                        {
                            if (HasPathSeparator(maskRemote))
                                ShowMessage(StringTable.Get(8326) + maskRemote + StringTable.Get(7812) + maskLocal + StringTable.Get(8405), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7291), null);
                            else
                                ShowMessage(StringTable.Get(8498) + maskRemote + StringTable.Get(7812) + maskLocal + StringTable.Get(8405), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7319), null);
                        }
                        else if (HasPathSeparator(maskRemote))
                            ShowMessage(StringTable.Get(8326) + maskRemote + StringTable.Get(7821) + maskLocal + StringTable.Get(8405), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7347), null);
                        else
                            ShowMessage(StringTable.Get(8498) + maskRemote + StringTable.Get(7821) + maskLocal + StringTable.Get(8405), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7375), null);
                    }
                    else
                    {
                        if (maskLocal.Length == 0)
                        {
                            if (HasPathSeparator(maskRemote))
                                ShowMessage(StringTable.Get(8561) + maskRemote + StringTable.Get(8634), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7379), null);
                            else
                                ShowMessage(StringTable.Get(8725) + maskRemote + StringTable.Get(8634), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7383), null);
                        }
                        else if (IsWildcardPattern(maskLocal))
                        {
                            if (HasPathSeparator(maskRemote))
                                ShowMessage(StringTable.Get(8561) + maskRemote + StringTable.Get(7812) + maskLocal + StringTable.Get(8634), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7411), null);
                            else
                                ShowMessage(StringTable.Get(8725) + maskRemote + StringTable.Get(7812) + maskLocal + StringTable.Get(8634), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7439), null);
                        }
                        else if (HasPathSeparator(maskRemote))
                            ShowMessage(StringTable.Get(8561) + maskRemote + StringTable.Get(7821) + maskLocal + StringTable.Get(8634), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7467), null);
                        else
                            ShowMessage(StringTable.Get(8725) + maskRemote + StringTable.Get(7821) + maskLocal + StringTable.Get(8634), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7495), null);
                    }
                    // The rule is stored through AddItemRemote with the same argument order as
                    // AddItemLocal: recursive flag, remote mask, local mask.
                    exclusionList.AddItemRemote(recursive, maskRemote, maskLocal);

                    // Only the heading of the summary differs from the local branch. The recursion
                    // and mask lines reuse the same entries.
                    ShowMessage(StringTable.Get(8778), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7499), null);
                    if (recursive)
                        ShowMessage(StringTable.Get(8205), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7503), null);
                    else
                        ShowMessage(StringTable.Get(8236), (PelleTec.Logic.Script.MessageStyle)Constants.Get(7507), null);
                    ShowMessage(StringTable.Get(8257) + maskRemote, (PelleTec.Logic.Script.MessageStyle)Constants.Get(7511), null);
                    ShowMessage(StringTable.Get(8270) + maskLocal, (PelleTec.Logic.Script.MessageStyle)Constants.Get(7515), null);
                }
                // This return is reached only when neither branch has thrown, so the caller sees
                // the same string for local and remote success.
                return StringTable.Get(1993);
            }
            catch (System.Exception exc) { return ExceptionHandler(exc, StringTable.Get(6938), Constants.Get(7519) != 0); };
        }
    }
}
