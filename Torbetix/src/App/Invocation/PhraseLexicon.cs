/*
 * Holds a trie that maps phrase keys to ITokenFactory entries and matches the source at a cursor
 * against it. The Add methods fill the trie. CollectMatches gathers the nodes FindWithPath records
 * at the cursor. The Find*Node helpers search those nodes backwards, climbing parent links, for a
 * node whose factory accepts a requested type, keyword or phrase type, optionally capped at a key
 * length. Matches, IsCompatible and the Apply methods then build a token from the chosen node and
 * store it on the cursor, while FindIndex reports the match length to the tokenizer.
 */
using System;
using System.Collections.Generic;
using Parsing;
using Bindings;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation
{
  internal sealed class PhraseLexicon : ITokenMatcher
  {
    public PhraseLexicon() : this( new TrieMap<ITokenFactory>() )
    {
    }
    public PhraseLexicon(TrieMap<ITokenFactory> query)
    {
      _Table = query;
    }

    public void AddPhrase( ITokenFactory factory, string key )
    {
      _Table.Set( key, factory );
    }

    /// <summary>
    /// A PMultiName is registered under each of its Names with the same factory; any other name
    /// goes in under its Text.
    /// </summary>
    public void AddNamedPhrase(ITokenFactory factory, IPName name)
		{
      if(name is PMultiName)
			{
        foreach(var item in ((PMultiName)name).Names)
				{
          _Table.Set(item, factory);
				}
        return;
			}
      _Table.Set(name.Text, factory);
    }

    internal void AddNamedMatcher(StringMatcher matcher)
		{
      _Table.Set(matcher.Text(), matcher);
    }

    internal void AddTokenPhrase<TToken>(string key) where TToken : Token, new()
		{
      _Table.Set( key, new GenericTokenFactory<TToken>( key ) );
    }

    /// <summary>
    /// Each listed string gets its own key with a TaggedMatcher holding its position. For values
    /// {"a","b","c"}, key "c" maps to a wrapper tagged 2 that delegates to the same list matcher.
    /// </summary>
    internal void AddValueList( StringListMatcher factory)
		{
      string [] cs = factory.Values();
      for(int i = 0; i<cs.Length; i++)
			{
        _Table.Set(cs[i], new TaggedMatcher<int>( factory, i ) );
      }
    }

    internal void AddKeywordPhrase(Keywords key, string text)
		{
      // KeywordMatcher.Of returns a cached instance per keyword, so every phrase for one keyword
      // shares a factory.
      ITokenFactory p = KeywordMatcher.Of(key);
      _Table.Set(text, p);
		}

    internal void AddMatcherPhrases(ITokenFactory factory, params string[] keys)
    {
      foreach(var key in keys)
	  {
        TrieNode<ITokenFactory> node;
        // When the key already exists, the new factory is added only if the stored value is a
        // MemberCandidates; otherwise the existing entry stays unchanged.
        if(_Table.TryGet(key, out node))
				{
          if(node.Value is MemberCandidates)
					{
            (node.Value as MemberCandidates).AddFactory(factory);
					}
				}
        else
				{
          _Table.Set(key, factory);
        }
      }
    }

    internal void AddKeywordPhrases( Keywords key, params string[] keys )
    {
      var p = KeywordMatcher.Of(key);

      for(int i = 0; i < keys.Length; i++)
      {
        _Table.Set(keys[i], p );
      }
    }

    internal bool Contains(string key)
    {
      return _Table.ContainsKey( key );
    }

    /// <summary>
    /// Starts at the key's node and climbs parent links, returning true once that node or an
    /// ancestor holding a value accepts TToken; a null node from TryGet gives false.
    /// </summary>
    internal bool ContainsTokenType<TToken>(string key)
    {
      TrieNode<ITokenFactory> now;
      _Table.TryGet(key, out now);
      bool isMatch = false;
      while(now != null)
			{
        if(now.HasValue)
				{
          isMatch = now.Value.AcceptsType(typeof(TToken));
          if(isMatch)
					{
            break;
          }
        }
        if (now.ParentNode == null)
				{
          break;
        }
        now = now.ParentNode;
			}

      return isMatch;
    }

    internal void Remove( string key )
    {
      _Table.Remove( key );
    }

    internal void RemoveTokenType<TToken>( string key )
    {
      // Removes the key only when its stored factory is itself a TToken.
      if(_Table[key] is TToken)
      {
        _Table.Remove(key);
      }
    }

    internal void RemoveTokens<TToken>( string key )
    {
      _Table.Remove(key);
    }

    internal void RemoveAll(string[] p)
		{
      for(int i = 0; i < p.Length; i++)
      {
        _Table.Remove(p[i]);
      }
    }

    internal void RemoveNamed<TToken>(IPName name)
    {
      if(name is PMultiName)
			{
        foreach(var name2 in ((PMultiName)name).Names)
				{
          RemoveTokens<TToken>(name2);
				}
        return;
			}
      RemoveTokens<TToken>(name.Text);
    }

    public bool MatchesType(TokenCursor t, Type type)
		{
      return MatchWithLimit(t, type, -1);
    }

    public bool MatchWithLimit(TokenCursor t, Type type, int length)
		{
      var hs = CollectMatches(t);
      if (hs == null)
      {
        return false;
      }
      return FindMatchingNode(type, hs, length) != null;
    }

    /// <summary>
    /// Starts from the last recorded node and looks for one with a value, a key within the cap and
    /// a factory that accepts the type. After a rejection it climbs parent links, and at a node
    /// with no parent it moves to the previous list entry. It returns null if nothing accepts.
    /// </summary>
    private TrieNode<ITokenFactory> FindMatchingNode(Type type, List<TrieNode<ITokenFactory>> hs, int length)
		{
      if (hs.Count == 0)
      {
        return null;
      }

      bool isMatch = false;
      var i = hs.Count - 1;
      var query = hs[i];
      for(;;)
			{ 
        if (query.HasValue)
        {
          // A length of zero or less disables the cap. With length 2, a node keyed "である" (3
          // characters) is passed over and its ancestors are tried.
          if (length <= 0 || query.Key.Length <= length)
          {
            isMatch = query.Value.AcceptsType(type);
            if (isMatch)
            {
              break;
            }
          }
        }

        if (query.ParentNode != null)
        {
          query = query.ParentNode;
          if (query != null)
          {
            continue;
          }
          break;
        }

        // The search ends once the first list entry has been climbed to its root without success.
        if (i <= 0)
        {
          break;
        }
        i--;

        query = hs[i];
      }

      if (!isMatch)
      {
        return null;
      }

      return query;
		}
    /// <summary>
    /// Uses the same backward walk without a length cap. At each node the types are tried in array
    /// order, so maxType is the first accepted type at the first accepting node.
    /// </summary>
    internal bool MatchAnyType(TokenCursor t, Type[] types, out Type maxType)
    {
      var hs = CollectMatches(t);

      maxType = null;
      if (hs == null)
      {
        return false;
      }

      bool isMatch = false;
      var i = hs.Count - 1;
      var query = hs[i];
      for (; ; )
      {
        if (query.HasValue)
        {
          for(int j = 0; j < types.Length; j++)
					{
            isMatch = query.Value.AcceptsType(types[j]);
            if (isMatch)
            {
              maxType = types[j];
              break;
            }
          }
          if (isMatch)
          {
            break;
          }
        }

        if (query.ParentNode != null)
        {
          query = query.ParentNode;
        }
        else
				{
          if (i <= 0)
          {
            break;
          }
          i--;

          query = hs[i];
        }
      }

      return isMatch;
    }

    public bool MatchKeyword(TokenCursor t, Keywords keyword, int length)
		{
      var hs = FindKeywordNode(t, keyword, length);
      return hs != null;
    }

    /// <summary>
    /// Same walk as FindMatchingNode, but only IKeywordMatcher factories are tested, and they are
    /// tested against the keyword.
    /// </summary>
    private TrieNode<ITokenFactory> FindKeywordNode(TokenCursor t, Keywords keyword, int length)
    {
      var hs = CollectMatches(t);
      if (hs == null)
      {
        return null;
      }

      bool isMatch = false;
      var i = hs.Count - 1;
      var query = hs[i];
      for (; ; )
      {
        if (query.HasValue)
        {
          if (query.Value is IKeywordMatcher)
          {
            if (length<=0 || query.Key.Length <= length)
            {
              isMatch = (query.Value as IKeywordMatcher).MatchKeyword(keyword);
              if (isMatch)
              {
                break;
              }
            }
          }
        }

        if (query.ParentNode != null)
        {
          query = query.ParentNode;
          if (query != null)
          {
            continue;
          }
          break;
        }

        if (i <= 0)
        {
          break;
        }
        i--;

        query = hs[i];
      }

      if (!isMatch)
      {
        return null;
      }

      return query;
		}

    public bool MatchPhraseType(TokenCursor t, PhraseTypes type, int length)
    {

      var hs = FindPhraseTypeNode(t, type, length);
      return hs != null;
    }

    /// <summary>
    /// Like FindKeywordNode, it only considers IKeywordMatcher factories, but tests them with
    /// AcceptsPhraseType.
    /// </summary>
    private TrieNode<ITokenFactory> FindPhraseTypeNode(TokenCursor t, PhraseTypes type, int length)
    {
      var hs = CollectMatches(t);
      if (hs == null)
      {
        return null;
      }

      bool isMatch = false;
      var i = hs.Count - 1;
      var query = hs[i];
      for (; ; )
      {
        if (query.HasValue)
        {
          if (query.Value is IKeywordMatcher)
          {
            if (length <= 0 || query.Key.Length <= length)
            {
              isMatch = query.Value.AcceptsPhraseType(type);
              if (isMatch)
              {
                break;
              }
            }
          }
        }

        if (query.ParentNode != null)
        {
          query = query.ParentNode;
          if (query != null)
          {
            continue;
          }
          break;
        }

        if (i <= 0)
        {
          break;
        }
        i--;

        query = hs[i];
      }

      if (!isMatch)
      {
        return null;
      }

      return query;
    }

    public bool Matches(TokenCursor t)
    {
      // Find moves head past the matched key, so the token text is the slice between the old and
      // new positions. node.Value is used unchecked, so a match must already be established.
      var str = t.sourceText;
      var head = t.GetPosition();
      var start = head;
      var node = _Table.Find(str, ref head);
      var token = node.Value.CreateToken(node, str.Substring(start, head - start));
      t.SetToken(token);

      return true;
    }

    public bool IsCompatible(TokenCursor t, Type type)
    {
      return IsCompatible(t, type, -1);
    }
    /// <summary>
    /// Unlike MatchesType, a successful match also builds the token and stores it on the cursor.
    /// Its text is the next m.Key.Length characters.
    /// </summary>
    public bool IsCompatible(TokenCursor t, Type type, int length)
		{
      var hs = CollectMatches(t);
      if (hs == null)
      {
        return false;
      }

      var m = FindMatchingNode(type, hs, length);
      if(m==null)
			{
        return false;
			}

      var token = m.Value.CreateToken(m, t.sourceText.Substring(t.GetPosition(), m.Key.Length));
      t.SetToken(token);

      return true;
    }

    /// <summary>
    /// When no keyword node is found it does nothing, and the cursor's token is left as it was.
    /// </summary>
    internal void ApplyKeyword(TokenCursor t, Keywords keyword, int length)
    {
      var m = FindKeywordNode(t, keyword, length);
      if (m == null)
      {
        return;
      }

      var token = m.Value.CreateToken(m, t.sourceText.Substring(t.GetPosition(), m.Key.Length));
      t.SetToken(token);
    }

    internal void ApplyPhraseType(TokenCursor t, PhraseTypes type, int length)
    {
      var m = FindPhraseTypeNode(t, type, length);
      if (m != null)
      {
        var token = m.Value.CreateToken(m, t.sourceText.Substring(t.GetPosition(), m.Key.Length));
        t.SetToken(token);
      }
    }

    /// <summary>
    /// Returns the length of the key to use here. With no type, that is the node Find returns;
    /// otherwise it is the first accepting node in the backward search. A node without a value also
    /// yields 0.
    /// </summary>
    public int FindIndex(string st, int head, Type type)
    {
      var hs = new List<TrieNode<ITokenFactory>>();
      var node = _Table.FindWithPath(st, ref head, hs);
      if (node == null)
      {
        return 0;
      }
      TrieNode<ITokenFactory> maxMatchedNode;
      if (type == null)
			{
        maxMatchedNode = node;
      }
      else
			{
        maxMatchedNode = FindMatchingNode(type, hs, -1);
      }
      if (maxMatchedNode != null)
      {
        var count = maxMatchedNode.Key.Length;
        return maxMatchedNode == null || !maxMatchedNode.HasValue ? 0 : count;
      }
      return 0;
    }

    /// <summary>
    /// Returns null rather than an empty list when FindWithPath finds no node. index is a local
    /// copy, so the cursor itself does not move.
    /// </summary>
    internal List<TrieNode<ITokenFactory>> CollectMatches(TokenCursor t)
		{
      var hs = new List<TrieNode<ITokenFactory>>();
      var index = t.GetPosition();
      var query = t.sourceText;
      var node = _Table.FindWithPath( query, ref index, hs );
      if(node==null)
			{
        return null;
			}
      return hs;
		}

    private TrieMap<ITokenFactory> _Table;
  }
}
