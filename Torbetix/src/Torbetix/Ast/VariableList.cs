/*
 * Keeps variables in insertion order in a list and indexes them by name in a dictionary that
 * compares names with NamingComparer.Default. Add, Remove and Clear update both structures
 * together. Name lookups use the dictionary, instance membership uses the list, and enumeration
 * follows insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torbetix.Ast
{
    /// <summary>
    /// 変数定義化されたリストのインスタンスを提供します。
    /// </summary>
    public class VariableList : IEnumerable<PVariable>
    {
        private readonly List<PVariable> variableList = new List<PVariable>();
        private readonly Dictionary<string, PVariable> nameTable = new Dictionary<string, PVariable>(NamingComparer.Default);
        #region メソッド　処理:VariableList:追加(引数:宣言コード,変数定義)
        /// <summary>
        /// 指定した変数定義を変数一覧に追加します。
        /// </summary>
        /// <param name="variable">追加する変数</param>
        public void Add(PVariable variable)
        {
            // A variable whose name is already present under NamingComparer is ignored, even when
            // it is a different instance, so the first variable added keeps the name. A null name
            // throws from the dictionary.
            if (this.nameTable.ContainsKey(variable.Name) == false)
            {
                this.variableList.Add(variable);
                this.nameTable.Add(variable.Name, variable);
            }
        }
        #endregion

        #region メソッド　処理:VariableList:除外(引数:宣言コード,変数定義)
        /// <summary>
        /// 指定した変数定義を変数一覧から削除します。
        /// </summary>
        /// <param name="variable">除外する変数</param>
        public void Remove(PVariable variable)
        {
            // The key is removed by name alone. Passing a variable that was rejected as a
            // duplicate therefore drops the original's key while the original stays in the list.
            this.variableList.Remove(variable);
            this.nameTable.Remove(variable.Name);
        }
        #endregion

        #region メソッド　処理:VariableList:クリア
        /// <summary>
        /// この変数一覧からすべての要素を削除します。
        /// </summary>
        internal void Clear()
        {
            this.variableList.Clear();
            this.nameTable.Clear();
        }
        #endregion

        #region メソッド　取得:VariableList:取得(変数名)指定した変数名の変数を取得する
        /// <summary>
        /// 指定した変数名で取得します。
        /// </summary>
        /// <param name="name">変数名</param>
        /// <returns>対応する変数</returns>
        public PVariable GetVariable(string name)
        {
            PVariable pVariable;
            // Returns null for an unknown name, because TryGetValue sets the out value to its
            // default.
            this.nameTable.TryGetValue(name, out pVariable);
            return pVariable;
        }
        #endregion

        #region メソッド　取得:VariableList:取得(変数名,変数)
        /// <summary>
        /// 指定した変数名で取得します。
        /// </summary>
        /// <param name="name">変数名</param>
        /// <param name="variable">対応する変数</param>
        public bool TryGetVariable(string name, out PVariable variable)
        {
            return this.nameTable.TryGetValue(name, out variable);
        }
        #endregion

        #region メソッド　取得:VariableList:所属判断(引数:変数)変数参照は変数一覧に含まれているかを判断します。
        /// <summary>
        /// この仮引数宣言は変数一覧に含まれているかを判断します。
        /// </summary>
        /// <param name="variable">変数</param>
        /// <returns>含まれている場合true</returns>
        public bool Contains(PVariable variable)
        {
            // Checks the list with default equality, while Contains(string) checks the name table.
            return this.variableList.Contains(variable);
        }
        #endregion

        #region メソッド　取得:VariableList:所属判断(引数:文字列)変数参照は変数一覧に含まれているかを判断します。
        /// <summary>
        /// この仮引数宣言は変数一覧に含まれているかを判断します。
        /// </summary>
        /// <param name="name">変数参照</param>
        /// <returns>含まれている場合true</returns>
        public bool Contains(string name)
        {
            return this.nameTable.ContainsKey(name);
        }
        #endregion

        #region プロパティ　取得:VariableList:要素数
        /// <summary>
        /// 変数定義の個数を取得します。
        /// </summary>
        public int Count
        {
            get
            {
                return this.variableList.Count;
            }
        }
        #endregion

        /// <summary>
        /// インスタンスから、
        /// 値を反復する列挙子を取り出します。
        /// </summary>
        /// <returns>仮引数リンク列挙子</returns>
        public IEnumerator<PVariable> GetEnumerator()
        {
            return this.variableList.GetEnumerator();
        }

        /// <summary>
        /// インスタンスから、
        /// 値を反復する列挙子を取り出します。
        /// </summary>
        /// <returns>仮引数リンク列挙子</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.variableList.GetEnumerator();
        }
    }
}
