/*
 * Wraps a comparer and negates each result, so sorting with it reverses the order; Instance wraps
 * Comparer<T0>.Default.
 */
using System.Collections.Generic;
namespace Parsing {
	/// <summary>
	/// 比較対象の順序を逆順にする比較クラス。
	/// </summary>
	class ReverseComparer<T0> : IComparer<T0> {
		IComparer<T0> _comparer;

		internal ReverseComparer(IComparer<T0> comparer_) {
			_comparer = comparer_;
		}

		static internal ReverseComparer<T0> Instance = new ReverseComparer<T0>(Comparer<T0>.Default);

		#region IComparer<T0> メンバ

		public int Compare(T0 x, T0 y) {
			return _comparer.Compare(x, y) * -1;
		}

		#endregion
	}
}
