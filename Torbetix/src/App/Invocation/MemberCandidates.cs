/*
 * Gathers all members one name can refer to, namely fields, properties and other token factories,
 * and acts as a token factory for that name. With exactly one field or one property, type queries
 * and CreateToken resolve to that member's token class; CreateToken also hands the call to a lone
 * factory. Any other set yields a メンバ名字句 that keeps this object so the choice can be made later.
 * Each list is null until its first Add.
 */
namespace App.Invocation
{
	using Parsing;
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;
	using System;
	using System.Collections.Generic;

	internal class MemberCandidates : ITokenFactory
	{
		private List<IPPropertyInfo> properties;
		private List<IPField> fields;
		private List<ITokenFactory> factories;

		internal MemberCandidates()
		{
		}

		internal void AddProperty(IPPropertyInfo property)
		{
			if (properties == null)
			{
				properties = new List<IPPropertyInfo>();
			}
			properties.Add(property);
		}

		internal void AddField(IPField field)
		{
			if (fields == null)
			{
				fields = new List<IPField>();
			}
			fields.Add(field);
		}

		internal void AddFactory(ITokenFactory factory)
		{
			if (factories == null)
			{
				factories = new List<ITokenFactory>();
			}
			// Duplicates are skipped, so adding the same factory twice counts once in Count.
			if (!factories.Contains(factory))
			{
				factories.Add(factory);
			}
		}

		public IPMemberInfo SingleMember()
		{
			IPMemberInfo result;
			// A single field wins over a single property; two fields with one property return the
			// property, and no list of exactly one entry gives null.
			if (fields != null && fields.Count == 1)
			{
				result = fields[0];
			}
			else if (properties != null && properties.Count == 1)
			{
				result = properties[0];
			}
			else
			{
				result = null;
			}
			return result;
		}

		public List<IPPropertyInfo> Properties => properties;

		public List<IPField> Fields => fields;

		public List<ITokenFactory> Factories => factories;

		/// <summary>
		/// Null lists count as zero; one field plus two factories gives 3.
		/// </summary>
		public int Count => (fields != null ? fields.Count : 0) + (properties != null ? properties.Count : 0) + (factories != null ? factories.Count : 0);

		public string KindNames
		{
			get
			{
				List<string> list = new List<string>();
				if (fields != null && fields.Count > 0)
				{
					list.Add("種類変数");
				}
				if (properties != null && properties.Count > 0)
				{
					list.Add("設定項目");
				}
				if (factories != null && factories.Count > 0)
				{
					// Each distinct enum type name and "定数値" appear only once in the label, which
					// is joined by "・"; other factory kinds add nothing.
					foreach (ITokenFactory obj in factories)
					{
						if (obj is EnumFactory)
						{
							string name = (obj as EnumFactory).enumType.Name;
							if (!list.Contains(name))
							{
								list.Add(name);
							}
						}
						else if (obj is ConstantValueFactory)
						{
							string text = "定数値";
							if (!list.Contains(text))
							{
								list.Add(text);
							}
						}
					}
				}
				return string.Join("・", list.ToArray());
			}
		}

		public bool AcceptsType(Type type)
		{
			if (this.Count == 1)
			{
				if (fields != null && fields.Count == 1)
				{
					return type.IsAssignableFrom(typeof(フィールド名字句));
				}
				if (properties != null && properties.Count == 1)
				{
					return type.IsAssignableFrom(typeof(設定項目名字句));
				}
			}
			return type.IsAssignableFrom(typeof(メンバ名字句));
		}

		public bool AcceptsPhraseType(PhraseTypes phraseType)
		{
			if (this.Count == 1)
			{
				if (fields != null && fields.Count == 1)
				{
					return phraseType == PPhrase.GetPhraseType(typeof(フィールド名字句));
				}
				if (properties != null && properties.Count == 1)
				{
					return phraseType == PPhrase.GetPhraseType(typeof(設定項目名字句));
				}
			}
			return phraseType == PPhrase.GetPhraseType(typeof(メンバ名字句));
		}

		public Token CreateToken(TrieNode<ITokenFactory> node, string text)
		{
			// A lone candidate becomes its concrete token at once.
			if (this.Count == 1)
			{
				if (fields != null && fields.Count == 1)
				{
					return new フィールド名字句(text, fields[0]);
				}
				if (properties != null && properties.Count == 1)
				{
					return new 設定項目名字句(text, properties[0]);
				}
				if (factories != null && factories.Count == 1)
				{
					return factories[0].CreateToken(node, text);
				}
			}
			return new メンバ名字句(node, text, this);
		}
	}
}
