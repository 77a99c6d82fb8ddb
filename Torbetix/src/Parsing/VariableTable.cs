/*
 * Keeps variables in two dictionaries that are filled together. One maps a name to its PVariable,
 * matching names with NamingComparer.Default; the other maps each PVariable to its current value.
 * Both are created lazily by the first AddVariable, SetValue or SetValueByName, so every reader
 * first checks for null and answers empty, false or null. Name-based calls go through the name map
 * to find the PVariable, then use it as the key into the value map.
 */
using System;
using System.Collections.Generic;
using Torbetix;
using Torbetix.Ast;

namespace Parsing
{
	internal sealed class VariableTable
	{
		#region fields
		/// <summary>
		/// Keyed by the PVariable object, so a value is found by its definition, not by its name.
		/// </summary>
		private Dictionary<PVariable, IProduireValue> values;
		/// <summary>
		/// Uses NamingComparer.Default, so names that comparer treats as equal share one entry.
		/// </summary>
		private Dictionary<string, PVariable> globalData;
		#endregion

		internal VariableTable()
		{

		}
		#region Methods
		/// <summary>
		/// Creates both maps at once; readers test only one of them and rely on the two being null
		/// or non-null together.
		/// </summary>
		void init()
		{
			this.values = new Dictionary<PVariable, IProduireValue>();
			this.globalData = new Dictionary<string, PVariable>( NamingComparer.Default );
		}
		/// <summary>
		/// 指定された定義と値で結び付けた要素を登録します。
		/// </summary>
		/// <param name="key">登録する定義。</param>
		/// <param name="value">登録する値。</param>
		internal void AddVariable( PVariable key, IProduireValue value )
		{
			if( this.globalData == null )
			{
				this.init();
			}
			// Dictionary.Add throws ArgumentException when the name or the PVariable is already
			// registered. The name map is written first, so a duplicate PVariable under a new name
			// leaves that name mapped without a value.
			this.globalData.Add( key.Name, key );
			this.values.Add( key, value );
		}
		/// <summary>
		/// 名前で結ばれているデータを削除します。
		/// </summary>
		/// <param name="name"></param>
		public void RemoveVariable( string name )
		{
			if( this.globalData == null )
			{
				return;
			}
			PVariable id;
			if( this.globalData.TryGetValue( name, out id ) )
			{
				// Removes the value through the PVariable the name resolved to, then the name
				// itself; an unknown name is ignored.
				this.values.Remove( id );
				this.globalData.Remove( name );
			}
		}
		/// <summary>
		/// 指定された 定義 に結ばれている要素を返します。
		/// </summary>
		/// <param name="name">返される要素。</param>
		/// <returns>結ばれている要素。</returns>
		public PVariable GetVariable( string name )
		{
			if( this.globalData == null )
			{
				return null;
			}
			PVariable left;
			this.globalData.TryGetValue( name, out left );
			return left;
		}
		/// <summary>
		/// 指定された定義が存在するか判断します。
		/// </summary>
		/// <param name="name">存在を確かめる定義。</param>
		/// <param name="result">取得した定義。</param>
		/// <returns>定義が存在する場合は true。</returns>
		public bool TryGetVariable( string name, out PVariable result )
		{
			if( this.globalData == null )
			{
				result = null;
				return false;
			}
			return this.globalData.TryGetValue( name, out result );
		}
		/// <summary>
		/// 名前で結ばれた値が存在するか判断します。
		/// </summary>
		/// <param name="name">存在する値の名前。</param>
		/// <returns>名前で結ばれた値が存在する場合は true。</returns>
		public bool ContainsName( string name )
		{
			if( this.globalData == null )
			{
				return false;
			}
			return this.globalData.ContainsKey( name );
		}
		/// <summary>
		/// 指定されたキーで結ばれている値が存在するか判断します。
		/// </summary>
		/// <param name="key">存在を確かめるキー。</param>
		/// <returns></returns>
		internal bool ContainsVariable( PVariable key )
		{
			if( this.values == null )
			{
				return false;
			}
			return this.values.ContainsKey( key );
		}

		internal bool TryGetValue( PVariable key, out IProduireValue result )
		{
			if( this.values == null )
			{
				result = null;
				return false;
			}
			return this.values.TryGetValue( key, out result );
		}
		/// <summary>
		/// 指定されたキーで結ばれている値を取得します。
		/// </summary>
		/// <param name="key">取得する定義。</param>
		/// <returns>設定されている値。</returns>
		public IProduireValue GetValue( PVariable key )
		{
			if( this.values == null )
			{
				return null;
			}
			// Once the maps exist, a key that was never added makes the indexer throw
			// KeyNotFoundException; before that, the method returns null.
			return this.values[ key ];
		}
		/// <summary>
		/// 指定されたキーで結ばれている値を設定します。
		/// </summary>
		/// <param name="key">設定する定義。</param>
		/// <param name="value">設定する値。</param>
		public void SetValue( PVariable key, IProduireValue value )
		{
			if( this.values == null )
			{
				this.init();
			}
			// Inserts or overwrites in both maps. If the name already pointed to a different
			// PVariable, the name now points to this key, while the older key keeps its value in
			// the value map.
			this.values[ key ] = value;
			this.globalData[ key.Name ] = key;
		}
		/// <summary>
		/// 名前で結ばれている値を取得します。
		/// </summary>
		/// <param name="key">取得する値の名前。</param>
		/// <returns>名前で結ばれている値。</returns>
		public IProduireValue GetValueByName( string key )
		{
			if( this.globalData == null )
			{
				return null;
			}
			PVariable variant;
			if( this.globalData.TryGetValue( key, out variant ) )
			{
				return this.values[ variant ];
			}
			return null;
		}
		/// <summary>
		/// 名前で結ばれている値を設定します。
		/// </summary>
		/// <param name="key">設定する値の名前。</param>
		/// <param name="value">設定する値。</param>
		public void SetValueByName( string key, IProduireValue value )
		{
			if( this.globalData == null )
			{
				this.init();
			}
			PVariable variant;
			if( this.globalData.TryGetValue( key, out variant ) )
			{
				// Only an existing name can be set: SetValueByName never creates a variable, and
				// an unknown name throws.
				this.values[ variant ] = value;
			}
			else
			{
				throw new System.ArgumentNullException( "PVariableが見つかりません。" );
			}
		}
		/// <summary>
		/// 保有しているプロトタイプのスコープ定義を走査するための反復子を取得します。
		/// </summary>
		/// <returns></returns>
		public IEnumerable<PVariable> GetVariableKeys()
		{
			if( this.values == null )
			{
				return new System.Collections.Generic.List<PVariable>( 0 );
			}
			// Returns the live key collection, so adding or removing variables while enumerating
			// it throws InvalidOperationException.
			return this.values.Keys;
		}
		#endregion
	}
}
