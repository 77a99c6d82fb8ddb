/*
 * Static helpers for reading text files with encoding detection, for path arithmetic and for
 * listing files and folders, optionally recursively. OpenText reads the whole file into bytes,
 * then either decodes with the given encoding or lets DetectEncoding choose one from byte patterns
 * before GetEncodingString decodes. The listing methods split an input path into a folder and
 * ';'-separated wildcard patterns, then fill a shared List through the Internal helpers, which
 * fall back to MatchWildcard when several patterns are given. FileFolderListResult.NameOnly yields
 * names relative to the starting folder; other styles yield full paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Torbetix;

public class FileUtils
{
	private static Encoding jisEncoding = Encoding.GetEncoding("iso-2022-jp");

	public static string YenSuffix(string path)
	{
		// Either separator counts as already present, but only the primary one is appended; on
		// Windows "C:\dir" becomes "C:\dir\".
		if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
			path = $"{path}{Path.DirectorySeparatorChar}";
		}
		return path;
	}

	public static string GetExecutablePath()
	{
		string[] commandLineArgs = Environment.GetCommandLineArgs();
		if (commandLineArgs.Length != 0) {
			return commandLineArgs[0];
		}
		return "";
	}

	public static bool IsAbsolutePath(string path)
	{
		if (string.IsNullOrEmpty(path)) {
			return false;
		}
		// Accepts only a drive form such as "C:\x" or a path starting with two backslashes; "C:"
		// alone or "C:/x" return false.
		return (path.Length > 2 && path.Substring(1, 2) == ":\\") || path.StartsWith("\\\\");
	}

	public static string OpenText(string fullPath)
	{
		return OpenText(fullPath, (Encoding)null);
	}

	public static string OpenText(string fullPath, Encoding textEncoding)
	{
		if (textEncoding == null) {
			return OpenText(fullPath, out textEncoding);
		}
		byte[] array;
		using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read)) {
			array = new byte[fileStream.Length];
			fileStream.Read(array, 0, array.Length);
		}
		return GetEncodingString(textEncoding, array);
	}

	public static string OpenText(string fullPath, out Encoding textEncoding)
	{
		byte[] array;
		using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read)) {
			array = new byte[fileStream.Length];
			fileStream.Read(array, 0, array.Length);
		}
		// Detection returns null for data that looks binary, and then no text is returned either.
		textEncoding = DetectEncoding(array);
		return textEncoding == null ? null : GetEncodingString(textEncoding, array);
	}

	public static string GetEncodingString(Encoding textEncoding, byte[] data)
	{
		string result;
		if (textEncoding.WebName == "UTF-8" && data.Length > 2 && data[0] == 239 && data[1] == 187 && data[2] == 191) {
			result = textEncoding.GetString(data, 3, data.Length - 3);
		}
		else {
			result = textEncoding.GetString(data, 0, data.Length);
		}
		return result;
	}

	public static byte[] ToBytes(Stream stream)
	{
		MemoryStream memoryStream = new MemoryStream();
		byte[] array = new byte[1024];
		int num;
		// Reads from the stream's current position in 1024-byte chunks until Read returns 0.
		while ((num = stream.Read(array, 0, array.Length)) > 0) {
			memoryStream.Write(array, 0, num);
		}
		return memoryStream.ToArray();
	}

	/// <summary>
	/// Decides in stages: UTF-8 byte order mark (the bytes 239,187,191), control bytes, JIS escape
	/// sequences, then scores for Shift_JIS, EUC-JP and UTF-8 byte patterns.
	/// </summary>
	public static Encoding DetectEncoding(byte[] bytes)
	{
		int num = bytes.Length;
		int num2 = 0;
		int num3 = 0;
		int num4 = 0;
		int num5 = 0;
		int num6 = 0;
		if (bytes.Length > 2 && bytes[0] == 239 && bytes[1] == 187 && bytes[2] == 191) {
			return new UTF8Encoding(true);
		}
		for (int i = 0; i < num; i++) {
			// Bytes up to 6, 127 and 255 count as binary; a zero that is neither first nor last
			// and follows a byte up to 127 also counts toward UTF-16.
			if (bytes[i] <= 6 || bytes[i] == 127 || bytes[i] == 255) {
				num2++;
				if (num - 1 > i && bytes[i] == 0 && i > 0 && bytes[i - 1] <= 127) {
					num3++;
				}
			}
		}
		// Any such byte ends detection: with a qualifying zero the data is taken as little-endian
		// UTF-16 (Encoding.Unicode), otherwise null means no text encoding.
		if (num2 > 0) {
			if (num3 > 0) {
				return System.Text.Encoding.Unicode;
			}
			return null;
		}
		for (int j = 0; j < num - 1; j++) {
			byte b = bytes[j];
			byte b2 = bytes[j + 1];
			// Byte 27 is the escape character; the checks below match ISO-2022-JP character-set
			// switches, while an escape followed by a byte of 128 or more gives ASCII.
			if (b == 27) {
				if (b2 >= 128) {
					return System.Text.Encoding.GetEncoding("ASCII");
				}
				if (num - 2 > j && b2 == 36 && bytes[j + 2] == 64) {
					return jisEncoding;
				}
				if (num - 2 > j && b2 == 36 && bytes[j + 2] == 66) {
					return jisEncoding;
				}
				if (num - 5 > j && b2 == 38 && bytes[j + 2] == 64 && bytes[j + 3] == 27 && bytes[j + 4] == 36 && bytes[j + 5] == 66) {
					return jisEncoding;
				}
				if (num - 3 > j && b2 == 36 && bytes[j + 2] == 40 && bytes[j + 3] == 68) {
					return jisEncoding;
				}
				if (num - 2 > j && b2 == 40 && (bytes[j + 2] == 66 || bytes[j + 2] == 74)) {
					return jisEncoding;
				}
				if (num - 2 > j && b2 == 40 && bytes[j + 2] == 73) {
					return jisEncoding;
				}
			}
		}
		for (int k = 0; k < num - 1; k++) {
			byte b3 = bytes[k];
			byte b4 = bytes[k + 1];
			// A Shift_JIS lead byte (129–159 or 224–252) followed by a trail byte in 64–126 or
			// 128–252 adds 2 and skips the pair.
			if (((b3 >= 129 && b3 <= 159) || (b3 >= 224 && b3 <= 252)) && ((b4 >= 64 && b4 <= 126) || (b4 >= 128 && b4 <= 252))) {
				num5 += 2;
				k++;
			}
		}
		for (int l = 0; l < num - 1; l++) {
			byte b5 = bytes[l];
			byte b6 = bytes[l + 1];
			// Two bytes in 161–254, or 142 followed by 161–223, add 2; a three-byte form starting
			// with 142 adds 3.
			if ((b5 >= 161 && b5 <= 254 && b6 >= 161 && b6 <= 254) || (b5 == 142 && b6 >= 161 && b6 <= 223)) {
				num6 += 2;
				l++;
			}
			else if (num - 2 > l && b5 == 142 && b6 >= 161 && b6 <= 254 && bytes[l + 2] >= 161 && bytes[l + 2] <= 254) {
				num6 += 3;
				l += 2;
			}
		}
		for (int m = 0; m < num - 1; m++) {
			byte b7 = bytes[m];
			byte b8 = bytes[m + 1];
			// A 192–223 lead with one continuation byte (128–191) adds 2; a 224–239 lead with two
			// continuations adds 3.
			if (b7 >= 192 && b7 <= 223 && b8 >= 128 && b8 <= 191) {
				num4 += 2;
				m++;
			}
			else if (num - 2 > m && b7 >= 224 && b7 <= 239 && b8 >= 128 && b8 <= 191 && bytes[m + 2] >= 128 && bytes[m + 2] <= 191) {
				num4 += 3;
				m += 2;
			}
		}
		// Only a strictly highest score wins; ties and all-zero scores give UTF-8. Example: bytes
		// 227,129,130 score UTF-8 3, Shift_JIS 2 (227,129 as a pair) and EUC-JP 0, so UTF-8 is
		// returned.
		if (num6 > num5 && num6 > num4) {
			return System.Text.Encoding.GetEncoding("EUC-JP");
		}
		if (num5 > num6 && num5 > num4) {
			return System.Text.Encoding.GetEncoding("shift_jis");
		}
		if (num4 > num6) {
			return System.Text.Encoding.UTF8;
		}
		return System.Text.Encoding.UTF8;
	}

	public static Encoding GetEncoding(string encodeName)
	{
		if (encodeName == null) {
			// A null name defaults to Shift_JIS.
			return System.Text.Encoding.GetEncoding("shift_jis");
		}
		// Matching is case-insensitive; "utf8" gives Encoding.UTF8, whose preamble is a byte order
		// mark, while "utf8n" gives a UTF8Encoding that emits none.
		switch (encodeName.ToLower()) {
		case "utf8":
		case "utf-8":
			return System.Text.Encoding.UTF8;
		case "utf8n":
		case "utf-8n":
			return new UTF8Encoding(false);
		case "utf7":
		case "utf-7":
			return System.Text.Encoding.GetEncoding("UTF7");
		case "unicode":
			return System.Text.Encoding.Unicode;
		case "シフトjis":
		case "shift_jis":
		case "shiftjis":
			return System.Text.Encoding.GetEncoding("shift_jis");
		case "euc":
			return System.Text.Encoding.GetEncoding("EUC-JP");
		case "jis":
			return System.Text.Encoding.GetEncoding("iso-2022-jp");
		default:
			// Other names go to Encoding.GetEncoding, and any failure there becomes a general
			// Exception carrying the name.
			try {
				return System.Text.Encoding.GetEncoding(encodeName);
			}
			catch {
				throw new Exception($"対応していないエンコードです。\n{encodeName}");
			}
		}
	}

	/// <summary>
	/// Returns fileName relative to basePath: both are compared lowercased with '/' turned into the
	/// separator, the longest shared prefix that ends at a separator in fileName is found, and one
	/// "..\" is prepended for each separator left in basePath after it.
	/// </summary>
	public static string GetAbsolutePath(string basePath, string fileName)
	{
		if (string.IsNullOrEmpty(fileName)) {
			return fileName;
		}
		char directorySeparatorChar = Path.DirectorySeparatorChar;
		string text = YenSuffix(basePath.Replace('/', directorySeparatorChar).ToLower());
		string text2 = fileName.Replace('/', directorySeparatorChar).ToLower();
		string text3 = "";
		// Example with '\' as separator: "C:\a\b" and "C:\a\c\x.txt" share "c:\a\", the remainder
		// "c\x.txt" is taken from the original fileName, and one separator follows the prefix in
		// "c:\a\b\", giving "..\c\x.txt".
		int num = ((text2.Length < text.Length) ? text2.Length : text.Length);
		while (num != 0) {
			if (num >= text2.Length || text2[num] != directorySeparatorChar || !(text.Substring(0, num) == text2.Substring(0, num))) {
				num--;
				continue;
			}
			num++;
			text3 = fileName.Substring(num);
			break;
		}
		if (num != 0) {
			int num2 = 0;
			int num3 = 0;
			for (int i = num; i < text.Length; i++) {
				if (directorySeparatorChar == text[i]) {
					num2++;
				}
			}
			if (num2 > num3) {
				StringBuilder stringBuilder = new StringBuilder();
				for (int k = 0; k < num2 - num3; k++) {
					stringBuilder.Append($"..{directorySeparatorChar}");
				}
				text3 = stringBuilder.Append(text3).ToString();
			}
		}
		else {
			// With nothing shared, num reached 0 and fileName is kept apart from the
			// leading-separator trim below.
			text3 = fileName;
		}
		if (text3.Length > 0 && text3[0] == Path.DirectorySeparatorChar) {
			text3 = text3.Substring(1);
		}
		return text3;
	}

	public static string[] GetFileList(string path, FileFolderListResult style)
	{
		if (path.Length == 0) {
			return new string[0];
		}
		string path2;
		string[] array;
		// A '*' or '?' in the last segment makes that segment the patterns and the rest the
		// folder; a bare "*.txt" gives an empty folder, which InternalGetFileList replaces with
		// the current directory.
		if (DetectWildcard(Path.GetFileName(path))) {
			path2 = OnlyDirectory(path);
			string text = Path.GetFileName(path);
			if (text.Length == 0) {
				array = new string[1] { "*.*" };
			}
			else {
				array = text.Split(';');
			}
		}
		else {
			path2 = ((!path.EndsWith(Path.DirectorySeparatorChar.ToString())) ? $"{path}{Path.DirectorySeparatorChar}" : path);
			array = new string[1] { "*.*" };
		}
		List<string> list = new List<string>();
		InternalGetFileList(list, path2, array, style, null);
		return list.ToArray();
	}

	private static bool DetectWildcard(string text)
	{
		for (int i = 0; i < text.Length; i++) {
			if ("*?".IndexOf(text[i]) != -1) {
				return true;
			}
		}
		return false;
	}

	private static bool InternalGetFileList(List<string> files, string path, string[] patterns, FileFolderListResult style, string baseName)
	{
		if (baseName == null) {
			baseName = string.Empty;
		}
		if (path.Length == 0) {
			path = YenSuffix(Directory.GetCurrentDirectory());
		}
		// NameOnly adds baseName plus the file name, and the recursive listing grows baseName with
		// subfolder names; other styles add baseName plus the full path.
		bool flag = FileFolderListResult.NameOnly == style;
		DirectoryInfo directoryInfo = new DirectoryInfo(path);
		FileInfo[] files2;
		// A single pattern is passed to GetFiles; several are matched one by one with
		// MatchWildcard against the file name.
		if (patterns.Length == 1) {
			files2 = directoryInfo.GetFiles(patterns[0]);
		}
		else {
			files2 = directoryInfo.GetFiles();
		}
		for (int i = 0; i < files2.Length; i++) {
			FileInfo fileInfo = files2[i];
			bool flag2 = false;
			if (patterns.Length > 1) {
				for (int j = 0; j < patterns.Length; j++) {
					if (MatchWildcard(fileInfo.Name, patterns[j])) {
						flag2 = true;
						break;
					}
				}
			}
			else {
				flag2 = true;
			}
			if (flag2) {
				if (flag) {
					files.Add(baseName + fileInfo.Name);
				}
				else {
					files.Add(baseName + fileInfo.FullName);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Case-insensitive match where '*' stands for any run of characters, including none, and '?'
	/// for exactly one; the pattern is trimmed first.
	/// </summary>
	public static bool MatchWildcard(string input, string pattern)
	{
		input = input.ToLower();
		pattern = pattern.Trim().ToLower();
		int length = input.Length;
		int length2 = pattern.Length;
		// The two arrays are a stack of (input index, pattern index) states; array3 marks states
		// already pushed, so each state enters at most once and the stack cannot outgrow the
		// arrays.
		int[] array = new int[(length + 1) * (length2 + 1)];
		int[] array2 = new int[array.Length];
		int num = -1;
		bool[,] array3 = new bool[length + 1, length2 + 1];
		int num2 = 0;
		int num3 = 0;
		// Matches the literal text before the first '*'; a state is pushed only if the pattern is
		// used up or a '*' was reached.
		while (num2 < length && num3 < length2) {
			char c = pattern[num3];
			if (c == '*' || (input[num2] != c && c != '?')) {
				break;
			}
			num2++;
			num3++;
		}
		if (num3 == length2 || pattern[num3] == '*') {
			array3[num2, num3] = true;
			array[++num] = num2;
			array2[num] = num3;
		}
		bool result = false;
		while (num >= 0 && !result) {
			num2 = array[num];
			num3 = array2[num--];
			if (num2 == length && num3 == length2) {
				result = true;
				continue;
			}
			// For a '*' at num3, tries each input position as the end of the star's run and
			// matches the literal text after it up to the next '*'; a trailing star jumps straight
			// to the end of input.
			for (int i = num2; i <= length; i++) {
				int j = i;
				int k = num3 + 1;
				if (k == length2) {
					j = length;
				}
				while (j < length && k < length2) {
					char c2 = pattern[k];
					if (c2 == '*' || (input[j] != c2 && c2 != '?')) {
						break;
					}
					j++;
					k++;
				}
				// Example: "abc.txt" against "*.txt" starts at (0,0); at i=3 ".txt" matches and
				// reaches (7,5), the end of both, which pops as a match.
				if (((k == length2 && j == length) || (k < length2 && pattern[k] == '*')) && !array3[j, k]) {
					array3[j, k] = true;
					array[++num] = j;
					array2[num] = k;
				}
			}
		}
		return result;
	}

	public static string[] GetFileListAll(string path, FileFolderListResult style)
	{
		if (path.Length == 0) {
			return new string[0];
		}
		string path2;
		string[] array;
		// Same split as GetFileList, but the patterns are then applied at every folder level.
		if (DetectWildcard(Path.GetFileName(path))) {
			path2 = OnlyDirectory(path);
			string text = OnlyFileName(path);
			if (text.Length == 0) {
				array = new string[1] { "*.*" };
			}
			else {
				array = text.Split(';');
			}
		}
		else {
			path2 = ((!path.EndsWith(Path.DirectorySeparatorChar.ToString())) ? $"{path}{Path.DirectorySeparatorChar}" : path);
			array = new string[1] { "*.*" };
		}
		List<string> list = new List<string>();
		InternalGetFileListAll(list, path2, array, style, null);
		return list.ToArray();
	}

	private static void InternalGetFileListAll(List<string> files, string path, string[] patterns, FileFolderListResult style, string baseName)
	{
		// Any exception stops work in this folder and below, keeping entries already added.
		try {
			InternalGetFileList(files, path, patterns, style, baseName);
			// Subfolders come from GetDirectoryList with the path alone, so recursion visits all
			// of them, not only those matching the file patterns.
			string[] directoryList = GetDirectoryList(path, style);
			if (FileFolderListResult.NameOnly == style) {
				string[] array = directoryList;
				foreach (string text in array) {
					// NameOnly entries are bare names, so the child path is built from path and
					// name, and baseName grows so results stay relative to the start.
					InternalGetFileListAll(files, $"{path}{text}{Path.DirectorySeparatorChar}", patterns, style, $"{baseName}{text}{Path.DirectorySeparatorChar}");
				}
				return;
			}
			string[] array2 = directoryList;
			foreach (string path2 in array2) {
				// Full-path entries already end with a separator and serve directly as the child
				// path.
				InternalGetFileListAll(files, path2, patterns, style, baseName);
			}
		}
		catch {
		}
	}

	public static string[] GetDirectoryList(string path, FileFolderListResult style)
	{
		if (path.Length == 0) {
			return new string[0];
		}
		string path2;
		string[] array;
		// A path that is not an existing folder is split into its parent folder and ';'-separated
		// name patterns.
		if (!Directory.Exists(path)) {
			path2 = OnlyDirectory(path);
			string text = Path.GetFileName(path);
			if (text.Length == 0) {
				array = new string[1] { "*.*" };
			}
			else {
				array = text.Split(';');
			}
		}
		else {
			path2 = path;
			array = new string[1] { "*.*" };
		}
		List<string> list = new List<string>();
		InternalGetDirectoryList(list, path2, array, style, null);
		return list.ToArray();
	}

	private static void InternalGetDirectoryList(List<string> folders, string path, string[] patterns, FileFolderListResult style, string baseName)
	{
		if (baseName == null) {
			baseName = string.Empty;
		}
		bool flag = FileFolderListResult.NameOnly == style;
		DirectoryInfo directoryInfo2 = new DirectoryInfo(path);
		DirectoryInfo[] directories;
		try {
			if (patterns.Length == 1) {
				directories = directoryInfo2.GetDirectories(patterns[0]);
			}
			else {
				directories = directoryInfo2.GetDirectories();
			}
		}
		catch (UnauthorizedAccessException) {
			// An unreadable folder yields no entries instead of an exception.
			return;
		}
		for (int i = 0; i < directories.Length; i++) {
			DirectoryInfo directoryInfo = directories[i];
			// Reparse points such as junctions and symbolic links are skipped, so the recursive
			// listings do not follow them.
			if ((directoryInfo.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint) {
				bool flag2 = false;
				if (patterns.Length > 1) {
					for (int j = 0; j < patterns.Length; j++) {
						if (MatchWildcard(directoryInfo.Name, patterns[j])) {
							flag2 = true;
							break;
						}
					}
				}
				else {
					flag2 = true;
				}
				if (flag2) {
					if (flag) {
						folders.Add(baseName + directoryInfo.Name);
					}
					else {
						// The trailing separator lets recursive callers use the entry directly as
						// a folder path.
						folders.Add($"{directoryInfo.FullName}{Path.DirectorySeparatorChar}");
					}
				}
			}
		}
	}

	public static string[] GetDirectoryListAll(string path, FileFolderListResult style)
	{
		if (path.Length == 0) {
			return new string[0];
		}
		string path2;
		string text;
		if (!Directory.Exists(path)) {
			path2 = OnlyDirectory(path);
			text = Path.GetFileName(path);
			if (text.Length == 0) {
				text = "*.*";
			}
		}
		else {
			path2 = path;
			text = "*.*";
		}
		List<string> list = new List<string>();
		GetDriectoryListAlsoChild(list, path2, text, style);
		return list.ToArray();
	}

	/// <summary>
	/// Recurses through every level; the pattern is passed down, each level lists the subfolders
	/// matching it and recurses through all subfolders listed by GetDirectoryList with the path alone.
	/// </summary>
	private static void GetDriectoryListAlsoChild(List<string> folders, string path, string pattern, FileFolderListResult style, string baseName = null)
	{
		if (baseName == null) {
			baseName = string.Empty;
		}
		// No catch here: unreadable folders are skipped inside InternalGetDirectoryList, but other
		// exceptions propagate to the caller.
		string[] directoryList = GetDirectoryList(path, style);
		List<string> matched = new List<string>();
		InternalGetDirectoryList(matched, path, pattern.Split(';'), style, null);
		folders.Capacity += matched.Count;
		string[] array = matched.ToArray();
		foreach (string item in array) {
			// In full-path mode the recursion passes no baseName, so it stays empty and entries
			// are plain full paths.
			folders.Add($"{baseName}{item}");
		}
		if (FileFolderListResult.NameOnly == style) {
			string[] array2 = directoryList;
			foreach (string text in array2) {
				GetDriectoryListAlsoChild(folders, $"{path}{text}{Path.DirectorySeparatorChar}", pattern, style, $"{baseName}{text}{Path.DirectorySeparatorChar}");
			}
			return;
		}
		string[] array3 = directoryList;
		foreach (string path2 in array3) {
			GetDriectoryListAlsoChild(folders, path2, pattern, style);
		}
	}

	public static int IndexOfSpace(string path)
	{
		bool flag = false;
		int result = -1;
		// Finds the first space outside double quotes, each '"' toggling the quoted state; for "a
		// b" c, quotes included, the result is 5, and -1 when there is none.
		for (int i = 0; i < path.Length && result == -1; i++) {
			switch (path[i]) {
			case '"':
				flag = !flag;
				break;
			case ' ':
				if (!flag) {
					result = i;
				}
				break;
			}
		}
		return result;
	}

	public static string OnlyDirectory(string fullPath)
	{
		return Path.GetDirectoryName(fullPath);
	}

	public static string OnlyFileName(string fullPath)
	{
		return Path.GetFileName(fullPath);
	}
}
