using System;

using Torbetix.CoreLibrary;

namespace Torbetix.TypeModel
{
	/// <summary>
	/// 列挙体の型情報。列挙体の各値の名前を、語句として使えます。
	/// </summary>
	public class PTypeEnum : PTypePlugin
	{
		internal PTypeEnum(Type enumType, PNamespacePlugin parent)
			: base(enumType, parent, false)
		{
			// The 列挙体 attribute may bind the script enum to another managed enum; without one
			// the enum corresponds to itself.
			var at = FindAttribute<列挙体Attribute>(enumType);
			this.correspondType = (at != null && at.EnumType != null) ? at.EnumType : enumType;
			if (this.correspondType != enumType && !PluginManager.EnumTable.ContainsKey(this.correspondType))
			{
				PluginManager.EnumTable.Add(this.correspondType, enumType);
			}
		}

		/// <summary>
		/// 列挙体の値の名前をすべて返します。
		/// </summary>
		public string[] GetNames()
		{
			return Enum.GetNames(managedType);
		}

		public override bool IsEnum
		{
			get { return true; }
		}

		/// <summary>
		/// 列挙体は、既定の値(0)の列挙値として作成します。
		/// </summary>
		public override IProduireValue CreateInstance(ICreator creator, bool asStatic, params IProduireValue[] parameters)
		{
			GetTypeConverter();
			return new 列挙値(this, 0);
		}
	}
}
