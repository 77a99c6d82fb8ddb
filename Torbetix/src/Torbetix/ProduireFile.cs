/*
 * Holds one script file as an in-memory model. Global.CodeList is the file's top-level code, and
 * the Constructs collection contains Global plus every construct created. Referenced plugins and
 * assemblies, resources, encoding and newline settings are also kept here. Load hands parsing to
 * ScriptParser; CreateConstruct adds a construct to both Constructs and Global.CodeList, and
 * Remove takes it out of both, so the two stay in step. Position queries delegate to CodeList
 * search helpers with comparers, while GetElementFromLine walks the lists itself to map a file
 * line to a construct, procedure and local line. Reset clears what was built and re-adds Global.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix
{
    /// <summary>
    /// スクリプトファイルを表すクラスです。
    /// </summary>
    public sealed class ProduireFile : IPNamespace
    {
        /// <summary>
        /// Backing field for TextEncoding; the constructor sets it to UTF-8.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Encoding textEncoding;

        /// <summary>
        /// Backing field for NewLine. It starts at the enum's zero value, and NewLineString maps
        /// that value through its switch.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        NewLineMode newLine;

        /// <summary>
        /// このファイルのフルパスを表します。
        /// </summary>
        public string FullPath = "";

        /// <summary>
        /// コンストラクトを列挙します。
        /// </summary>
        public readonly PTypeCollection Constructs = new PTypeCollection();

        /// <summary>
        /// 大域コンストラクトを取得します。
        /// </summary>
        public readonly GlobalConstruct Global;

        /// <summary>
        /// 参照している拡張機能を列挙します。
        /// </summary>
        public readonly ReferedPluginCollection Plugins = new ReferedPluginCollection();

        /// <summary>
        /// 使用するリソースを列挙します。
        /// </summary>
        public readonly IQualetroResource Resources;

        /// <summary>
        /// 定型句
        /// </summary>
        public readonly Dictionary<string, IPhrase> ConstTemplates = new Dictionary<string, IPhrase>();

        internal bool isModified;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProduireFile() : this(null)
        {
            // The parameterless constructor adds the base library after the chained constructor
            // has created an empty reference collection; the other constructors use the references
            // exactly as passed.
            references.Add(PluginManager.LoadBaseLibrary());
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProduireFile(ReferenceCollection references) : this(references, null)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="reference">予め参照しておくコレクション</param>
        public ProduireFile(ReferenceCollection references, IQualetroResource resource)
        {
            // A null collection is replaced by an empty one, so References is never null.
            if (references == null)
            {
                references = new ReferenceCollection();
            }

            // Global is owned by this file and registered in Constructs at once; Reset restores
            // the same state.
            Global = new GlobalConstruct(this);
            Constructs.Add(Global);
            textEncoding = Encoding.UTF8;
            // Without a supplied resource a DesignerResource is used, so Resources is set after
            // construction.
            if (resource == null)
            {
                Resources = new DesignerResource();
            }
            else
            {
                Resources = resource;
            }
            this.references = references;
            // New files take the engine's current revision, which IreRevision can change later.
            irVersion = ScriptEngine.IreRevision;
        }

        /// <summary>
        /// ファイルから構文木とコードを作成します。
        /// </summary>
        public static ProduireFile Load(string fullPath)
        {
            // A new ScriptParser is used for each call, and the returned file is whatever the
            // parser built.
            var parser = new ScriptParser();
            return parser.ParseFrom(fullPath);
        }

        /// <summary>
        /// コンストラクトを取得します。
        /// </summary>
        /// <param name="name">コンストラクト名</param>
        /// <returns>探すコンストラクト</returns>
        public Construct GetConstruct(string name)
        {
            // Returns null both when the name is missing and when the name maps to a type that is
            // not a Construct.
            if (TryGetConstruct(name, out Construct result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// コンストラクトを取得します。
        /// </summary>
        /// <param name="name">コンストラクト名</param>
        /// <returns>探すコンストラクト</returns>
        public bool TryGetConstruct(string name, out Construct construct)
        {
            // A name found in Constructs gives true even if the type is not a Construct; in that
            // case construct is null.
            if (Constructs.TryGetValue(name, out PType type))
            {
                construct = type as Construct;
                return true;
            }

            construct = null;
            return false;
        }

        /// <summary>
        /// コンストラクトを配列で取得します。
        /// </summary>
        /// <returns>コンストラクト型配列</returns>
        public Construct[] GetConstructs()
        {
            // Collects from Global.CodeList rather than Constructs, so the result follows code
            // order and does not include Global itself.
            var result = new List<Construct>();

            foreach (var item in Global.CodeList)
            {
                if (item is Construct)
                {
                    result.Add(item as Construct);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// このファイルの位置を基準にして絶対パスを取得します。
        /// </summary>
        public string GetAbstrutePath(string fullPath)
        {
            // An unsaved file, whose FullPath is empty, resolves the given path against an empty
            // base directory.
            return FileUtils.GetAbsolutePath((FullPath.Length == 0) ? "" : Path.GetDirectoryName(FullPath), fullPath);
        }

        /// <summary>
        /// Builds a construct with a leading newline element and a block end of the 種類 kind, but
        /// registers it nowhere; both public callers add it to Constructs and to the code list.
        /// </summary>
        Construct createConstruct(string name)
        {
            var result = new Construct(this, name);

            // 改行を作る
            result.CodeList.Add(ModelBuilder.NewLine());

            // EndModelの作成
            result.BlockEnd = ModelBuilder.BlockEnd(BlockTypes.種類, result);

            return result;
        }

        /// <summary>
        /// コンストラクトの型情報、構文木を作成します。
        /// </summary>
        /// <param name="name">クラス名。</param>
        public Construct CreateConstruct(string name)
        {
            Construct result = createConstruct(name);
            Constructs.Add(result);
            // Appended after all existing global code.
            Global.CodeList.Add(result);
            return result;
        }

        /// <summary>
        /// コンストラクトの型情報、構文木を作成します。
        /// </summary>
        /// <param name="name">クラス名。</param>
        public Construct CreateConstruct(string name, int index)
        {
            Construct result = createConstruct(name);
            Constructs.Add(result);
            // その大域のコードリスト
            var codeList = Global.CodeList;

            // Index 0 means "insert after the leading run of non-procedure items and はじめ
            // procedures". For example, with [declaration, はじめ, procedure X] the loop stops at X
            // with index 2, so the construct goes just before X. If no other procedure exists,
            // index reaches Count and the construct is appended. Any other index is used as given,
            // and Insert throws if it is negative or greater than Count.
            if (index == 0)
            {
                for (int i = 0; i < codeList.Count; i++)
                {
                    var p = codeList[i] as Procedure;
                    if (p != null && p.Kind != Procedure.ProcedureKinds.はじめ)
                    {
                        break;
                    }
                    index++;
                }
            }

            codeList.Insert(index, result);

            return result;
        }

        /// <summary>
        /// ビルドした構文木を消去します。
        /// </summary>
        internal void Reset()
        {
            // Constructs is cleared and Global re-added, so lookups after a reset still find the
            // global construct.
            Plugins.Clear();
            Global.Clear();
            Constructs.Clear();
            Constructs.Add(Global);

            if (Resources != null)
            {
                Resources.Clear();
            }
        }

        /// <summary>
        /// 位置オブジェクトを取得します。
        /// </summary>
        public ICodeElement GetElementFromPosition(int position)
        {
            // The two overloads search the global code list: this one with a character-offset
            // comparer, the next with a line/row comparer.
            return CodeList.FindElementAt(new CharPositionComparer(position));
        }

        /// <summary>
        /// 位置オブジェクトを取得します。
        /// </summary>
        public ICodeElement GetElementFromPosition(int lineNo, int row)
        {
            return CodeList.FindElementAt(new LineRowPositionComparer(lineNo, row));
        }

        /// <summary>
        /// 指定位置のステートメントを返します。
        /// </summary>
        public IStatement GetStatementFrom(int lineNo, int rowNo)
        {
            return CodeList.FindStatementAt(new LineRowPositionComparer(lineNo, rowNo));
        }

        /// <summary>
        /// 指定位置にあるステートメントを返します。
        /// </summary>
        public IStatement GetStatementFromPosition(int position)
        {
            return CodeList.FindStatementAt(new CharPositionComparer(position));
        }

        /// <summary>
        /// 指定位置にあるコードを返します。
        /// </summary>
        public void GetElementFromLine(int lineNo, out Procedure procedure, out Construct construct, out int localLineNo)
        {
            // Starts from the global construct, its entry code and the unchanged line number. The
            // loop then moves these forward past each item that starts before the line.
            localLineNo = lineNo;
            construct = Global;
            procedure = construct.EntryCode;
            CodeElementCollection codeList = CodeList;

            for (int i = 0; i < codeList.Count; i++)
            {
                ICodeElement item = codeList[i];
                CodeRange range = item.Range;

                // Constructs and procedures whose start line is -1 are skipped, but declarations
                // are not checked for -1.
                if (item is Construct)
                {
                    // コンストラクトならば、範囲内であるか
                    if (range.Start.LineNo != -1)
                    {
                        // A construct starting exactly on the target line stops the scan because
                        // of <=, whereas a procedure on its own first line is selected because of
                        // <.
                        if (lineNo <= range.Start.LineNo)
                        {
                            break;
                        }
                        else
                        {
                            // Entering a construct clears procedure, so findProperty below can
                            // resolve the construct's members.
                            construct = (Construct)item;
                            procedure = null;
                        }
                    }
                }
                else if (item is Procedure)
                {
                    // 大域コードならば、範囲内であるか
                    if (range.Start.LineNo != -1)
                    {
                        if (lineNo < range.Start.LineNo)
                        {
                            break;
                        }
                        else
                        {
                            construct = Global;
                            procedure = (Procedure)item;
                        }
                    }
                }
                else // 宣言
                {
                    if (lineNo <= range.Start.LineNo)
                    {
                        break;
                    }
                    else
                    {
                        // A line after a declaration returns to Global but keeps whatever
                        // procedure was selected last.
                        construct = Global;
                    }
                }
            }

            // これだけでは、コンストラクトやProcedureの開始タグを指しているとき一行ずれる
            if (procedure != null)
            {
                if ((construct is GlobalConstruct) == false || procedure.Kind != Procedure.ProcedureKinds.はじめ)
                {
                    localLineNo = lineNo - procedure.Range.Start.LineNo;
                }
            }
            else if (construct != null)
            {
                // Offset from the construct's first line; findProperty may replace it below.
                localLineNo = lineNo - construct.Range.Start.LineNo;
            }

            // Members are searched only when a non-global construct was selected and no procedure
            // was chosen.
            if (procedure == null && (construct is GlobalConstruct) == false)
            {
                var constructCodeList = construct.CodeList;
                procedure = findProperty(lineNo, construct.Range, ref localLineNo, constructCodeList);
            }
        }

        /// <summary>
        /// 指定位置にあるプロパティプロパティを探します。
        /// </summary>
        Procedure findProperty(
            int lineNo, CodeRange constructRange, ref int localLineNo, CodeElementCollection constructCodeList)
        {
            // Walks a code list in order, keeping the last procedure that starts at or before
            // lineNo together with its local offset. A property recurses into its own list. Any
            // other element resets to no procedure, with an offset from the enclosing range.
            Procedure current = null;

            for (int i = 0; i < constructCodeList.Count; i++)
            {
                ICodeElement item = constructCodeList[i];
                CodeRange range = item.Range;

                if (item is Procedure)
                {
                    if (range.Start.LineNo != -1)
                    {
                        if (lineNo < range.Start.LineNo)
                        {
                            break;
                        }

                        current = item as Procedure;
                        localLineNo = lineNo - current.Range.Start.LineNo;
                    }
                }
                else if (item is PropertyProcedure)
                {
                    var pProc = item as PropertyProcedure;

                    // プロパティ宣言の前なら終了
                    if (lineNo < range.Start.LineNo)
                    {
                        break;
                    }

                    // The recursive result replaces current, even when it is null because no inner
                    // procedure matched.
                    current = findProperty(lineNo, pProc.Range, ref localLineNo, pProc.CodeList);
                }
                else
                {
                    if (lineNo < range.Start.LineNo)
                    {
                        break;
                    }

                    current = null;
                    localLineNo = lineNo - constructRange.Start.LineNo;
                }
            }

            return current;
        }

        /// <summary>
        /// 指定位置より前にある句を返します。
        /// </summary>
        public IPhrase[] GetPhrasesBefore(int lineNo, int rowNo)
        {
            // Returns null when the statement at the position is not a phrase container, which
            // includes the case where no statement is found.
            IStatement stmt = GetStatementFrom(lineNo, rowNo);

            if (stmt is IPhraseContainer)
            {
                var start = new LineRowPositionComparer(lineNo, rowNo);
                var result = new List<IPhrase>();

                foreach (IPhrase item in (stmt as IPhraseContainer).Phrases)
                {
                    // Phrases are treated as being in source order: the first phrase after the
                    // position ends the scan.
                    if (start.Compare(item) < 0)
                    {
                        break;
                    }

                    // A container phrase that encloses the position is opened, and its inner
                    // phrases are added instead of the container; other phrases are added whole.
                    if (item is IPhraseContainer && start.HitTest(item))
                    {
                        AddPhrases(result, item as IPhraseContainer, start);
                    }
                    else
                    {
                        result.Add(item);
                    }
                }

                return result.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Applies the same rule recursively to nested containers, appending into the shared result
        /// list.
        /// </summary>
        void AddPhrases(List<IPhrase> result, IPhraseContainer phrase, IPositionComparer start)
        {
            foreach (IPhrase item in phrase.Phrases)
            {
                if (start.Compare(item) < 0)
                {
                    break;
                }

                if (item is IPhraseContainer && start.HitTest(item))
                {
                    AddPhrases(result, item as IPhraseContainer, start);
                }
                else
                {
                    result.Add(item);
                }
            }
        }

        /// <summary>
        /// コンストラクトを削除します。
        /// </summary>
        public void Remove(Construct construct)
        {
            // Removes the construct from both the code list and Constructs, keeping the two
            // consistent.
            CodeList.Remove(construct);
            Constructs.Remove(construct);
        }

        /// <summary>
        /// 絶対パスを比較します。
        /// </summary>
        public bool EqualsPath(string fullpath)
        {
            // Ignores case and uses the current culture; two null paths compare as equal.
            return string.Compare(FullPath, fullpath, true) == 0;
        }

        /// <summary>
        /// ウォーカーを動かして、条件を満たす要素が存在するかどうかを返します。
        /// </summary>
        public bool Treat<T>(ICodeModelWalker<T> walker, T element) where T : class
        {
            // Visits every non-enum type in Constructs, including Global, and does not stop at the
            // first hit. It returns true if any construct is the element itself or if the walker
            // reports a hit inside one.
            bool hit = false;

            foreach (var item in Constructs.Values)
            {
                if (item.IsEnum) continue;
                // Every non-enum entry is expected to be a Construct; otherwise c is null and the
                // Treat call throws.
                var c = item as Construct;
                if (item as Construct == element)
                {
                    hit = true;
                }
                if (c.Treat(walker, element))
                {
                    hit = true;
                }
            }

            return hit;
        }

        /// <summary>
        /// コードリストを取得します。
        /// </summary>
        public CodeElementCollection CodeList => Global.CodeList;

        /// <summary>
        /// ファイル名を取得します。
        /// </summary>
        public string Name => Path.GetFileName(FullPath);

        /// <summary>
        /// スクリプトをテキストファイルへ保存する際の文字エンコードを
        /// 指定します。
        /// </summary>
        public System.Text.Encoding TextEncoding
        {
            get
            {
                return textEncoding;
            }

            set
            {
                textEncoding = value;
            }
        }

        /// <summary>
        /// Backing field for IreRevision, initialised from ScriptEngine.IreRevision in the
        /// constructor.
        /// </summary>
        int irVersion;

        /// <summary>
        /// 言語のリビジョンを取得または設定します。
        /// </summary>
        public int IreRevision
        {
            get
            {
                return irVersion;
            }

            set
            {
                irVersion = value;
            }
        }

        readonly ReferenceCollection references;

        /// <summary>
        /// 参照するアセンブリをコレクションで取得します。
        /// </summary>
        public ReferenceCollection References
        {
            get
            {
                return references;
            }
        }

        /// <summary>
        /// 改行モードを指定します。
        /// </summary>
        public NewLineMode NewLine
        {
            get
            {
                return newLine;
            }

            set
            {
                newLine = value;
            }
        }

        /// <summary>
        /// 改行コードを取得します。
        /// </summary>
        public string NewLineString
        {
            get
            {
                switch (newLine)
                {
                    case NewLineMode.Cr:
                        return "\r";
                    case NewLineMode.Lf:
                        return "\n";
                    case NewLineMode.CrLf:
                        return "\r\n";
                    // Any mode other than Cr, Lf and CrLf falls back to the platform newline.
                    default:
                        return Environment.NewLine;
                }
            }
        }

        /// <summary>
        /// プロジェクトの参照に追加します。
        /// </summary>
        public void AddToReference(ReferenceCollection reference)
        {
            // For each non-enum construct that has a corresponding-type phrase and inherits a
            // managed type, registers that construct as the driver of the managed type in the
            // given collection.
            foreach (var item in Constructs.Values)
            {
                if (item.IsEnum) continue;
                var c = item as Construct;

                if (c.CorrespondTypePhrase != null && c.InheritType is PTypeManaged)
                {
                    reference.Namespaces.RegisterDriverType(c.InheritType.ManagedType, c);
                }
            }
        }

        public override string ToString()
        {
            // For example, an empty FullPath gives "(ProduireFile)".
            return string.Format("{0}({1})", Name, GetType().Name);
        }

        #region IPNamespace メンバ

        /// <summary>
        /// ロケーションを取得します。
        /// </summary>
        public string Location
        {
            get
            {
                return FullPath;
            }
        }

        /// <summary>
        /// 名前空間の完全な名前を取得します。
        /// </summary>
        public string FullName
        {
            get
            {
                // Same value as Name: only the file-name part of FullPath.
                return Path.GetFileName(FullPath);
            }
        }

        /// <summary>
        /// Backing field for IndexName; GetIndexName can derive a value for it from a path.
        /// </summary>
        string indexName;

        /// <summary>
        /// ファイルのコード証明を取得または設定します。
        /// </summary>
        public string IndexName
        {
            get
            {
                return indexName;
            }

            set
            {
                indexName = value;
            }
        }

        /// <summary>
        /// 格納する型を取得します。
        /// </summary>
        public PTypeCollection Types
        {
            get
            {
                return Constructs;
            }
        }

        /// <summary>
        /// ネストした参照をリストに追加します。
        /// </summary>
        public void EnumerateReferences(List<ProduireFile> qualetroList)
        {
            // Adds only direct references that are ProduireFile objects, skipping those already
            // listed; it does not descend into their own references.
            foreach (var item in references)
            {
                if (item is ProduireFile)
                {
                    var f = item as ProduireFile;

                    if (qualetroList.Contains(f) == false)
                    {
                        qualetroList.Add(f);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 絶対パスからコード証明を作成します。
        /// </summary>
        public static string GetIndexName(string filename)
        {
            // Only backslashes are replaced, so a\b\c.x becomes a_b_c.x; forward slashes and
            // colons stay as they are.
            filename = filename.Replace('\\', '_');
            return filename;
        }
    }
}
