/*
 * Holds script option fields that round-trip through XML. ToXml writes the whole object, and the
 * string constructor reads a full copy back but keeps only the field group that the copy's Level
 * selects. Other fields keep their defaults, and any parse failure is swallowed, leaving Level
 * Unset and an empty Title.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace App.Archive
{
	public class ScriptOptions
	{
		#region [Inner types]

		/// <summary>
		/// Each value except Custom picks one field group in the string constructor; Custom copies
		/// nothing but Level.
		/// </summary>
		public enum OptionLevel
		{
			Unset,
			Standard,

			Extended,
			Compact,
			Verbose,
			Custom,
		}

		#endregion  // [Inner types]

		public PelleTec.Logic.Script.MessageStyle MessageDisplayStyle;

		///<summary>text</summary>
		public string SyntaxErrorText;

		public int SyntaxErrorLine;

		public int SyntaxErrorColumn;

		public PelleTec.Logic.Script.ScriptExtractToShowSyntaxError SyntaxErrorExtract;

		public string FileName;

		public string FolderName;

		public string FilePath;

		public int FileCount;

		public long FirstSize;

		public long SecondSize;

		public long TotalSize = 0;

		public int RetryCount;

		public bool IsEnabled = false;

		///<summary>Selects which fields are taken over when deserializing.</summary>
		public OptionLevel Level = OptionLevel.Unset;

		public string Title = "";

		///<summary>
		/// Constructor
		///</summary>
		public ScriptOptions()
		{
		}

		///<summary>
		/// Constructor
		///</summary>
		///<param name="data"></param>
		public ScriptOptions(string data)
		{
			// These are set first so that a failed parse still leaves Unset and an empty Title.
			Level = OptionLevel.Unset;
			Title = "";

			try
			{
				XmlSerializer ser = new XmlSerializer(typeof(ScriptOptions));
				StringReader sr = new StringReader(data);
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are prohibited and no resolver is set, so external entities are not fetched
				// while reading.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				ScriptOptions tmp = ser.Deserialize(XmlReader.Create(sr, settings)) as ScriptOptions;

				// Level is copied before the switch, so it holds even when no group is copied, as
				// with Custom.
				Level = tmp.Level;

				switch (tmp.Level)
				{
					// For example, input with Level Unset and FileCount 3 yields FileCount 0.
					case OptionLevel.Unset:
						Title = tmp.Title;
						MessageDisplayStyle = tmp.MessageDisplayStyle;
						break;
					case OptionLevel.Standard:
						SyntaxErrorText = tmp.SyntaxErrorText;
						SyntaxErrorLine = tmp.SyntaxErrorLine;
						SyntaxErrorColumn = tmp.SyntaxErrorColumn;
						SyntaxErrorExtract = tmp.SyntaxErrorExtract;
						break;
					case OptionLevel.Extended:
						FileName = tmp.FileName;
						FolderName = tmp.FolderName;
						FilePath = tmp.FilePath;
						FileCount = tmp.FileCount;
						break;
					case OptionLevel.Compact:
						FirstSize = tmp.FirstSize;
						SecondSize = tmp.SecondSize;
						TotalSize = tmp.TotalSize;
						break;
					case OptionLevel.Verbose:
						RetryCount = tmp.RetryCount;
						IsEnabled = tmp.IsEnabled;
						break;
				}
			}
			catch {
			}
		}

		///<summary>
		/// Converts this object into an XML string for serialization purposes.
		///</summary>
		public string ToXml()
		{
			XmlSerializer ser = new XmlSerializer(typeof(ScriptOptions));
			StringWriter sw = new StringWriter();
			// Every public field is written regardless of Level, so reading the result back keeps
			// only the group that Level selects.
			ser.Serialize(sw, this);
			return sw.ToString();
		}
	}
}
