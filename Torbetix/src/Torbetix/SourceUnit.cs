/*
 * Keeps the set of source files parsed together. Each entry pairs a ProduireFile with its text and
 * a modified flag, and every file the unit creates itself shares one ReferenceCollection. Members
 * look files up by path, replace their text, choose the primary script (falling back to the first
 * file) and copy the whole set. The static Load methods read files from disk or name files inside
 * an assembly, run a ScriptParser over the unit, and return null when parsing fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Torbetix.TypeModel;
#nullable enable
namespace Torbetix
{
    /// <summary>
    /// ソースファイルを管理します、複数のファイルが読み込まれた場合にそれぞれなどの情報を管理します。
    /// </summary>
    public class SourceUnit
    {
        /// <summary>
        /// 読み込んだファイルのリスト。
        /// </summary>
        public readonly List<SourcePair> List;

        /// <summary>
        /// このソースユニットが取得するリソースに対して行う参照設定を取得します。
        /// </summary>
        public readonly ReferenceCollection References;
        /// <summary>
        /// 解析中かどうか。
        /// </summary>
        public bool IsParsing;
        
        /// <summary>
        /// コンフィグで指定した文。
        /// </summary>
        private SourcePair? m_primary;
        /// <summary>
        /// このソースユニットに関連付けるエラー一覧、読み込んでいない場合もここに記録する。
        /// </summary>
        public readonly List<string> Errors = new List<string>();
        /// <summary>
        /// The reference collection is stored as given. AddSource and Duplicate build every new
        /// ProduireFile with it.
        /// </summary>
        public SourceUnit(ReferenceCollection references)
        {
            References = references!;
            List = new List<SourcePair>();
        }

        /// <summary>
        /// リソース検索パスを取得する。
        /// </summary>
        public string[] SearchPaths
        {
            get
            {
                // Returns each distinct directory of the listed files once, in list order: files
                // in directories d1, d1 and d2 yield d1 and d2. Directory strings are compared
                // exactly.
                var list = new List<string>();
                foreach (SourceUnit.SourcePair item in List)
                {
                    var p = Path.GetDirectoryName(item.ProduireFile.FullPath)!;
                    if (!list.Contains(p))
                    {
                        list.Add(p);
                    }
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// ファイルに保存しているソースコードを上書きします。
        /// </summary>
        /// <param name="produireFile">元ファイル。</param>
        /// <param name="source">作成したソースコード。</param>
        public void SetSource(ProduireFile produireFile, string? source)
        {
            foreach (SourcePair pair in List)
            {
                // Every pair whose ProduireFile compares == to the given one gets the text through
                // the Source setter, which also marks it modified. Nothing is added when no pair
                // matches.
                if (produireFile == pair.ProduireFile) pair.Source = source;
            }
        }

        /// <summary>
        /// 指定した元ファイルのソースを新規作成します。
        /// 1.新規作成で<see cref="IQualetroResource"/>オブジェクトは
        /// 作成されません、また2.ファイルの存在が
        /// 確認されない場合があります。
        /// </summary>
        /// <param name="fullPath">元ファイルのフルパス。</param>
        /// <param name="source">元のソースコード。</param>
        public SourcePair AddSource(string fullPath, string source)
        {
            // The lookup uses EqualsPath, so an existing file is updated in place and marked
            // modified instead of being listed twice.
            SourcePair? p = GetByName(fullPath);
            if (p is null)
            {
                var us = new ProduireFile(this.References);
                us.FullPath = fullPath;
                p = Add(us, source);
            }
            else
            {
                p.Source = source;
            }

            return p;
        }

        /// <summary>
        /// 指定した<see cref="IQualetroResource"/>オブジェクトのソースを追加します。
        /// </summary>
        /// <param name="qualetro">解析元リソース。</param>
        /// <param name="source">元のソースコード。</param>
        public SourcePair Add(ProduireFile qualetro, string source)
        {
            // Add itself does no duplicate check, and a new pair starts out marked modified.
            var pair = new SourcePair(qualetro, source, this);
            List.Add(pair);
            return pair;
        }

        public void Remove(string fullPath)
        {
            for (int i = 0; i < List.Count; i++)
            {
                // Only the first pair whose FullPath equals the string exactly is removed; unlike
                // GetByName, this does not use EqualsPath.
                if (List[i].ProduireFile.FullPath == fullPath)
                {
                    if (m_primary == List[i])
                    {
                        // Forgetting a removed primary makes Primary fall back to the first listed
                        // pair.
                        m_primary = null;
                    }

                    List.RemoveAt(i);
                    return;
                }
            }
        }


        /// <summary>
        /// <see cref="IQualetroResource"/>オブジェクトを取得します。
        /// </summary>
        public SourcePair? GetByName(string fullpath)
        {
            for (int i = 0; i < List.Count; i++)
            {
                if (List[i].ProduireFile.EqualsPath(fullpath))
                {
                    return List[i];
                }
            }

            return null;
        }

        /// <summary>
        /// コンフィグで指定したスクリプトソースを取得します。
        /// </summary>
        public SourcePair? Primary
        {
            get
            {
                // Without an explicit primary the first listed pair is used; with an empty list
                // the result is null.
                if (m_primary is null && List.Count > 0) return List[0];
                return m_primary;
            }
        }

        /// <summary>
        /// コンフィグで指定したスクリプトファイルを設定します。
        /// </summary>
        public void SetPrimary(string fullPath)
        {
            for (int i = 0; i < List.Count; i++)
            {
                // Requires an exact FullPath match. An unknown path leaves the current primary
                // unchanged.
                if (List[i].ProduireFile.FullPath == fullPath)
                {
                    m_primary = List[i];
                    return;
                }
            }
        }

        /// <summary>
        /// このソースユニットを複製して返します。
        /// </summary>
        public SourceUnit Duplicate()
        {
            // Copies each file's path, encoding and text into fresh ProduireFile objects sharing
            // this unit's References. Every copy is marked modified. The primary choice is not
            // carried over, so the copy's Primary is its first pair.
            var unit = new SourceUnit(References);
            foreach (SourcePair sPair in List)
            {
                var fn = new ProduireFile(References);
                fn.FullPath = sPair.ProduireFile.FullPath;
                fn.TextEncoding = sPair.ProduireFile.TextEncoding;
                unit.Add(fn, sPair.source!);
            }

            return unit;
        }
        #region レンタルコンストラクタから移植したコードのオーバーロード

        /// <summary>
        /// ※互換用。
        /// </summary>
        public static SourceUnit? Load(string[] filenames, bool isRtfNewLine)
        {
            return Load(filenames);
        }
        public static SourceUnit? Load(string[] filenames)
        {
            // Each call builds its own ScriptParser.
            ScriptParser parser = new ScriptParser();
            return Load(filenames, parser);
        }

        /// <summary>
        /// 指定した名前のファイルをソースとして読み込み、<see cref="SourceUnit"/>を返します。
        /// 読み込めなかったファイルは<see cref="Errors"/>に記録します。
        /// スクリプト解析が失敗した場合はnullを返します。
        /// </summary>
        public static SourceUnit? Load(string[] filenames, ScriptParser parser)
        {
            List<string> errors = new List<string>();
            ReferenceCollection referenceCollection = new ReferenceCollection();
            SourceUnit unit = new SourceUnit(referenceCollection);
            for (int i = 0; i < filenames.Length; i++)
            {
                // Each name is made absolute first, so relative names resolve against the current
                // directory and FullPath holds the full form.
                string fullpath = Path.GetFullPath(filenames[i]);
                // OpenText returns the text and its detected encoding. A null text means the file
                // could not be read: its path is recorded and the remaining files still load.
                string? text = FileUtils.OpenText(fullpath, out Encoding encoding);
                if (text is not null)
                {
                    ProduireFile fn = new ProduireFile(referenceCollection);
                    fn.FullPath = fullpath;
                    fn.TextEncoding = encoding;
                    unit.Add(fn, text);
                }
                else
                {
                    errors.Add(fullpath);
                }
            }

            unit.Errors.AddRange(errors);
            // Parsing runs even if some files failed. When it fails, the unit and its Errors list
            // are discarded and null comes back.
            if(parser.Parse(unit))
            {
                return unit;
            }

            return null;
        }

        /// <summary>
        /// 指定したアセンブリのリソースにあるファイルを解析し、<see cref="SourceUnit"/>を返します。
        /// スクリプト解析が失敗した場合はnullを返します。
        /// </summary>
        public static SourceUnit? Load(Assembly assembly, string resourcePath, string[] filenames)
        {
            ReferenceCollection referenceCollection = new ReferenceCollection();
            SourceUnit unit = new SourceUnit(referenceCollection);
            for (int i = 0; i < filenames.Length; i++)
            {
                string fileName = filenames[i];
                // A name whose extension ends in x, in any case, is treated as compressed, and its
                // index name drops that last character: a.datx is indexed as a.dat.
                bool isCompressed = Path.GetExtension(fileName).EndsWith("x", StringComparison.CurrentCultureIgnoreCase);
                IQualetroResource resource = new ExecutableResource(resourcePath);
                string indexname = fileName;
                if (isCompressed)
                {
                    indexname = indexname.Substring(0, indexname.Length - 1);
                }

                var fn = new ProduireFile(referenceCollection, resource);
                // The first file is identified by the assembly's own location; the others by their
                // index name placed in the assembly's directory.
                if (i == 0)
                {
                    fn.FullPath = assembly.Location;
                }
                else
                {
                    fn.FullPath = Path.Combine(Path.GetDirectoryName(assembly.Location)!, indexname);
                }

                fn.IndexName = indexname;
                // No text is supplied here. The pair holds null, and the ProduireFile carries the
                // resource and the index name instead.
                unit.Add(fn, null!);
            }

            // This path constructs its ScriptParser with true, unlike the file-based Load.
            ScriptParser parser = new ScriptParser(true);
            if (parser.Parse(unit))
            {
                return unit;
            }

            return null;
        }
        #endregion

        #region インナークラス
        /// <summary>
        /// 解析した<see cref="IQualetroResource"/>を一つのオブジェクトに格納します
        /// </summary>
        public class SourcePair
        {
            /// <summary>
            /// The owning unit, which SetPrimary needs in order to set that unit's primary.
            /// </summary>
            readonly SourceUnit sourceUnit;
            /// <summary>
            /// 解析対象資源。<see langword="null"/>をとる場合があります。
            /// </summary>
            public ProduireFile ProduireFile;
            /// <summary>
            /// 解析中のソースコード。<see langword="null"/>をとる場合があります。
            /// </summary>
            public string? source;

            /// <summary>
            /// ソースが編集されたかどうか。
            /// </summary>
            public bool Modified;
            public SourcePair(ProduireFile qualetro, string source, SourceUnit unit)
            {
                ProduireFile = qualetro;
                this.source = source;
                sourceUnit = unit;
                // New pairs start as modified, so freshly added or duplicated sources count as
                // edited.
                Modified = true;
            }

            /// <summary>
            /// このソースを<see cref="SourceUnit.Primary"/>にします。
            /// </summary>
            public void SetPrimary()
            {
                // Writes the owning unit's primary directly, without checking that this pair is
                // still in its List.
                sourceUnit.m_primary = this;
            }

            /// <summary>
            /// Assigning through the property marks the pair modified; writing the source field
            /// directly does not.
            /// </summary>
            public string? Source
            {
                get => source;
                set
                {
                    source = value;
                    Modified = true;
                }
            }
            public override string ToString()
            {
                // Shows the file name followed by the runtime type name in parentheses.
                return $"{ProduireFile.Name}({GetType().Name})";
            }
        }
        #endregion
    }
}
