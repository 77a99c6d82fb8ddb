using System;
using System.Linq;
using System.Text;
using System.IO;
using Torbetix.TypeModel;
namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// ストリームからの読み取りやストリームへの書き取りを行うオペレーターです。
    /// バイナリファイルの取り扱いに利用されます。
    /// </summary>
    [種類(ClassLoadMode.Explicit, DocUrl = "/primitive/bytes.htm")]
    [対応型(typeof(byte[]))]
    public sealed class バイナリデータ : PObjectPlugin, IPValueType, IProduireClass, IPComparable, IPStringConvertable, IPConvertable
    {
        /// <summary>
        /// Every constructor sets produireType and baseObject first, so the object is usable from
        /// scripts straight away.
        /// </summary>
        internal バイナリデータ(byte[] s)
        {
            produireType = PluginManager.GetProduireType(typeof(バイナリデータ));
            baseObject = this;
            _stream = new MemoryStream(s);
        }

        /// <summary>
        /// Parses comma-separated byte text such as "1,2,255". Entries that do not parse, such as
        /// "256" or "x", are skipped silently, so "1,x,3" gives two bytes.
        /// </summary>
        internal バイナリデータ(string s)
        {

            produireType = PluginManager.GetProduireType(typeof(バイナリデータ));
            baseObject = this;
            string[] args = s.Split(',');
            _stream = new MemoryStream();
            foreach (string item in args)
            {

                if (byte.TryParse(item, out byte b))
                    _stream.WriteByte(b);
            }
        }

        public バイナリデータ()
        {
            produireType = PluginManager.GetProduireType(typeof(バイナリデータ));
            baseObject = this;
            _stream = new MemoryStream();
        }

        private void Refresh_R()
        {

            // The reader and writer share _stream and its one position, so a read starts wherever
            // the last write or seek left off.
            _reader = new BinaryReader(_stream, _encoding, true);
        }
        private void Refresh_W()
        {
            _writer = new BinaryWriter(_stream, _encoding, true);
        }

        /// <summary>
        /// バイナリデータにデータを一つ書き込みます。
        /// </summary>
        /// <param name="バイト">書き込むバイト</param>
        [自分へ]
        [動詞("書き込む")]
        public void 書き込む([を] byte バイト)
        {
            // The writer is created lazily on first use and then kept for the life of the stream.
            if (_writer == null) Refresh_W();

            _writer.Write(バイト);
        }


        /// <summary>
        /// バイナリデータに連続したバイト型の配列を書き込みます。
        /// </summary>
        /// <param name="バイト配列">書き込むバイト配列</param>
        [自分へ]
        [手順名(new string[] { "一括で", "書き込む" })]
        public void 一括で書き込む([を]byte[] バイト配列)
        {

            if (_writer == null) Refresh_W();

            for (int i = 0; i < バイト配列.Length; i++)
                _writer.Write(バイト配列[i]);
        }
        /// <summary>
        /// バイナリデータに文字列データを書き込みます。
        /// </summary>
        /// <param name="内容">書き込む文字列</param>
        [自分へ]
        [手順名(new string[]{"文字列として","書き込む"})]
        public void 文字列として書き込む([を] string 内容)
        {
            if (_writer == null) Refresh_W();

            // Each char is written using the current encoding, so non-ASCII characters can take
            // several bytes. No length prefix is written.
            for (int i = 0; i < 内容.Length; i++)
                _writer.Write(内容[i]);
        }
        /// <summary>
        /// バイナリデータに指定された値を書き込みます。
        /// </summary>
        /// <param name="値">書き込む値</param>
        [自分へ]
        [手順名(new string[] { "バイトとして", "書き込む" })]
        public void バイトとして書き込む([を] byte 値)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(値);
        }
        [自分へ]
        [手順名(new string[] { "短整数として", "書き込む" })]
        public void 短整数として書き込む([を] short 値)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(値);
        }
        [自分へ]
        [手順名(new string[] { "整数として", "書き込む" })]
        public void 整数として書き込む([を] int 値)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(値);
        }
		[自分へ]
		[手順名(new string[] { "長整数として", "書き込む" })]
		public void 長整数として書き込む([を] long 値)
		{
            if (_writer == null) Refresh_W();

            _writer.Write(値);
		}
        [自分へ]
        [手順名(new string[] { "符号なし短整数として", "書き込む" })]
        public void 符号なし短整数として書き込む([を] ushort 値)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(値);
        }
        [自分へ]
        [手順名(new string[] { "符号なし整数として", "書き込む" })]
        public void 符号なし整数として書き込む([を] uint 値)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(値);
        }
        [自分へ]
        [手順名(new string[] { "符号なし長整数として", "書き込む" })]
        public void 符号なし長整数として書き込む([を] ulong 値)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(値);
        }
        [自分へ]
        [手順名(new string[] { "真偽値として", "書き込む" })]
        public void 真偽値として書き込む([を] bool 内容)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(内容);
        }
        [自分へ]
        [手順名(new string[] { "文字として", "書き込む" })]
        public void 文字として書き込む([を] char 内容)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(内容);
        }
        [自分へ]
        [手順名(new string[] { "単精度浮動小数点数として", "書き込む" })]
        public void 単精度浮動小数点数として書き込む([を] float  値)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(値);
        }
        [自分へ]
        [手順名(new string[] { "倍精度浮動小数点数として", "書き込む" })]
        public void 倍精度浮動小数点数として書き込む([を] double 値)
        {
            if (_writer == null) Refresh_W();

            _writer.Write(値);
        }

        /// <summary>
        /// The order of these members is the enum's numeric value, so reordering them changes what
        /// stored or passed integers mean.
        /// </summary>
        [列挙体]
        public enum 書き込み型 
        {
            短整数,
            整数,
			長整数,
            単精度浮動小数点数,
            倍精度浮動小数点数,
            真偽値,
            文字,
            バイト,
            符号なし短整数,
            符号なし整数,
            符号なし長整数
        }

        /// <summary>
        /// バイナリデータから一つのデータを読み取ります。
        /// </summary>
        [自分から]
        [動詞("読み取る")]
        public int 読み取る()
        {
            if (_reader == null) Refresh_R();
            // ReadByte throws EndOfStreamException at the end of the data; this method does not
            // return -1.
            return _reader.ReadByte();
        }

        [自分から]
        [手順名(new string[] { "文字として", "読み取る" })]
        public char 文字として読み取る()
        {
            if (_reader == null) Refresh_R();
            return _reader.ReadChar();
        }

        [自分から]
        [手順名(new string[] { "文字列として", "読み取る" })]
        public string 文字列として読み取る([だけ]int 文字数)
        {
            if (_reader == null) Refresh_R();
            // Fewer characters than requested may be returned when the data ends.
            return new string(_reader.ReadChars(文字数));
        }

        [自分から]
        [動詞("読み取る")]
        public object 読み取る([として]書き込み型 型)
        {
            if (_reader == null) Refresh_R();
            switch (型)
            {
                case 書き込み型.短整数:
                    return _reader.ReadInt16();
                case 書き込み型.整数:
                    return _reader.ReadInt32();
                case 書き込み型.長整数:
                    return _reader.ReadInt64();
				case 書き込み型.単精度浮動小数点数:
					return _reader.ReadSingle();
				case 書き込み型.倍精度浮動小数点数:
					return _reader.ReadDouble();
                case 書き込み型.文字:
                    return _reader.ReadChar();
                case 書き込み型.バイト:
                    return _reader.ReadByte();
                case 書き込み型.真偽値:
                    return _reader.ReadBoolean();
                case 書き込み型.符号なし短整数:
                    return _reader.ReadUInt16();
                case 書き込み型.符号なし整数:
                    return _reader.ReadUInt32();
                case 書き込み型.符号なし長整数:
                    return _reader.ReadUInt64();
			}
            // An unknown type value returns boxed 0 instead of reading anything.
            return 0;
        }

        /// <summary>
        /// バイナリデータから連続したバイト値を読み取ります。
        /// </summary>
        /// <param name="バイト数">読み取りバイト数</param>
        [自分から]
        [手順名(new string[] { "一括で", "読み取る" })]
        public byte[] 一括で読み取る([だけ]int バイト数)
        {
            if (_reader == null) Refresh_R();

            // Returns a shorter array, possibly empty, when fewer bytes remain.
            return _reader.ReadBytes(バイト数);
        }
        /// <summary>
        /// バイナリデータに書き込まれたバイトを全て読み取ります。
        /// </summary>
        [自分から]
        [動詞("すべて読み取る")]
        public int[] すべて読み取る()
        {
            // ToArray copies the whole buffer regardless of the current position and does not move
            // it.
            byte[] bytearr = _stream.ToArray();

            int[] output = new int[bytearr.Length];
            for (int i = 0; i < bytearr.Length; i++)
            {
                output[i] = bytearr[i];
            }

            return output;
        }
        /// <summary>
        /// バイナリデータにロードするファイルを指定します。存在するファイルのみ利用できます。
        /// </summary>
        /// <param name="ファイル名">バイナリデータにロードするファイルのパス</param>
        [自分へ]
        [動詞("開く")]
        public void 開く([を]string ファイル名)
        {
            // The old stream is disposed before the replacement is loaded. The reader and writer
            // are recreated on next use, and File.ReadAllBytes throws when the file
            // does not exist.
            閉じる();
            _stream = new MemoryStream(File.ReadAllBytes(ファイル名));
            _reader = null;
            _writer = null;
        }

        /// <summary>
        /// バイナリデータの内容を指定したファイルパスに保存します。
        /// </summary>
        [自分を]
        [動詞("保存")]
        public void 保存([へ]string ファイル名)
        {
            // File.Create truncates any existing file before the data is written.
            using (var writer = new BinaryWriter(File.Create(ファイル名)))
            {
                // WriteTo copies the entire buffer regardless of the current position.
                _stream.WriteTo(writer.BaseStream);
            }
        }
        /// <summary>
        /// 読み書きの位置を先頭から指定したバイト数の位置に移動します。
        /// </summary>
        /// <param name="位置">先頭からのバイト数</param>
        [自分を]
        [動詞("移動")]
        public void 移動([へ]long 位置)
        {
            _stream.Seek(位置, SeekOrigin.Begin);
        }

        /// <summary>
        /// 読み取り位置を進めます。
        /// </summary>
        /// <param name="バイト数">進めるバイト数</param>
        [自分を]
        [動詞("進める")]
        public void 進める([だけ]long バイト数)
        {

            _stream.Seek(バイト数, SeekOrigin.Current);
        }

        /// <summary>
        /// バイナリデータを閉じます。
        /// </summary>
        [自分を]
        [動詞("閉じる")]
        public void 閉じる()
        {
            _stream.Dispose();
        }


        [設定項目]
        public string 内容
        {
            get
            {
                int c = 0;
                // Sized from Length before the bytes are read; it matches because すべて読み取る returns
                // exactly Length bytes.
                string[] procstrs = new string[_stream.Length];

                foreach (int b in すべて読み取る())
                    procstrs[c++] = ((byte)b).ToString();

                return string.Join(",", procstrs);
            }
            set { }
        }
        /// <summary>
        /// 現在の読み取り位置
        /// </summary>
        [設定項目]
        public long 現在位置
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }
        /// <summary>
        /// バイナリデータのバイト数
        /// </summary>
        [設定項目]
        public long 長さ => _stream.Length;

        /// <summary>
        /// バイナリデータ操作に利用するエンコード設定です。
        /// </summary>
        [設定項目]
        public Encoding エンコード
        {
            get => _encoding;
            // Any existing reader or writer is recreated so the new encoding takes effect. They
            // are only created on first use otherwise.
            set
            {
                _encoding = value;
                if (_reader != null)
                {
                    // Refresh_R and Refresh_W open them with leaveOpen, so disposing them leaves
                    // _stream open before Refresh_R and Refresh_W reattach to it.
                    _reader.Dispose();
                    Refresh_R();
                }
                if (_writer != null)
                {
                    _writer.Dispose();
                    Refresh_W();
                }
            }

        }

        internal Stream GetStream() => _stream;

        public void Dispose()
        {
            _reader?.Dispose();
            _writer?.Dispose();
            if (_stream != null) _stream.Dispose();
        }

        public override bool ToManagedValue(Type managedType, out object result)
        {
            // Asking for IProduireValue returns this object itself; the other accepted targets get
            // a fresh copy of the bytes.
            if (WKTypes.IProduireValue == managedType)
                result = this;
            else if (managedType == null || 
                managedType == WKTypes.Object ||
                managedType == typeof(byte[]) ||
                managedType == WKTypes.ArrayObject)
                result = _stream.ToArray();
            else
            {
                // 対応していない型変換はnullを返して終了
                result = null;
                return false;
            }

            return true;
        }

        MemoryStream _stream;
        BinaryWriter _writer;
        BinaryReader _reader;

        [除外]
        bool IPComparable.Compare(IPValueType c, OperatorTypes d)
        {
            // Reference comparison: two buffers with identical bytes are not equal.
            if (d == OperatorTypes.Equal) return c == this;
            return c != this;
        }
        [除外]
        public PPrimitiveType PrimitiveType => PPrimitiveType.Struct;

        Encoding _encoding = Encoding.UTF8;
    }

}
