  using System;
  using System.Collections.Generic;
  using System.Text;
  using Torbetix.Ast;
  using Torbetix.TypeModel;
  using Parsing;
  using Bindings;
  using App.Invocation;
  
  namespace Torbetix {
      public sealed partial class ScriptParser {
  #region Fields
          #if !WASM
          public static int PID = Environment.ProcessId;
          #else
          public static int PID = 19912;
          #endif
          Dictionary<string, IPhrase> fixedPhraseTable;
          bool PoliteStyle;
          int ProdelRevision;
          static readonly Type[] procedureCallTokenTypes = new Type[] { typeof(変数字句), typeof(設定項目名字句), typeof(フィールド名字句), typeof(メンバ名字句), typeof(イベント手順名字句), typeof(動詞字句) };
          static readonly Type[] declarationTokenTypes = new Type[] { typeof(変数字句), typeof(設定項目名字句), typeof(フィールド名字句), typeof(列挙体名字句), typeof(定数値名字句), typeof(メンバ名字句), typeof(イベント手順名字句), typeof(定型字句), typeof(種類字句), typeof(動詞字句) };
          static readonly Type[] particleTokenTypes = new Type[] { typeof(変数字句), typeof(設定項目名字句), typeof(フィールド名字句), typeof(列挙体名字句), typeof(定数値名字句), typeof(メンバ名字句), typeof(イベント手順名字句), typeof(定型字句), typeof(種類字句), typeof(動詞字句), typeof(助詞字句) };
          static readonly Type[] callTokenTypes = new Type[] { typeof(変数字句), typeof(設定項目名字句), typeof(フィールド名字句), typeof(メンバ名字句), typeof(イベント手順名字句), typeof(動詞字句), typeof(KeywordToken) };
          const string procedureCallErrorMessage = "手順呼出し文として解釈できませんでした。呼び出す手順の動詞と動詞に係る助詞が合致していません。";
          ScriptErrorHandler errorHandler;
          readonly Stack<ParseSource> LoadedLibraries = new Stack<ParseSource>();
          readonly List<DeferredTypeBinding> pendingFieldTypes = new List<DeferredTypeBinding>();
          List<IDeferredItem> deferredUnknowns = new List<IDeferredItem>();
          readonly Dictionary<PVariable, VariableFactory> variableMap = new Dictionary<PVariable, VariableFactory>();
          readonly Dictionary<IPPropertyInfo, SettingItemFactory> propertyMap = new Dictionary<IPPropertyInfo, SettingItemFactory>();
          readonly Dictionary<PType, TypeKindFactory> typeMap = new Dictionary<PType, TypeKindFactory>();
  #endregion
          public readonly bool NotGenerateCode;
  #region Constructor
          public ScriptParser() {
              InitializePhrases();
          }
          public ScriptParser(bool notGenerateCode) {
              this.NotGenerateCode = notGenerateCode;
              InitializePhrases();
          }
          void InitializePhrases() {
              this.fixedPhraseTable = new Dictionary<string, IPhrase>();
              fixedPhraseTable.Add("改行", new 文字列字句片(Environment.NewLine));
              fixedPhraseTable.Add("エンター", new 文字列字句片(Environment.NewLine));
              fixedPhraseTable.Add("タブ", new 文字列字句片("\t"));
              fixedPhraseTable.Add("タブ文字", new 文字列字句片("\t"));
          }
  #endregion
  #region Method
          /// <summary>
          /// 渡されたスクリプトを解析し、種類や手順などのコードを生成します。
          /// </summary>
          /// <param name="source">produireファイルのソース文字列を取得または設定します。</param>
          /// <param name="qualetro">The produire file.</param>
          /// <returns>Success:true, else:false</returns>
          public bool Parse(string source, ProduireFile qualetro) {
              var pluginMgr = new PluginManager();
              return Parse(source, qualetro, pluginMgr);
          }
          /// <summary>
          /// 渡されたスクリプトを解析し、種類や手順などのコードを生成します。
          /// </summary>
          /// <param name="source">produireファイルのソース文字列を取得または設定します。</param>
          /// <param name="qualetro">The produire file.</param>
          /// <param name="pluginManager">プラグインマネージャ。</param>
          /// <returns>Success:true, else:false</returns>
          public bool Parse(string source, ProduireFile qualetro, PluginManager pluginManager) {
              return ParseSource(new ParseSource(source, qualetro), pluginManager);
          }
          internal bool ParseSource(ParseSource material, PluginManager pluginManager) {
              var produireFile = material.SourceFile;
              produireFile.Reset();
              var refCollection = produireFile.References;
              refCollection.Clear();
              refCollection.Add(PluginManager.LoadBaseLibrary());
              LoadedLibraries.Push(material);
              return ParseWithReferences(refCollection , pluginManager, material.GetSymbolTable());
          }
          /// <summary>
          ///  produireファイルを解析します。
          /// </summary>
          public bool Parse(SourceUnit unit) {
              if(unit.IsParsing) {
                  return true;
              }
              unit.IsParsing = true;
              var pluginMgr = new PluginManager();
              pluginMgr.AddPluginPath(unit.SearchPaths);
              var refCollection = unit.References;
              refCollection.Clear();
              refCollection.Add(PluginManager.LoadBaseLibrary());
              for(int i = 0;i < unit.List.Count;i++) {
                  var sp = unit.List[i];
                  if (!sp.Modified) {
                      refCollection.Add(sp.ProduireFile);
                  }
              }
              var createMain = new Tokenizer();
              foreach (var ctx in unit.List) {
                  if (ctx.ProduireFile == null) {
                      ctx.ProduireFile = new ProduireFile(refCollection);
                  } else {
                      ctx.ProduireFile.Reset();
                  }
                  var material = new ParseSource(ctx.Source, ctx.ProduireFile, createMain);
                  LoadedLibraries.Push(material);
                  refCollection.Add(ctx.ProduireFile);
                  ctx.Modified = false;
                  var indexName = ProduireFile.GetIndexName(unit.Primary.ProduireFile.GetAbstrutePath(ctx.ProduireFile.FullPath));
                  ctx.ProduireFile.IndexName = indexName;
              }
              var res = ParseWithReferences(refCollection, pluginMgr, createMain);
              unit.IsParsing = false;
              return res;
          }
          internal bool ParseWithReferences(ReferenceCollection refCollection, PluginManager pluginManager, Tokenizer createMain) {
              var res = true;
              ProdelRevision = ScriptEngine.IreRevision;
              var qualetroList = new LinkedList<GlobalScope>();
              foreach(var ns in PluginManager.GetStandards()) {
                  refCollection.Add(ns);
              }
              refCollection.RegisterReservedVerbs();
              this.AddReservedVerbSymbols(createMain.Lexicon(), refCollection);
              this.AddNamespaceSymbols(refCollection, createMain.Lexicon());
              AddPhraseAliasesToScope(createMain);
              deferredUnknowns = null;
              while (LoadedLibraries.Count != 0) {
                  var material = LoadedLibraries.Pop();
                  foreach (var item in qualetroList) {
                      if (item.CurrentFile().EqualsPath(material.SourceFile.FullPath)) {
                          material = null;
                          break;
                      }
                  }
                  if (material == null) {
                      continue;
                  }
  #region 名前空間の読み込みとユーザー定義種類の登録
                  var qualetro = new GlobalScope(this, material, pluginManager);
                  try {
                      ParseDocument(qualetro);
                  } catch (Exception ex) {
                      ReportParseException(qualetro, ex);
                      res = false;
                  }
                  qualetroList.AddFirst(qualetro);
  #endregion
              }
              this.deferredUnknowns = new ();
              foreach (var qualetro in qualetroList) {
                  if(qualetro == null) {
                      continue;
                  }
                  LoadPluginReferences(qualetro);
  #region 未登録派生型属性紐付け
                  ResolveInheritance(qualetro);
  #endregion
                  refCollection.Add(qualetro.CurrentFile());
                  AddTypeSymbols(createMain.Lexicon(), qualetro.CurrentFile());
              }
              AddReferencedSymbols(refCollection, createMain.Lexicon());
              if (refCollection.Errors.Count > 0) {
                  var errors = new StringBuilder();
                  foreach(var error in refCollection.Errors) {
                      errors.AppendLine(error);
                  }
                  var qualetro = qualetroList.Count > 0 ? qualetroList.First.Value : null;
                  RaiseScriptError("PG-01", errors.ToString(), CodeRange.Empty, qualetro);
              }
              ResolvePendingTypes(refCollection);
              foreach (var qualetro in qualetroList) {
                  if(qualetro == null) {
                      continue;
                  }
                  try {
                      ParseFileBody(qualetro);
                  }catch(Exception ex) {
                      ReportParseException(qualetro, ex);
                      res = false;
                  }
              }
              ResolvePendingVariablesAndCalls();
              ResolvePendingTypes(refCollection);
              this.variableMap.Clear();
              this.typeMap.Clear();
              return res;
          }
          void AddPhraseAliasesToScope(Tokenizer createMain) {
              foreach(var item in fixedPhraseTable) {
                  createMain.Lexicon().AddPhrase(FixedPhraseFactory.Instance, item.Key);
              }
          }
          void AddNamespaceSymbols(ReferenceCollection refCollection, PhraseLexicon mem) {
              foreach (var ns in refCollection.Namespaces.GetList()) {
                  AddTypeSymbols(mem, ns);
              }
          }
          void AddTypeSymbols(PhraseLexicon mem, IPNamespace ns) {
              foreach(var type in ns.Types.GetList()) {
                  if(type == null) {
                      continue;
                  }
                  if (string.IsNullOrEmpty(type.Name)) {
                      continue;
                  }
                  if (type is GlobalConstruct) {
                      continue;
                  }
                  if (type.IsTemporary) {
                      continue;
                  }
                  mem.AddPhrase(GetTypeWrapper(type), type.Name);
              }
          }
          void ResolvePendingTypes(ReferenceCollection refCollection) {
              foreach (var item in pendingFieldTypes) {
                  var type = refCollection.GetProduireType(item.TypeName);
                  if (type != null) {
                      item.pendingType.SetPendingType(type);
                      refCollection.CollectReferences(type);
                      continue;
                  }
                  if (item.pendingType is IStatement) {
                      ReportParseError("PD-01", item.TypeName + "という種類は宣言されていないか存在しません。", item.context, item.pendingType as IStatement);
                  } else if (item.pendingType is ICodeElement) {
                      RaiseScriptError("PD-02", item.TypeName + "という種類は宣言されていないか存在しません。", (item.pendingType as ICodeElement).Range, item.context);
                  }
              }
              pendingFieldTypes.Clear();
          }
          void ResolvePendingVariablesAndCalls() {
              foreach (var item in deferredUnknowns) {
                  if (item is DeferredUnknownItem) {
                      var v = (DeferredUnknownItem)item;
                      if (TryFindVariable(v.context, v.Token.ActualText, out var vp)) {
                          v.Token.SetActualVariable(vp);
                      } else if (v.context.CurrentFile().isModified) {
  #region 宣言されていない変数が使われています。
                          var emsg = $"宣言されていない変数が使われています。";
                          var epp = CreateParseError("PE-01", emsg, v.context, v.Token);
                          v.Token.SetActualPhrase(epp);
  #endregion
                      }
                      continue;
                  }
              }
              foreach (var item in deferredUnknowns) {
                  if (item is DynamicCallEntry) {
                      var v = (DynamicCallEntry)item;
                      var expr = ProcedureCallExpression.CreateCall(v.Call.Expression, v.context);
                      if(expr is StaticCallExpression) {
                          v.Call.SetResolvedMethod(expr.MethodInfo);
                      }
                  }
              }
              deferredUnknowns.Clear();
          }
          internal ブロック句 ParseBlock(string endWord, ScopeBase qualetro) {
              EnsureScopeInitialized(qualetro);
              var createFile = qualetro.GetCallFrame();
              AddTypeMembers(qualetro.Construct(), createFile.Lexicon(), qualetro);
              AddBlockSymbols(qualetro, createFile.Lexicon());
              var enumer1 = createFile.Begin(endWord);
              if (!enumer1.MoveNext()) {
                  return null;
              }
              ReturnTypeScope ctx = new ReturnTypeScope(qualetro);
              var list = new StatementCollection();
              while (!enumer1.IsEnd()) {
                  if(CopyIndentedLines(enumer1, list) != -1) {
                      continue;
                  }
                  if(!ParseCodeElements(list, enumer1, ctx)) {
                      break;
                  }
              }
              RemoveBlockSymbols(qualetro, createFile.Lexicon());
              RemoveTypeMembers(qualetro.Construct(), createFile.Lexicon(), qualetro);
              var block = new ブロック句(list, null, null, ctx.variables);
              block.SetEndWord(endWord);
              return block;
          }
          void EnsureScopeInitialized(ScopeBase qualetro) {
              var createMain = qualetro.GetCallFrame();
              if (createMain == null) {
                  createMain = new Tokenizer();
                  AddReservedVerbSymbols(createMain.Lexicon(), qualetro.References());
                  LoadPluginReferences(qualetro);
                  AddNamespaceSymbols(qualetro.References(), createMain.Lexicon());
                  AddPhraseAliasesToScope(createMain);
                  qualetro.References().RegisterReservedVerbs();
                  AddReferencedSymbols(qualetro.References(), createMain.Lexicon());
                  qualetro.SetCallFrame(createMain);
              }
          }
          void AddBlockSymbols(ScopeBase qualetro, PhraseLexicon mem) {
              if (qualetro.CurrentProcedure() != null) {
                  foreach (var item in qualetro.CurrentProcedure().LocalVariables) {
                      mem.AddPhrase(GetVariableWrapper(item), item.Name);
                  }
              }
              foreach (var item in qualetro.LocalScope().GetVariableKeys()) {
                  if (item.IsAllocated) {
                      continue;
                  }
                  mem.AddPhrase(GetVariableWrapper(item), item.Name);
              }
              if(qualetro.ParentScope() != null) {
                  AddBlockSymbols(qualetro.ParentScope(), mem);
              }
          }
          void RemoveBlockSymbols(ScopeBase qualetro, PhraseLexicon mem) {
              if (qualetro.ParentScope() != null) {
                  RemoveBlockSymbols(qualetro.ParentScope(), mem);
              }
              foreach (var item in qualetro.LocalScope().GetVariableKeys()) {
                  if (item.IsAllocated) {
                      continue;
                  }
                  if (!mem.Contains(item.Name)) {
                      continue;
                  }
                  mem.Remove(item.Name);
              }
              if (qualetro.CurrentProcedure() != null) {
                  foreach (var item in qualetro.CurrentProcedure().LocalVariables) {
                      mem.Remove(item.Name);
                  }
              }
          }
          void AddReservedVerbSymbols(PhraseLexicon mem, ReferenceCollection refCollection) {
              var list = new List<string>();
              foreach(var item in refCollection.VerbList) {
                  if(item is 予約動詞語) {
                      AddVerbForms(mem, item);
                      item.EnumerateParticles(list);
                  }
              }
              for(int i = 0;i < list.Count;i++) {
                  if (!mem.Contains(list[i])) {
                      mem.AddPhrase(ParticleTokenFactory.Instance, list[i]);
                  }
              }
          }
          void AddReferencedSymbols(ReferenceCollection refCollection, PhraseLexicon mem) {
              foreach (var ns in refCollection.Namespaces.GetList()) {
                  bool isAliLibrary = (ns is PNamespacePlugin && (ns as PNamespacePlugin).IsBaseLibrary);
                  bool isAlias = refCollection.ReferringNsList.Contains(ns);
                  foreach (var type in ns.Types.GetList()) {
                      if (string.IsNullOrEmpty(type.Name)) {
                          continue;
                      }
                      if (type.IsTemporary) {
                          continue;
                      }
                      if(type is Construct || isAliLibrary || isAlias || type.IsGlobalClass || (isAlias && typeof(ProduireEventArgs).IsAssignableFrom(type.ManagedType))) {
                          refCollection.CollectReferences(type);
                          continue;
                      }
                      if (type.InheritType != null) {
                          if (!type.IsEnum) {
                              if (refCollection.ReferringTypeList.Contains(type.InheritType)) {
                                  refCollection.CollectReferences(type);
                              }
                          }
                      }
                  }
              }
              AddVerbSymbols(refCollection, mem);
              var props = new Dictionary<string, MemberCandidates>();
              foreach(var type in refCollection.ReferringTypeList) {
                  if (string.IsNullOrEmpty(type.Name)) {
                      continue;
                  }
                  if (type.IsEnum) {
                      continue;
                  }
                  foreach (var prop in type.Properties) {
                      MemberCandidates pl;
                      if (!props.TryGetValue(prop.Key, out pl)) {
                          pl = new MemberCandidates();
                          props[prop.Key] = pl;
                          mem.AddPhrase(pl, prop.Key);
                      }
                      pl.AddProperty(prop.Value);
                  }
                  var events = type.GetEventNames();
                  if(events != null) {
                      for(int i = 0;i < events.Length;i++) {
                          mem.AddPhrase(EventProcedureFactory.Instance, events[i]);
                      }
                  }
                  if (type.Fields != null) {
                      foreach (var field in type.Fields) {
                          if(field is フィールド変数定義) {
                              MemberCandidates pl;
                              if (!props.TryGetValue(field.Name, out pl)) {
                                  pl = new MemberCandidates();
                                  props[field.Name] = pl;
                                  mem.AddPhrase(pl, field.Name);
                              }
                              pl.AddField(field);
                          }
                      }
                  }
              }
              foreach (var type in refCollection.ReferringTypeList) {
                  if (string.IsNullOrEmpty(type.Name)) {
                      continue;
                  }
                  if (type is GlobalConstruct) {
                      continue;
                  }
                  if (type.IsEnum) {
                      var enm = type as PTypeEnum;
                      mem.AddMatcherPhrases(new EnumFactory(enm), enm.GetNames());
                  } else {
                      mem.AddPhrase(GetTypeWrapper(type), type.Name);
                  }
              }
              foreach (var t in refCollection.ConstTables) {
                  mem.AddMatcherPhrases(ConstantValueFactory.Instance, t.GetNames());
              }
          }
          void AddVerbSymbols(ReferenceCollection refCollection, PhraseLexicon mem) {
              refCollection.RefreshVerbs(false);
              var list = new List<string>();
              foreach (var item in refCollection.VerbList) {
                  AddVerbForms(mem, item);
                  item.EnumerateParticles(list);
              }
              for (int i = 0; i < list.Count; i++) {
                  var particle = list[i];
                  if (!mem.Contains(particle)) {
                      if(StringUtils.IsHiraganaOnly(particle)) {
                          mem.AddPhrase(ParticleTokenFactory.Instance, particle);
                      } else {
                          mem.AddPhrase(CounterParticleFactory.Instance, particle);
                      }
                  }
              }
              foreach (var item in refCollection.VerbList) {
                  if(item is 予約動詞語) {
                      foreach(var cm in (item as 予約動詞語).GetFormalComplements()) {
                          if (!mem.Contains(cm)) {
                              mem.AddPhrase(FormalComplementFactory.Instance, cm);
                          }
                      }
                  }
                  foreach (var method in item.Overloads) {
                      foreach (var comp in method.Complements) {
                          if (comp is IOrdinalComplement) {
                              var word = (comp as IOrdinalComplement).OrdinalParticle.MeasureWord;
                              if (!word.EndsWith("目")) {
                                  word += "目";
                              }
                              mem.AddPhrase(CounterWordFactory.Instance, word);
                          } else if (comp is 形式補語定義) {
                              var name = (comp as 形式補語定義).NamePart;
                              if (!mem.Contains(name)) {
                                  mem.AddPhrase(FormalComplementFactory.Instance, name);
                              }
                          }
                      }
                  }
              }
          }
          void LoadPluginReferences(IVariableTable qualetro) {
              var produireFile = qualetro.CurrentFile();
              var refCollection = produireFile.References;
              var pluginManager = qualetro.Plugins();
              foreach (var plgRef in produireFile.Plugins) {
                  PNamespacePlugin ns2 = pluginManager.Load(plgRef.FileName, false);
                  if(ns2 == null) {
                      continue;
                  }
                  if (ns2.IsComplete) {
                      continue;
                  }
                  ns2.LoadTypes(false);
                  refCollection.Add(ns2);
              }
              foreach (var ns in produireFile.References) {
                  if (ns is PNamespacePlugin) {
                      var ns2 = ns as PNamespacePlugin;
                      if (ns2.IsComplete) {
                          continue;
                      }
                      ns2.LoadTypes(false);
                  }
              }
          }
          void AddVerbForms(PhraseLexicon mem, 動詞語 verb) {
              var w = verb.GetVerbHandler();
              if (verb is 名詞手順語) {
                  mem.AddPhrase(w, verb.Name);
                  return;
              }
              if (verb is 活用動詞語) {
                  var v = verb as 活用動詞語;
                  string original = verb.Name;
                  string original2 = verb.ShortName;
                  if(original2 != original) {
                      if(!string.IsNullOrEmpty(original2)) {
                          mem.AddPhrase(w, original2);
                          if (PoliteStyle) {
                              mem.AddPhrase(w, "お" + original2);
                          }
                      }
                  }
                  mem.AddPhrase(w, original);
                  if (PoliteStyle) {
                      mem.AddPhrase(w, "ご" + original);
                  }
                  var isReserved = IsSpecialReservedVerb(verb);
                  if(!verb.Overloads.IsNounForm) {
                      var s1 = v.ConnectForm;
                      if (s1 != null) {
                          mem.AddPhrase(v.ContinuativeFactory, s1);
                      }
                      var s11 = v.ConnectShortForm;
                      if (s11 != null) {
                          mem.AddPhrase(v.ShortContinuativeFactory, s11);
                      }
                      var s12 = v.ProgressForm;
                      if (s12 != null) {
                          mem.AddPhrase(v.AdverbialFactory, s12);
                      }
                  }
                  var s2 = v.NegativeForm;
                  if (s2 != null) {
                      mem.AddPhrase(v.NegatedFactory, s2);
                      if (!isReserved) {
                          var s3 = v.NotSuppositionForm;
                          if (s3 != null) {
                              mem.AddPhrase(v.NegatedConditionalFactory, s3);
                          }
                      }
                  }
                  if (!isReserved) {
                      var s4 = v.SuppositionForm;
                      if (s4 != null) {
                          mem.AddPhrase(v.ConditionalFactory, s4);
                      }
                  }
                  var s5 = v.NominalizedForm;
                  if (s5 != null) {
                      mem.AddPhrase(v.NominalizedFactory, s5);
                  }
                  var s6 = v.PastForm;
                  if (s6 != null) {
                      mem.AddPhrase(v.PastFactory, s6);
                      mem.AddPhrase(v.ConditionalFactory, s6 + "ら");
                  }
                  var s7 = v.ImperativeForm;
                  if (s7 != null) {
                      mem.AddPhrase(w, s7);
                  }
                  var s9 = v.ImperativeForm2;
                  if (s9 != null) {
                      mem.AddPhrase(w, s9);
                  }
              }
          }
          bool IsSpecialReservedVerb(動詞語 verb) {
              if(verb is 予約動詞語) {
                  var r = ((予約動詞語)verb).VerbType;
                  if(r == ReservedVerbs.つづけて処理する || r == ReservedVerbs.初期化する || r == ReservedVerbs.解放する || r == ReservedVerbs.閉じる) {
                      return true;
                  }
              }
              return false;
          }
          static void AddVerbFormsWithHonorific(PhraseLexicon mem, 動詞語 verb, bool isJapanese) {
              if (verb is 名詞手順語) {
                  mem.RemoveTokenType<VerbTokenFactoryBase>(verb.Name);
                  return;
              }
              if (verb is 活用動詞語) {
                  var v = verb as 活用動詞語;
                  var s7 = v.ImperativeForm2;
                  if (s7 != null) {
                      mem.RemoveTokens<VerbTokenFactoryBase>(s7);
                  }
                  var s6 = v.ImperativeForm;
                  if (s6 != null) {
                      mem.RemoveTokens<VerbTokenFactoryBase>(s6);
                  }
                  var s5 = v.PastForm;
                  if (s5 != null) {
                      var w2 = s5 + "ら";
                      if (w2 != null) {
                          mem.RemoveTokenType<ConditionalVerbFactory>(w2);
                      }
                      mem.RemoveTokens<PastVerbFactory>(s5);
                  }
                  var s4 = v.NominalizedForm;
                  if (s4 != null) {
                      mem.RemoveTokens<NominalizedVerbFactory>(s4);
                  }
                  var s3 = v.SuppositionForm;
                  if (s3 != null) {
                      if (mem.Contains(s3)) {
                          mem.RemoveTokenType<ConditionalVerbFactory>(s3);
                      }
                  }
                  var s2 = v.NegativeForm;
                  if (s2 != null) {
                      var s22 = v.NotSuppositionForm;
                      if (s22 != null) {
                          mem.RemoveTokenType<NegatedConditionalVerbFactory>(s22);
                      }
                      mem.RemoveTokenType<NegatedVerbFactory>(s2);
                  }
                  var s1 = v.ProgressForm;
                  if (s1 != null) {
                      mem.RemoveTokenType<AdverbialVerbFactory>(s1);
                  }
                  var s11 = v.ConnectShortForm;
                  if (s11 != null) {
                      mem.RemoveTokenType<ShortContinuativeVerbFactory>(s11);
                  }
                  var s12 = v.ConnectForm;
                  if (s12 != null) {
                      mem.RemoveTokenType<ContinuativeVerbFactory>(s12);
                  }
                  var v2 = verb.Name;
                  if (isJapanese) {
                      mem.RemoveTokens<VerbTokenFactoryBase>("ご" + v2);
                  }
                  mem.RemoveTokens<VerbTokenFactoryBase>(v2);
                  var v1 = verb.ShortName;
                  if (v1 != v2) {
                      if (isJapanese) {
                          mem.RemoveTokens<VerbTokenFactoryBase>("お" + v1);
                      }
                      mem.RemoveTokens<VerbTokenFactoryBase>(v1);
                  }
              }
          }
          void ResolveInheritance(IVariableTable qualetro) {
              var produireFile = qualetro.CurrentFile();
              foreach(var type in produireFile.Constructs.Values) {
                  if(type.IsEnum) {
                      continue;
                  }
                  var construct = type as Construct;
                  var implIre = construct.GetPhrases();
                  if (implIre != null) {
                      var impls = new List<PType>();
                      for (int i = 0; i < implIre.Count; i++) {
                          var impl = implIre[i];
                          var x = ResolvePType(impl, produireFile);
                          if (x == null) {
                              ReportParseError("PD-03", impl.ActualText + "という種類は見つかりません", qualetro, (IStatement)impl);
                              continue;
                          }
                          if (!x.IsInterface) {
                              ReportParseError("PD-04", "『" + x.Name + "』種類は、すでに実装されている種類であるため、実装できません。『継承する』文で指定して下さい。", qualetro, (IStatement)impl);
                              continue;
                          }
                          if(x.IsInherit(construct)) {
                              ReportParseError("PD-05", "『" + x.Name + "』種類は『" + construct.Name + "』を継承または実装しているため、継承関係が循環しています。", qualetro, (IStatement)impl);
                              continue;
                          }
                          CheckInterfaceProcedures(construct, x, qualetro);
                          impls.Add(x);
                      }
                      if (impls.Count > 0) {
                          construct.SetImplements(impls.ToArray());
                      }
                  }
                  if (construct.InheritType == null && construct.InheritTypePhrase != null) {
                      var inheritPhrase = construct.InheritTypePhrase;
                      var x = ResolvePType(inheritPhrase, produireFile);
                      if (x == null) {
                          ReportParseError("PD-06", inheritPhrase.ActualText + "という種類は見つかりません", qualetro, (IStatement)inheritPhrase);
                          continue;
                      }
                      if (x.IsInterface) {
                          ReportParseError("PD-07", "『" + x.Name + "』種類は、実装なし種類であるため、継承できません。『実装する』文で指定して下さい。", qualetro, (IStatement)inheritPhrase);
                          continue;
                      }
                      if(x.IsInherit(construct)) {
                          ReportParseError("PD-08", "『" + x.Name + "』種類は『" + construct.Name + "』を継承しているため、継承関係が循環しています。", qualetro, (IStatement)inheritPhrase);
                          continue;
                      }
                      construct.SetInheritance(x);
                  }
              }
          }
          void CheckInterfaceProcedures(Construct construct, PType impl, IVariableTable qualetro) {
              if(!(impl is Construct)) {
                  return;
              }
              var iface = impl as Construct;
              foreach(var procedure in iface.Procedures) {
                  var ifaceSign = procedure.GetSignature(true);
                  var exists = false;
                  foreach(var p2 in construct.Procedures) {
                      if(p2.GetSignature(true) == ifaceSign) {
                          exists = true;
                          break;
                      }
                  }
                  if(!exists) {
                      RaiseScriptError("PD-09", "種類『" + construct.Name + "』は、" + iface.Name + "の手順『" + ifaceSign + "』を実装していません。", construct.NamePhrase.Range, qualetro);
                  }
              }
          }
          void ReportParseException(GlobalScope qualetro, Exception ex) {
              RaiseScriptError("PG-99", "プログラムの解析中に問題が発生しました。\n" + "文法に誤りがないか、指定した値が正しいか、確認してください。\n" + "文法や使い方が正しいにもかかわらず、このエラーが表示される場合は、不具合の可能性があります。\n" + "発生した例外:\n"+ ex.ToString(), CodeRange.Empty, qualetro);
          }
          void ParseFileBody(GlobalScope qualetro) {
              var enumer1 = qualetro.GetSymbols().Begin(qualetro.GetSource().GetSourceText());
              var global = qualetro.CurrentFile().Global;
              var entryCode = global.EntryCode;
              var ctx = new ProcedureScope2(entryCode, qualetro);
              foreach (var type in qualetro.CurrentFile().References.Namespaces.Values) {
                  if (type is ProduireFile) {
                      foreach (var mg in (type as ProduireFile).Global.FieldVariables) {
                          ctx.AddVariableSymbol(mg);
                      }
                  }
              }
              bool isG = true;
              bool isIntro = false;
              bool isGlobalConstruct = true;
              var qualetroAux = global.CodeList;
              enumer1.MoveNext();
              ParseCommentText(enumer1, entryCode.Statements);
              while (!enumer1.IsEnd()) {
                  ICodeElementCollection col;
                  if (isGlobalConstruct) {
                      col = ctx.CurrentProcedure2.Statements;
                  } else {
                      col = qualetroAux;
                  }
                  var state = CopyIndentedLines(enumer1, col);
                  if (state == 0) {
                      continue;
                  } else if(state > 0) {
                      #region 終わり/閉じたら の無効化
                      if (TryParseVerb(enumer1, ReservedVerbs.終わり, out var e)) {
                          var message2 = "終わりに対する種類または手順の始まりがありません";
                          var pp = CreateParseError("PS-07", message2, qualetro, e);
                          if (isG) {
                              entryCode.Statements.Add(pp);
                          } else {
                              qualetroAux.Add(pp);
                          }
                          continue;
                      }
                      #endregion
                      continue;
                  }
                  var x = qualetro.GetSource().GetScope(enumer1);
                  if (x is ProcedureScope2) {
                      var def2 = x as ProcedureScope2;
                      qualetroAux.Add(def2.CurrentProcedure2);
                      ParseProcedure(def2, enumer1);
                      isG = false;
                      isGlobalConstruct = false;
                  } else if(x is ConstructScope) {
                      var def3 = x as ConstructScope;
                      qualetroAux.Add(def3.Construct());
                      ParseTypeBody(def3, enumer1);
                      isG = false;
                      isGlobalConstruct = false;
                  } else if (x is PropertyScope) {
                      var ctx2 = x as PropertyScope;
                      qualetroAux.Add(ctx2.PropertyBody);
                      ParsePropertyBody(ctx2, enumer1);
                      isG = false;
                      isGlobalConstruct = false;
                  } else if (x is GlobalScope) {
                      var nsPrt = (x as GlobalScope).CurrentNamespace;
                      qualetroAux.Add(nsPrt);
                      ParseNamespaceBody(nsPrt, qualetro, enumer1);
                      isG = false;
                      isGlobalConstruct = false;
                  } else if (isG || !isIntro || isGlobalConstruct) {
                      if (isG && enumer1.IsPhrase(PhraseTypes.米印字句)) {
                          var annotation = AddAnnotation(enumer1, qualetro.Construct());
                          col.Add(annotation);
                      } else if (enumer1.IsSymbolKind(ParseStage.Middle)) {
                          entryCode.Statements.Add(CreateParseError("PE-10", "\"』\"に対応する\"『\"" + ParseErrorPhrase.MissingError, qualetro, enumer1.GetToken()));
                          enumer1.MoveNext();
                      } else {
                          if (!isIntro) {
                              if (entryCode.Statements.Count > 0) {
                                  qualetroAux.InsertRange(0, entryCode.Statements);
                                  entryCode.Statements.Clear();
                              }
                              qualetroAux.Remove(entryCode);
                              qualetroAux.Add(entryCode);
                              isIntro = true;
                              isGlobalConstruct = true;
                          }
                          ParseCodeElements(entryCode.Statements, enumer1, ctx);
                          #region キーワードを使ってはいけません
                          if (enumer1.HasToken<KeywordToken>()) {
                              entryCode.Statements.Add(CreateParseError("PE-03", "ここに書くことができない予約語です。", qualetro, enumer1.GetToken()));
                              enumer1.MoveNext();
                          }
                          #endregion
                      }
                  } else if (IsSeparator(enumer1)) {
                      qualetroAux.Add(enumer1.GetToken());
                      enumer1.MoveNext();
                  } else {
  #region ここには記述できません
                      qualetroAux.Add(ReadErrorStatement(enumer1, "PE-11", ParseErrorPhrase.DefinitionFollowError, qualetro));
  #endregion
                  }
              }
          }
          アノテーション文 AddAnnotation(TokenCursor enumer, IDeclarationCode node) {
              var comment = ParseAnnotation(enumer);
              node.AnnotationList.Add(comment);
              return comment;
          }
  #endregion
      }
  }
