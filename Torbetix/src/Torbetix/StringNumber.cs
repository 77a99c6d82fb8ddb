/*
 * Checks and converts numeric strings that may use ASCII or full-width digits, minus signs and
 * decimal points. Each To method calls its Try counterpart and returns whatever result that left,
 * ignoring the success flag. The Try methods treat a null string as a successful zero.
 */
using System;
namespace Torbetix {
	public class StringNumber {
		private const string minusSigns = "-－";
		private const string decimals = ".．";
		private const string commas = ",，";
		#region 数値判定
		/// <summary>
		/// 文字列が数値かどうかを判定する。
		/// </summary>
		/// <param name="text">判定する文字列。</param>
		/// <returns>数値かどうか。</returns>
		public static bool IsNumeric(string text) {
			if (string.IsNullOrEmpty(text)) return false;
			var length = text.Length;
			if (length == 0) return false;

			bool result = true;
			bool offset = false;
			int i = 0;
			// A minus is skipped only when no point follows it, so "-.5" is rejected. A single
			// point is allowed anywhere but first or last, so "-1.5" passes and "1." fails.
			if (length > 1 && minusSigns.IndexOf(text[0]) > -1 && decimals.IndexOf(text[1]) == -1) i++;
			while (i < length) {
				var c = text[i];
				if ('0' <= c && c <= '9' || 65296 <= c && c <= 65305) {
				} else if (!offset && i > 0 && i + 1 != length && decimals.IndexOf(c) > -1) {
					offset = true;
				} else {
					result = false;
					break;
				}
				++i;
			}

			return result;
		}
		#endregion
		#region 数値変換
		/// <summary>
		/// 文字列を 64bit 整数に変換する。
		/// </summary>
		/// <param name="text">変換する文字列。</param>
		/// <returns>変換した値。</returns>
		public static long ToLong(string text) {
			long result;
			TryToLong(text, out result);
			return result;
		}

		/// <summary>
		/// 文字列を 64bit 整数に変換する。
		/// </summary>
		/// <param name="text">変換する文字列。</param>
		/// <param name="result">結果を格納する変数。</param>
		/// <returns>変換できたか。</returns>
		public static bool TryToLong(string text, out long result) {
			result = 0;
			if (text == null) return true;
			var length = text.Length;
			bool zui = false;
			bool success = true;

			// Parsing stops with success at a point that is neither first nor last, dropping the
			// fraction, so "12.9" gives 12. Any other character fails but keeps the digits read so
			// far, so "12a" gives 12 and false.
			for (int i = 0; i < length; i++) {
				char c = text[i];
				if (65296 <= c && c <= 65305) {
					result *= 10;
					result += c - 65296;
				} else if ('0' <= c && c <= '9') {
					result *= 10;
					result += c - 0x30;
				} else {
					// A leading minus sign is recorded and parsing continues with the digits.
					if (i == 0 && minusSigns.IndexOf(c) > -1) {
						zui = true;
						continue;
					} else if (i > 0 && i + 1 != length && decimals.IndexOf(text[i]) > -1) {
						break;
					}
					success = false;
					break;
				}
			}
			if (zui) result *= -1;
			return success;
		}

		/// <summary>
		/// 文字列を 32bit 整数に変換する。
		/// </summary>
		/// <param name="text">変換する文字列。</param>
		/// <returns>変換した値。</returns>
		public static int ToInt(string text) {
			int result;
			TryToInt(text, out result);
			return result;
		}

		/// <summary>
		/// 文字列を 32bit 整数に変換する。
		/// </summary>
		/// <param name="text">変換する文字列。</param>
		/// <param name="result">結果を格納する変数。</param>
		/// <returns>変換できたか。</returns>
		public static bool TryToInt(string text, out int result) {
			result = 0;
			if (text == null) return true;

			int length = text.Length;
			if (length == 0) return true;

			bool zui = false;
			bool success = true;
			int n0 = 0;
			if (minusSigns.IndexOf(text[0]) > -1) {
				zui = true;
				++n0;
			}
			for (int i = n0; i < length; ++i) {
				char c = text[i];
				if (65296 <= c && c <= 65305) {
					// A result above 214748364 fails before the multiply, and a sum that comes out
					// negative fails too. "2147483648" reaches 2147483640 + 8, which fails, so the
					// method returns false and 0.
					if (result > int.MaxValue / 10) { success = false; break; }
					result *= 10;
					result += c - 65296;
				} else if ('0' <= c && c <= '9') {
					if (result > int.MaxValue / 10) { success = false; break; }
					result *= 10;
					result += c - 0x30;
				} else {
					// A non-digit ends parsing and counts as success only if a nonzero value was
					// read, so "12px" gives 12 while "px" and "0px" fail.
					if (result == 0) success = false;
					break;
				}
				if (result < 0) {
					success = false;
					break;
				}
			}

			if (zui) result *= -1;
			// A failed parse always reports 0 here, unlike TryToLong.
			if (!success) result = 0;
			return success;
		}

		/// <summary>
		/// 文字列を 64bit 数値に変換する。
		/// </summary>
		/// <param name="text">変換する文字列。</param>
		/// <returns>返還した値。</returns>
		public static double ToDouble(string text) {
			double result;
			TryToDouble(text, out result);
			return result;
		}

		/// <summary>
		/// 文字列を 64bit 数値に変換する。
		/// </summary>
		/// <param name="text">変換する文字列。</param>
		/// <param name="result">結果を格納する変数。</param>
		/// <returns>変換できたか。</returns>
		public static bool TryToDouble(string text, out double result) {
			result = 0.0;
			if (text == null) return true;

			int length = text.Length;
			bool integer = true;
			bool zui = false;
			double div = 1.0;
			int places = 0;
			bool success = true;

			for (int i = 0; i < length; ++i) {
				char c = text[i];
				if (65296 <= c && c <= 65305) {
					if (integer) {
						result *= 10;
					} else {
						// The place value is rounded to 15 digits at each step, and places counts
						// fractional digits; "1.25" ends with places at 2 and is rounded to 1.25.
						div = Math.Round(div * 0.1, 15);
						++places;
					}
					result += (c - 65296) * div;
				} else if ('0' <= c && c <= '9') {
					if (integer) {
						result *= 10;
					} else {
						div = Math.Round(div * 0.1, 15);
						++places;
					}
					result += (c - 0x30) * div;
				} else {
					// The minus is accepted only at index 0 and a point only after it, so ".5"
					// fails.
					if (i == 0 && minusSigns.IndexOf(c) > -1) {
						zui = true;
					} else if (i != 0 && decimals.IndexOf(c) > -1) {
						integer = false;
					} else {
						success = false;
						break;
					}
				}
			}
			if (zui) result *= -1;
			// Math.Round accepts at most 15 fractional digits, hence the cap.
			if (places > 15) places = 15;
			result = Math.Round(result, places);
			return success;
		}

		public static bool TryToDecimal(string text, out decimal result) {
			result = 0M;
			if (text == null) return true;

			int length = text.Length;
			bool integer = true;
			bool zui = false;
			decimal div = 1M;
			bool success = true;

			for (int i = 0; i < length; ++i) {
				char c = text[i];
				if (65296 <= c && c <= 65305) {
					if (integer) {
						result *= 10;
					} else {
						// 0.1M is exact in decimal, so unlike TryToDouble no rounding step is
						// applied.
						div *= 0.1M;
					}
					result += (c - 65296) * div;
				} else if ('0' <= c && c <= '9') {
					if (integer) {
						result *= 10;
					} else {
						div *= 0.1M;
					}
					result += (c - 0x30) * div;
				} else {
					if (i == 0 && minusSigns.IndexOf(c) > -1) {
						zui = true;
					} else if (i != 0 && decimals.IndexOf(c) > -1) {
						integer = false;
					} else {
						success = false;
						break;
					}
				}
			}
			if (zui) result *= -1M;
			return success;
		}
		#endregion
	}
}
