/*
 * Helpers compare and trim Japanese words by their hiragana endings, with characters from ぁ to ん
 * counting as hiragana. TrimTrailingKana cuts a word down to its stem before trailing hiragana.
 * MatchesKanaChars treats two words as equal when they differ only in hiragana after the first
 * character, as long as a stop ending appears in both words or in neither.
 */
using System;
using Torbetix;
namespace Parsing {
	class KanaHelper {
		internal const char HiraganaStart = 'ぁ';
		internal const char HiraganaEnd = 'ん';

		static internal bool IsBooleanWord(string word) {
			switch (word) {
			case "オン":
			case "オフ":
			case "×":
			case "○":
			case "◯":
			case "偽":
			case "真":
				return true;
			default:
				return false;
			}
		}

		private static bool ContainsStopWord(string word) {
			return word.EndsWith("ない") || word.EndsWith("にする") || word.EndsWith("である") || word.EndsWith("できる") || word.EndsWith("たもの");
		}

		static internal string TrimTrailingKana(string init) {
			int length = init.Length;
			if (length == 0) return "";

			// Words ending in a stop ending are returned whole, while a trailing する, させる or かどうか
			// is cut off and the rest returned, so 実行する gives 実行.
			if (ContainsStopWord(init)) return init;

			if (init.EndsWith("る")) {
				if (init.EndsWith("する")) {
					return DropLast(init, 2);
				} else if (init.EndsWith("させる")) {
					return DropLast(init, 3);
				}
			} else {
				if (init.EndsWith("かどうか")) {
					return DropLast(init, 4);
				}
			}

			// at ends on the last character that is not hiragana or that belongs to a leading
			// hiragana run, so 書き込む gives 書き込 and an all-hiragana word is kept whole.
			int at = length;
			bool okurigana = false;
			for (int i = 0; i < length; i++) {
				var c = init[i];
				if (c >= 'ぁ' && c <= 'ん') {
					if (i == 0) {
						okurigana = true;
					} else if (!okurigana) {
						continue;
					}
				} else {
					okurigana = false;
				}
				at = i;
			}
			return init.Substring(0, at + 1);
		}

		static internal string DropLast(string str, int length) {
			return str.Substring(0, str.Length - length);
		}

		public static bool MatchesKana(string lhs, string rhs) {
			if (lhs == null) return false;

			return MatchesKanaChars(lhs.ToCharArray(), rhs);
		}

		public static bool MatchesKanaChars(char[] lhs, string rhs) {
			int length1 = lhs.Length;
			int length2 = rhs.Length;
			if (length1 == 0 || length2 == 0) return false;
			bool result = length1 == length2;

			int i = 0;
			// When either word starts with hiragana, any differing character fails the match.
			bool horona = ('ぁ' <= lhs[0] && lhs[0] <= 'ん') || (('ぁ' <= rhs[0] && rhs[0] <= 'ん'));
			for (; i < length1 && i < length2; ++i) {
				var c = rhs[i];

				if (lhs[i] != c) {
					if (horona) {
						result = false;
						break;
					} else {
						if (i == 0 || !('ぁ' <= lhs[i] && lhs[i] <= 'ん' && 'ぁ' <= c && c <= 'ん')) {
							var l = NamingComparer.ToNarrowUpper(lhs[i]);
							var r = NamingComparer.ToNarrowUpper(c);

							if (l != r) {
								result = false;
								break;
							}
						}
					}
				}
			}
			// Words of different lengths match when the longer one's extra tail is all hiragana,
			// so 書込 and 書込み match.
			if (!result && !horona) {
				if (i >= length1 || i >= length2) {
					result = true;
					for (;;) {
						if (i < length1) {
							if ('ぁ' <= lhs[i] && lhs[i] <= 'ん') {
							} else {
								result = false;
								break;
							}
						} else if (i < length2) {
							var c = rhs[i];
							if ('ぁ' <= c && c <= 'ん') {
							} else {
								result = false;
								break;
							}
						} else break;
						++i;
					}
				}
			}
			if (result) {
				var c1 = ContainsStopWord(new string(lhs));
				var c2 = ContainsStopWord(rhs);
				if (c1 || c2) result = c1 && c2;
			}
			return result;
		}
	}
}
