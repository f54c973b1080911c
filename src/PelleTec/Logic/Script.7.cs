/*
 * Handles the script's connection and transfer setting commands, such as clearing exclusion lists,
 * transfer type, passive mode, the SETSPEED and SETDIFF values and upload mode, plus a helper that
 * classifies return-code strings. Each command logs what it is about to do through ShowMessage,
 * checks that ftpClient is of a supported concrete type, forwards the value to that client or
 * stores it in shared script state, and returns ScriptController.CODE_SUCCESS. Only SetType
 * catches exceptions and turns them into a result string. The other commands throw
 * PelleTecCommandException to their caller.
 */
using App.Archive;
using System;
using System.Text.RegularExpressions;

namespace PelleTec.Logic
{
	public abstract partial class Script
	{
		#region CONTEXT

		/// <summary>
		/// Empties the upload and download exclusion lists together, so later -upload and -download
		/// commands run with no exclusions; success is returned unconditionally.
		/// </summary>
		protected string ClearExclusion()
		{
			ShowMessage("-CLEAR EXCLUDE: clears lists of files for EXCLUDE param in -upload and -download", MessageStyle.Info);
			exclusionList.ClearUpload();
			exclusionList.ClearDownload();

			return ScriptController.CODE_SUCCESS;
		}

		/// <summary>
		/// Logs the requested type, then rejects SftpStorage clients and EBCDIC before dispatching
		/// on the client's exact runtime type. Every exception, including the ones thrown here, is
		/// caught and converted by ExceptionHandler into the returned string instead of
		/// propagating.
		/// </summary>
		protected string SetType(FTPTransferType param)
		{
			try
			{
				// Log the input we're trying to set
				switch (param)
				{
					case FTPTransferType.ASCII:
						ShowMessage("-TYPE: switching to ASCII", Script.MessageStyle.Info);
						break;
					case FTPTransferType.BINARY:
						ShowMessage("-TYPE: switching to BINARY", Script.MessageStyle.Info);
						break;
					case FTPTransferType.EBCDIC:
						ShowMessage("-TYPE: switching to EBCDIC", Script.MessageStyle.Info);
						break;
				}

				// The SftpStorage test runs before the EBCDIC test, so an SftpStorage client
				// asking for EBCDIC gets the not-supported code rather than command-failed.
				if (ftpClient.GetType() == typeof(SftpStorage))
				{
					throw new PelleTecCommandException()
					{
						error_message = "SMTP connection detected. Connection already secured by SSL.",
						error_code = ScriptController.CODEEXCEPTION_COMMAND_NOT_SUPPORTED
					};
				}

				if (param == FTPTransferType.EBCDIC)
				{
					throw new PelleTecCommandException()
					{
						error_message = "-TYPE does not support EBCDIC transfer type. Disabling will revert to ASCII.",
						error_code = ScriptController.CODEEXCEPTION_COMMAND_FAILED
					};
				}

				#region FTP

				// GetType() equality matches only the exact class, so a subclass of either FTP
				// client falls through to the unknown-connection error. At this point the value
				// can only be ASCII or BINARY, and each maps to the matching enum of that client.
				if (ftpClient.GetType() == typeof(FtpTransferClient))
				{
					if (param == FTPTransferType.BINARY)
					{
						ShowMessage("-TYPE: setting transfer type to '0' (BINARY), code: (1)", Script.MessageStyle.Info);
						((FtpTransferClient)ftpClient).SetTransferType(FtpTransferClient.TransferKind.Binary);
					}

					if (param == FTPTransferType.ASCII)
					{
						ShowMessage("-TYPE: setting transfer type to '1' (ASCII), code: (0)", Script.MessageStyle.Info);
						((FtpTransferClient)ftpClient).SetTransferType(FtpTransferClient.TransferKind.Ascii);
					}
				}

				#endregion

				#region FTP STORAGE

				else if (ftpClient.GetType() == typeof(FtpStorageProvider))
				{
					if (param == FTPTransferType.BINARY)
					{
						ShowMessage("-TYPE: setting transfer type to '0' (BINARY), code: (1)", Script.MessageStyle.Info);
						((FtpStorageProvider)ftpClient).SetTransferType(FtpStorageProvider.TransferFormat.Binary);
					}
					if (param == FTPTransferType.ASCII)
					{
						ShowMessage("-TYPE: setting transfer type to '1' (ASCII), code: (0)", Script.MessageStyle.Info);
						((FtpStorageProvider)ftpClient).SetTransferType(FtpStorageProvider.TransferFormat.Ascii);
					}
				}

				#endregion

				else
				{
					throw new PelleTecCommandException()
					{
						error_message = "No known connection type. Connection type must be selected.",
						error_code = ScriptController.CODEEXCEPTION_UNKNOWN_CONNECTION
					};
				}

				return ScriptController.CODE_SUCCESS;
			}
			catch (Exception e)
			{
				return ExceptionHandler(e, command_name_originating_the_exception: "Generic Exception setting transfer type: ");
			}
		}

		/// <summary>
		/// Unlike SetType, this method has no catch, so the command-failed exception for
		/// unsupported clients reaches the caller directly.
		/// </summary>
		protected string SetPassive(bool is_passive_enabled)
		{
			if (is_passive_enabled)
				ShowMessage("-PASSIVE (ENABLED): attempting to activate passive mode", MessageStyle.Info);
			else
				ShowMessage("-PASSIVE (DISABLED): attempting to disable passive mode", MessageStyle.Info);

			// The exact-type test means only these two concrete classes pass; any other client,
			// including a subclass, throws before any mode is changed.
			if ((ftpClient.GetType() != typeof(FtpTransferClient)) && (ftpClient.GetType() != typeof(FtpStorageProvider)))
				throw new PelleTecCommandException()
				{
					error_message = "Method only valid for Standard FTP and Secure-FTP (FTP mode only).",
					error_code = ScriptController.CODEEXCEPTION_COMMAND_FAILED
				};

			if (is_passive_enabled)
				ShowMessage("-PASSIVE: entering passive mode", MessageStyle.Info);
			else
				ShowMessage("-PASSIVE: disabling passive mode", MessageStyle.Info);

			if (ftpClient.GetType() == typeof(FtpTransferClient))
				((FtpTransferClient)ftpClient).SetPassiveMode(is_passive_enabled);

			if (ftpClient.GetType() == typeof(FtpStorageProvider))
				((FtpStorageProvider)ftpClient).SetPassiveMode(is_passive_enabled);


			return ScriptController.CODE_SUCCESS;
		}

		protected string SetSpeed(string param)
		{
			ShowMessage("-SETSPEED:, setting data transferred in sleep to '" + param + "' bytes (default is 131072)", MessageStyle.Info);

			int _transfer_speed;
			// TryParse fails on non-numeric or out-of-range text such as "abc" or "3000000000",
			// which throws to the caller. Negative text such as "-5" parses and is passed on
			// unchanged.
			if (!Int32.TryParse(param, out _transfer_speed))
			{
				throw new PelleTecCommandException
				{
					error_message = "Failure passing string argument to script command, -SETSPEED expects numeric parameter (bytes).",
					error_code = ScriptController.CODEEXCEPTION_COMMAND_FAILED
				};
			}

			ShowMessage("-SETSPEED, bytes between sleeps set to '" + _transfer_speed.ToString() + "'", MessageStyle.Info);
			// The parsed number is handed to the client's SetRetryCount.
			ftpClient.SetRetryCount(_transfer_speed);

			return ScriptController.CODE_SUCCESS;
		}

		protected string SetClockDiff(string seconds)
		{
			ShowMessage("-SETDIFF, script execution speed discrepencies. Setting threshold setting to '" + seconds + "' seconds.", MessageStyle.Info);

			int sec;
			// Uses the same parsing rule as SETSPEED: non-numeric or overflowing text throws, and
			// zero or negative values are accepted and stored.
			if (!Int32.TryParse(seconds, out sec))
			{
				throw new PelleTecCommandException()
				{
					error_message = "Failure passing string argument to script command, -SETDIFF expects numeric parameter (seconds).",
					error_code = ScriptController.CODEEXCEPTION_COMMAND_FAILED
				};
			}

			ShowMessage("SETDIFF, parsed seconds to '" + sec.ToString() + "' seconds, which will hold script execution while remote clock syncs", MessageStyle.Info);
			clockDiffSeconds = sec;
			// Storing a clock difference also switches autoOverwrite on. Nothing in this method
			// switches it back off.
			autoOverwrite = true;

			return ScriptController.CODE_SUCCESS;
		}

		protected string SetUploadMode(UploadMode mode)
		{
			if (mode == UploadMode.REGULAR)
				ShowMessage("Script mode selected: files matching local extension ONLY", MessageStyle.Info);
			else
				ShowMessage("Script mode selected: FORCE files matching local extension ONLY - DELETES local files", MessageStyle.Info);
			throw new PelleTecCommandException()
			{ error_message = "Not implemented.", error_code = ScriptController.CODEEXCEPTION_NOT_IMPLEMENTED };
		}

		#endregion

		#region RETURN_CODE_MGMT

		/// <summary>
		/// For a code containing a space, the result depends only on the second character. For
		/// example, "5 x" is true because index 1 is a space, "50 1" is false because index 1 is
		/// '0', and a lone " " is true.
		/// </summary>
		private bool IsWildcardPattern(string code)
		{
			if (code.Contains(" "))
			{
				if (code.Length > 1)
					return code[1] == ' ';

				return ((code.Length == 1) ? true : false);
			}

			// Codes without a space are judged by the regular expression stored under string-table
			// entry 10582.
			return Regex.IsMatch(code, StringTable.GetString(10582));
		}

		#endregion
	}
}
