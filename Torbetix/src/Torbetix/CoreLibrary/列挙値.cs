using System;
using Torbetix.TypeModel;
namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// プログラム中に存在する様々な列挙値（関数などで返される定数）を表現するためのクラス
    /// </summary>
    [種類(ClassLoadMode.Explicit)]
    public struct 列挙値 : IProduireValue, IPConvertable, IPValueType, IProduireClass, IPComparable, IPStringConvertable
    {
        readonly PType  type;

        object _value;
        Type _enumType;

        /// <summary>
        /// The raw value goes through Enum.ToObject, so a plain integer becomes a typed enum value
        /// of enumType.
        /// </summary>
        public 列挙値(Type enumType, object enumValue)
        {
            type = PluginManager.GetProduireType(enumType);
            _value = Enum.ToObject(enumType, enumValue);
            _enumType = enumType;
        }

        public 列挙値(PType pType, object enumValue)
        {
            type = pType;

            // Only PTypeEnum exposes a managed enum type. For other PTypes the value is stored
            // as is and _enumType stays null.
            if (pType is PTypeEnum)
            {
                PTypeEnum t = (PTypeEnum)pType;
                _value = Enum.ToObject(t.CorrespondType, enumValue);
                _enumType = t.CorrespondType;
            }
            else
            {
                _value = enumValue;
                _enumType = null;
            }
        }

        [動詞("含まれる")]
        public bool 含まれる([へ]string フラグ)
        {
            // Needs a managed enum type: when _enumType is null this cast and HasFlag cannot
            // succeed. A flag value of zero always counts as contained.
            var enumValue = (Enum)PConverter.EnumFromString(_enumType, フラグ);
            return ((Enum)_value).HasFlag(enumValue);
        }

        [設定項目]
        public string 内容
        {
            get
            {
                // Without a managed enum type the stored value is simply converted to text.
                if (_enumType == null) return PConverter.CastTo<string>(_value);
                return PConverter.EnumToString(_enumType, _value, false);
            }
            set
            {
                _value = PConverter.EnumFromString(_enumType, value);
            }
        }

        [設定項目]
        public int 値
        {
            // Unboxing to int throws InvalidCastException when the underlying enum type is not
            // int.
            get => (int)_value;
            // The setter keeps _value a typed enum value when a managed enum type is known.
            set => _value = _enumType != null ? Enum.ToObject(_enumType, value) : value;
        }

        public bool ToManagedValue(Type managedType, out object result)
        {
            if (managedType == null)
                result = 0;
            else if (managedType == WKTypes.String)
                result = 内容;
            else if(managedType == WKTypes.Int)
                result = (int)_value;
            else if(managedType == WKTypes.Object)
                result = _value;
            else if(typeof(Enum).IsAssignableFrom(managedType))

                result = Enum.ToObject(managedType, _value);

            else
            {
                result = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any operator other than Equal is treated as not-equal; both sides are compared as int.
        /// </summary>
        bool IPComparable.Compare(IPValueType c, OperatorTypes d)
        {
            int w = PConverter.CastTo<int>((IPConvertable)c);
            if (d == OperatorTypes.Equal) return w == (int)_value;
            return w != (int)_value;
        }

        public PPrimitiveType PrimitiveType => PPrimitiveType.列挙値;

        public PType ProduireType => type;
        public Type EnumType => _enumType;

        internal static readonly PType EnumProduireType = PluginManager.GetProduireType(typeof(列挙値));
    }

}
