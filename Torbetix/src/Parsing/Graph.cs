/*
 * A compressed character trie maps string keys to values and can find the longest stored key at a
 * position in a longer text. Every node keeps its whole key, not just its edge, and a parent files
 * each child under the character that follows the parent's key. Characters are compared through
 * NamingComparer.Default. TrieMap holds the root and forwards each operation to TrieNode, which
 * does the recursive insert, delete and search. Set on a key that already has a value pushes the
 * old node aside and Remove brings it back, so entries under one key behave like a stack;
 * LengthDescComparer orders strings longest first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torbetix;
namespace Parsing {
	/// <summary>
	/// アルファベットの木構造、検索に用いる。
	/// </summary>
	class TrieMap<T0> {
		/// <summary>
		/// 構造の頭。
		/// </summary>
		TrieNode<T0> node;

		/// <summary>
		/// 構造を作成する。
		/// </summary>
		public TrieMap() {
			node = new TrieNode<T0>();
		}

		/// <summary>
		/// Add throws ArgumentException when the key already holds a value, whereas Set stacks a
		/// new node over the old one; both reject an empty key.
		/// </summary>
		public TrieNode<T0> Add(string word, T0 value) {
			if (word.Length < 1) {
				throw new ArgumentException("key");
			}
			return node.Insert(word, 0, value, false);
		}

		public TrieNode<T0> Set(string word, T0 value) {
			if (word.Length < 1) throw new ArgumentException("key");
			return node.Insert(word, 0, value, true);
		}

		public void Remove(string word) {
			node.Delete(word, 0);
		}

		/// <summary>
		/// at is the index in word where matching starts, and on success it is moved to the end of
		/// the longest stored key found there; see FindNode for an example.
		/// </summary>
		internal TrieNode<T0> Find(string word, ref int at) {
			return node.FindNode(word, ref at, null);
		}

		internal TrieNode<T0> FindWithPath(string word, ref int at, List<TrieNode<T0>> path) {
			return node.FindNode(word, ref at, path);
		}

		internal bool ContainsKey(string word) {
			int length = 0;
			TrieNode<T0> n = Find(word, ref length);

			// The found node must span the whole word, so a stored key that is only a prefix of
			// word does not count.
			if (n == null || length != word.Length) return false;
			return n.HasValue;
		}

		internal bool TryGet(string word, out TrieNode<T0> result) {
			int length = 0;
			TrieNode<T0> n = Find(word, ref length);

			if (n == null || length != word.Length || !n.HasValue) {
				result = null;
				return false;
			}
			result = n;
			return n.HasValue;
		}

		internal bool ContainsValue(T0 value) {
			return node.ContainsValue(value);
		}

		internal void Clear() {
			node.ClearChildren();
		}

		/// <summary>
		/// 指定したキーに対応する値を返す。
		/// </summary>
		/// <param name="word">キー。</param>
		/// <returns>値。</returns>
		public T0 this[string word] {
			get {
				// Lookup requires the node's key to equal word exactly, and a missing key yields
				// default(T0) rather than an exception.
				TrieNode<T0> n = node.Lookup(word);

				if (n != null) return n.Value;
				else return default(T0);
			}
		}

		/// <summary>
		/// キーを返す。
		/// </summary>
		public string RootKey {
			get {
				return node.Key;
			}
		}

		public TrieNode<T0> RootNode {
			get {
				return node;
			}
		}

		/// <summary>
		/// 設定項目のリストを返す。
		/// </summary>
		public List<TrieNode<T0>> Nodes {
			get {
				List<TrieNode<T0>> list = new List<TrieNode<T0>>();
				node.CollectNodes(list);
				return list;
			}
		}

		/// <summary>
		/// 値のリストを返す。
		/// </summary>
		public List<T0> Values {
			get {
				List<T0> list = new List<T0>();
				node.CollectNodes(list);
				return list;
			}
		}

		/// <summary>
		/// Counts every node, including the root and split nodes that hold no value. After
		/// Add("abc") and Add("abd") it is 4 (root, "ab", "abc", "abd"), while Nodes has 2 entries.
		/// </summary>
		public int Count {
			get {
				int c = 0;
				node.CountNodes(ref c);
				return c;
			}
		}
	}

	/// <summary>
	/// 文字列とその値を持つノード。
	/// </summary>
	class TrieNode<T0> {
		/// <summary>
		/// 文字列に対応する子要素。
		/// </summary>
		private Dictionary<char, TrieNode<T0>> nodes;

		/// <summary>
		/// 値。
		/// </summary>
		T0 value;

		/// <summary>
		/// 値が存在するか。
		/// </summary>
		bool exists;

		/// <summary>
		/// The node this one took over from when Set overwrote an existing value; Delete restores
		/// it, and ParentNode exposes it.
		/// </summary>
		TrieNode<T0> replaced;

		/// <summary>
		/// 自分のキーの文字列。
		/// </summary>
		string keyString;

		#region 追加系列
		/// <summary>
		/// 頭のノードを作成する。
		/// </summary>
		internal TrieNode() {
			keyString = "";
		}

		/// <summary>
		/// 子以下のノードを作成する。
		/// </summary>
		/// <param name="key">文字列。</param>
		private TrieNode(string key) {
			keyString = key;
		}

		/// <summary>
		/// 文字列に対応する値を追加する。
		/// </summary>
		/// <param name="key">追加するキー。</param>
		/// <param name="precede">キーの開始文字。</param>
		/// <param name="value">追加する値。</param>
		/// <param name="overwrite">値を上書きできるか。</param>
		internal TrieNode<T0> Insert(string key, int precede, T0 value, bool overwrite) {
			// precede is the index in key up to which this node's key already matches, and the
			// child is looked up by key[precede].
			if (nodes == null) nodes = new Dictionary<char, TrieNode<T0>>(1, NamingComparer.Default);
			var cha = key[precede];
			TrieNode<T0> child;
			var flag = nodes.TryGetValue(cha, out child);
			// A new first character, or a key equal to the child's key, is stored directly in that
			// child; otherwise the shared prefix decides whether to split.
			if (!flag || key == child.keyString) {
				if (flag) {
					if (child.exists) {
						if (overwrite) {
							child = Replace(key, child, cha);
						} else {
							throw new ArgumentException("同じキーは追加できません\n" + child.Key);
						}
					}
				} else {
					child = new TrieNode<T0>(key);
					nodes.Add(cha, child);
				}

				child.value = value;
				child.exists = true;
			} else {
				string childKey = child.keyString;

				// Finds where the child's key and the new key part, starting after the part
				// already matched.
				int length = precede;
				for (; length < key.Length && length < childKey.Length; ++length) {
					if (!NamingComparer.Default.Equals(childKey[length], key[length])) break;
				}
				precede = length;

				// If the new key stops short of or departs from the child's key, an intermediate
				// node holding the shared prefix takes the child's place, with the old child filed
				// under its next character. For example, with "abc" stored, adding "abd" splits at
				// 2 and creates "ab" with children under 'c' and 'd'.
				if (length != childKey.Length) {
					TrieNode<T0> node = new TrieNode<T0>(key.Substring(0, length));
					nodes[cha] = node;
					node.nodes = new Dictionary<char, TrieNode<T0>>(1, NamingComparer.Default);
					node.nodes[childKey[length]] = child;
					child = node;
				}

				if (NamingComparer.Default.Equals(child.keyString, key)) {
					if (child.exists) {
						if (overwrite) {
							child = Replace(key, child, cha);
						} else {
							throw new ArgumentException("同じキーは追加できません\n" + child.Key);
						}
					}
					child.value = value;
					child.exists = true;
				} else {
					// The key runs past the child's key, so insertion continues one level down
					// from position length.
					child = child.Insert(key, precede, value, overwrite);
				}
			}
			return child;
		}

		/// <summary>
		/// Moves the children to a fresh node for key and keeps the old node, with its value, in
		/// replaced, so repeated Sets build a chain; the caller fills in the fresh node's value.
		/// </summary>
		private TrieNode<T0> Replace(string key, TrieNode<T0> node, char cha) {
			var replaced = node;
			node = new TrieNode<T0>(key);
			node.nodes = replaced.nodes;
			replaced.nodes = null;
			node.replaced = replaced;
			nodes[cha] = node;
			return node;
		}

		/// <summary>
		/// キーに対応する値を削除する。
		/// </summary>
		/// <param name="key">キー。</param>
		/// <param name="precede">キーの開始文字。</param>
		internal void Delete(string key, int precede) {
			// Throws ArgumentException when no child path spells the key; precede is the index in
			// key where this node's key ends.
			if (nodes == null) throw new ArgumentException("指定したキーは見つかりません\n" + key);

			Char c = key[precede];
			TrieNode<T0> child;
			if (!nodes.TryGetValue(c, out child)) {
				throw new ArgumentException("指定したキーは見つかりません\n" + key);
			}

			if (!IsMatch(key, precede, child.keyString)) {
				throw new ArgumentException("指定したキーは見つかりません\n" + key);
			}

			// True when the child's own segment reaches exactly to the end of key, that is, when
			// the child is the key's node.
			if (precede == key.Length - (child.keyString.Length - keyString.Length)) {
				if (child.exists) {
					// A stacked entry is popped, and the current children are moved back to the
					// old node. After Set("a",1), Set("a",2) and Remove("a"), this["a"] is 1
					// again.
					if (child.replaced != null) {
						var node = child;
						child = child.replaced;
						child.nodes = node.nodes;
						node.nodes = null;
						nodes[c] = child;
					} else {
						child.exists = false;
						child.value = default(T0);
					}
				}

				// A node left with neither a value nor children is unlinked. Split nodes with a
				// single child are not merged back, and a key that names only a split node is left
				// as it is without an error.
				if (!child.HasChildren && !child.exists) {
					nodes.Remove(c);
				}
			} else if (precede < key.Length) {
				child.Delete(key, precede + (child.keyString.Length - keyString.Length));

				if (!child.HasChildren && !child.exists) {
					nodes.Remove(c);
				}
			}
		}

		#endregion

		#region 検索系列
		/// <summary>
		/// キーに対応する子要素を返す。
		/// </summary>
		/// <param name="key">キー。</param>
		/// <returns>キーの要素。</returns>
		internal TrieNode<T0> Lookup(string key) {
			int 位置 = 0;
			TrieNode<T0> n = FindNode(key, ref 位置, null);
			if (n != null && NamingComparer.Default.Equals(n.Key, key)) {
				return n;
			}
			return null;
		}

		/// <summary>
		/// キーに対応する子要素を返す。
		/// </summary>
		/// <param name="key">キー。</param>
		/// <param name="position">キーの開始文字。</param>
		/// <param name="stock">経路の格納用リスト。</param>
		/// <returns>キーに対応する要素。</returns>
		internal TrieNode<T0> FindNode(string key, ref int position, List<TrieNode<T0>> stock) {
			// Walks down while each child's segment matches the text from position. It returns the
			// deepest node on that path that has a value and moves position to the end of that
			// node's key; nodes passed through are added to stock when it is given. Example: with
			// "ab" and "abcd" stored and text "abcx" from 0, "abcd" fails at 'x', so "ab" is
			// returned and position becomes 2.
			TrieNode<T0> result = null;

			if (position < 0) return null;
			var cha = key[position];
			if (nodes != null && nodes.TryGetValue(cha, out result)) {
				if (IsMatch(key, position, result.keyString)) {
					int section = position, next = result.keyString.Length - keyString.Length;
					TrieNode<T0> matched = result;

					position += next;
					if (position == key.Length) {
						if (stock != null) stock.Add(result);
					} else {
						section = position;
						if (stock != null) stock.Add(result);
						result = result.FindNode(key, ref position, stock);
						// When nothing deeper matches, the search falls back to this child, which
						// is kept only if it has a value.
						if (result == null) {
							result = matched;
							position = section;
						}
					}

					if (!result.HasValue) {
						result = null;
						position = section;
					}
				} else {
					result = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Compares the part of children beyond this node's key with target from precede, and
		/// returns false when the text is too short.
		/// </summary>
		private bool IsMatch(string target, int precede, string children) {
			if (precede + (children.Length - keyString.Length) <= target.Length) {
				for (int i = keyString.Length; i < children.Length; ++i) {
					if (precede >= target.Length) return false;
					if (!NamingComparer.Default.Equals(children[i], target[precede])) return false;
					++precede;
				}
				return true;
			} else {
				return false;
			}
		}
		#endregion

		#region オーバーライド
		/// <summary>
		/// キーと値の組を返す。
		/// </summary>
		/// <returns>キーと値の組。</returns>
		public override string ToString() {
			return string.Format("{0}:{1}", Key, value);
		}
		#endregion

		/// <summary>
		/// Collects each child's descendants before the child itself, and sibling order follows the
		/// dictionary's enumeration.
		/// </summary>
		internal void CollectNodes(List<TrieNode<T0>> list) {
			if (nodes == null) return;
			foreach (var n in nodes.Values) {
				if (n.HasChildren) {
					n.CollectNodes(list);
				}
				if (n.exists) {
					list.Add(n);
				}
			}
		}

		internal void CollectNodes(List<T0> list) {
			if (nodes == null) return;
			foreach (var n in nodes.Values) {
				if (n.HasChildren) {
					n.CollectNodes(list);
				}
				if (n.exists) {
					list.Add(n.value);
				}
			}
		}

		internal bool ContainsValue(T0 value) {
			if (nodes == null) return false;
			foreach (var n in nodes.Values) {
				if (n.exists && value.Equals(n.value)) return true;
				if (n.HasChildren && n.ContainsValue(value)) return true;
			}
			return false;
		}

		internal void CountNodes(ref int count) {
			++count;
			if (nodes != null) {
				foreach (var n in nodes.Values) n.CountNodes(ref count);
			}
		}

		internal void ClearChildren() {
			if (nodes != null) nodes.Clear();
		}

		#region プロパティ
		public T0 Value {
			get {
				return value;
			}
		}

		public TrieNode<T0> ParentNode {
			get {
				return replaced;
			}
		}

		public bool HasValue {
			get {
				return exists;
			}
		}

		public string Key {
			get {
				if (keyString != null) return keyString;
				return null;
			}
		}

		public bool HasChildren {
			get {
				return nodes != null && nodes.Count != 0;
			}
		}
		#endregion
	}

	/// <summary>
	/// Sorts longer strings first: Compare("abc", "a") is -2, and strings of equal length compare
	/// as equal.
	/// </summary>
	class LengthDescComparer : IComparer<string> {
		private LengthDescComparer() { }

		public int Compare(string x, string y) {
			return y.Length - x.Length;
		}

		internal static readonly LengthDescComparer Instance = new LengthDescComparer();
	}
}
