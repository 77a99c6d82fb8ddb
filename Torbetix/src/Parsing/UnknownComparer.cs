/*
 * Two comparers: one gives each item a random rank the first time it sees it, and the other orders
 * strings by String.CompareTo, ascending or descending.
 */
using System;
using System.Collections.Generic;
namespace Parsing {
	class RandomOrderComparer<T0> : IComparer<T0> {
		/// <summary>
		/// Ranks are kept per instance, so repeated comparisons stay consistent, and two items that
		/// draw the same number compare as equal.
		/// </summary>
		Dictionary<T0, int> combination = new Dictionary<T0, int>();

		private static Random random = new Random();

		internal RandomOrderComparer() { }
		#region IComparer<T0> メンバ

		public int Compare(T0 x, T0 y) {
			int xValue, yValue;
			if (!combination.TryGetValue(x, out xValue)) {
				xValue = random.Next();
				combination.Add(x, xValue);
			}
			if (!combination.TryGetValue(y, out yValue)) {
				yValue = random.Next();
				combination.Add(y, yValue);
			}
			return xValue.CompareTo(yValue);
		}

		#endregion
	}

	class StringOrderComparer : IComparer<string> {
		private bool _ignore;

		private StringOrderComparer(bool ignore) {
			_ignore = ignore;
		}

		public int Compare(string x, string y) {
			var c = x.CompareTo(y);
			if (_ignore) c *= -1;
			return c;
		}

		internal static readonly StringOrderComparer Descending = new StringOrderComparer(true);
		internal static readonly StringOrderComparer Ascending = new StringOrderComparer(false);
	}
}
