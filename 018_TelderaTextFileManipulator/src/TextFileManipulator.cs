/*
 * Rewrites a text file in place according to a command-line switch: either comma-separated pattern
 * replacement, inserting script tags before the closing overlay line, or dropping lines that begin
 * with those same script tags. Main streams the file into a sibling temp file through one of the
 * three private methods, then swaps the temp file in. Any exception is printed to standard error
 * and yields exit code 1; success yields 0.
 */
namespace Teldera.TextFileManipulator
{
	using System;
	using System.IO;

	public static class TextFileManipulator
	{
		const string REPLACE_PATTERN_SWITCH = "-replacePattern";
		const string INCLUDE_SCRIPT_SWITCH = "-includeScript";
		const string REMOVE_SCRIPT_SWITCH = "-removeScript";

		const string XUL_END_LINE = "</overlay>";
		/// <summary>
		/// Shared by IncludeScript and RemoveScript, so lines written by one are exactly the lines
		/// the other matches, indentation included.
		/// </summary>
		const string SCRIPT_FORMAT = "    <script type=\"application/x-javascript\" src=\"{0}\" />";

		// Teldera.TextFileManipulator.exe overlay.xul -replacePattern {EXT_id},{EXT_name},{EXT_description},{EXT_version},{EXT_author},{EXT_moreInfo} MyExtension,MyExt,My Extension,1.0.0,MyName,http://www.example.com/extension
		// Teldera.TextFileManipulator.exe overlay.xul -includeScript common/mod.js,ff/mod.js
		// Teldera.TextFileManipulator.exe overlay.xul -removeScript common/mod.js,ff/mod.js
		public static int Main(string[] args)
		{
			try
			{
				Stream source = new BufferedStream(new FileStream(args[0], FileMode.Open, FileAccess.Read));
				// The result goes to a temp file beside the original, so the original stays whole
				// until the swap below.
				string tempFilePath = args[0] + ".temp";
				Stream target = new BufferedStream(new FileStream(tempFilePath, FileMode.Create, FileAccess.Write));

				// An unknown switch throws, so the file is left unchanged.
				if (args[1] == REPLACE_PATTERN_SWITCH)
				{
					ReplacePattern(source, target, args[2], args[3]);
				}
				else if (args[1] == INCLUDE_SCRIPT_SWITCH)
				{
					IncludeScript(source, target, args[2]);
				}
				else if (args[1] == REMOVE_SCRIPT_SWITCH)
				{
					RemoveScript(source, target, args[2]);
				}
				else
				{
					throw new ArgumentException("Unknown switch " + args[1]);
				}

				// Closing target flushes the BufferedStream into the temp file; both handles must
				// be released before Delete and Move.
				source.Close();
				target.Close();

				File.Delete(args[0]);
				File.Move(tempFilePath, args[0]);
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex.ToString());
				return 1;
			}
			return 0;
		}

		private static void ReplacePattern(Stream source, Stream target, string pattern, string replacement)
		{
			string[] patterns = pattern.Split(',');
			string[] replacements = replacement.Split(',');

			string text = new StreamReader(source).ReadToEnd();

			// Pairs match by index, so extra items in the longer list are ignored.
			for (int i = 0; i < patterns.Length && i < replacements.Length; i++)
			{
				// Replacements run in sequence, so a later pattern also matches text inserted by
				// an earlier replacement.
				text = text.Replace(patterns[i], replacements[i]);
			}

			StreamWriter writer = new StreamWriter(target);
			writer.Write(text);
			writer.Flush();
		}

		private static void IncludeScript(Stream source, Stream target, string scriptPaths)
		{
			StreamReader reader = new StreamReader(source);
			StreamWriter writer = new StreamWriter(target);

			while (!reader.EndOfStream)
			{
				string line = reader.ReadLine();
				// The match is against the whole line, so an indented closing tag gets no scripts
				// inserted.
				if (line == XUL_END_LINE)
				{
					foreach (string scriptPath in scriptPaths.Split(','))
					{
						writer.WriteLine(string.Format(SCRIPT_FORMAT, scriptPath));
					}
				}
				// Each line is rewritten with WriteLine, so line endings become the writer's
				// newline.
				writer.WriteLine(line);
			}
			writer.Flush();
		}

		private static void RemoveScript(Stream source, Stream target, string scriptPaths)
		{
			StreamReader reader = new StreamReader(source);
			StreamWriter writer = new StreamWriter(target);
			string[] paths = scriptPaths.Split(',');
			for (int i = 0; i < paths.Length; i++)
			{
				paths[i] = string.Format(SCRIPT_FORMAT, paths[i]);
			}

			while (!reader.EndOfStream)
			{
				string line = reader.ReadLine();
				bool removeLine = false;
				foreach (string script in paths)
				{
					// This is a prefix match, so a matching tag line is dropped even if it has
					// trailing text.
					if (line.StartsWith(script))
					{
						removeLine = true;
						break;
					}
				}
				if (!removeLine)
				{
					writer.WriteLine(line);
				}
			}
			writer.Flush();
		}
	}
}
