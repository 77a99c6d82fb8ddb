/*
 * Reads an XML project file into a ProjectDocument and, in QualetroResourceBuilder, gathers what
 * an emitted executable needs: plugin assemblies, embedded resource files, Win32 icon, version and
 * manifest data, and the IL that loads plugins at run time. ResolvePlugins fills pluginFiles, and
 * EmitPluginLoad, AttendResourcePlugins, CopyPlugins and IsUseWinControl then all read that list.
 * The IL helpers depend on each other's state, so MakeMainClassFields must run before
 * MakeResolveMethod, and both must run before EmitPluginLoad. Temporary files recorded by
 * SaveWin32Resources are deleted by Close, which also copies the external dependency files found
 * during ResolvePlugins.
 */
namespace App.Cli {
	/// <summary>
	/// Holds the settings read from one project file; instances are normally produced by Load,
	/// which returns null instead of throwing for an unreadable or foreign file.
	/// </summary>
	class ProjectDocument {
		internal Torbetix.SourceUnit MainSource;
		internal readonly System.Collections.Generic.Dictionary<string, string> Properties;
		internal string StartupName;
		internal Torbetix.Compiler.RuntimeKind Runtime;
		internal string Title;
		internal bool Optimize;
		internal bool Debuggable;
		internal string FilePath;
		internal bool ShowConsole;
		const string ProjectElement = "プロジェクト";
		const string ListElement = "一覧";
		const string VersionElement = "バージョン";
		const string ResourceElement = "リソース";
		const string StartupElement = "実行開始";
		const string PathAttribute = "パス";
		const string ModeAttribute = "モード";
		const string FormatAttribute = "形式";
		const string PositionAttribute = "位置";
		const string ItemElement = "項目";
		const string StartValue = "開始";
		const string OpenElement = "開く";
		internal int[] Version = new int[] {
			1,
			0,
			0,
			0
		};
		internal ProjectDocument() {
			this.Properties = new System.Collections.Generic.Dictionary<string, string>();
		}
		/// <summary>
		/// Builds the project in a fixed order: root flags and title, then source list, version,
		/// properties, startup name and runtime kind. The version, property, startup and runtime
		/// sections are only read when the sources element exists. Without it, MainSource stays
		/// null and those settings keep their defaults.
		/// </summary>
		internal static App.Cli.ProjectDocument Load(string path, Torbetix.ScriptParser parser) {
			string directory = System.IO.Path.GetDirectoryName(path);
			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			// Any failure in XmlDocument.Load, such as a missing file or malformed XML, is turned
			// into a null result, so callers must check for null.
			try {
				document.Load(path);
			} catch (System.Exception) {
				return null;
			}
			// A well-formed document whose root element has a different name is also rejected with
			// null.
			if (document.DocumentElement.Name != a.BuildStrings.wn())
				return null;
			System.Collections.Generic.List<string> sourceFiles = new System.Collections.Generic.List<string>();
			App.Cli.ProjectDocument project = new App.Cli.ProjectDocument();
			project.FilePath = path;
			System.Xml.XmlElement root = document.DocumentElement;
			System.Xml.XmlAttribute titleAttribute = root.Attributes[a.BuildStrings.wo()];
			if (titleAttribute != null)
				project.Title = titleAttribute.Value;
			bool optimize = App.Cli.ProjectDocument.ReadFlag(root.Attributes[a.BuildStrings.wp()], false);
			project.Optimize = optimize;
			bool debuggable = App.Cli.ProjectDocument.ReadFlag(root.Attributes[a.BuildStrings.we()], false);
			project.Debuggable = debuggable;
			// Unlike the other two flags, ShowConsole defaults to true when its attribute is
			// absent.
			bool showConsole = App.Cli.ProjectDocument.ReadFlag(root.Attributes[a.BuildStrings.wq()], true);
			project.ShowConsole = showConsole;
			Torbetix.SourceUnit mainSource = null;
			// XmlNode's string indexer returns the first child element with that name, so only the
			// first matching section is used; later duplicates are ignored.
			System.Xml.XmlElement sourcesElement = document.DocumentElement[a.BuildStrings.wr()];
			if (sourcesElement != null) {
				System.Xml.XmlNodeList sourceNodes = sourcesElement.ChildNodes;
				foreach (System.Xml.XmlNode sourceNode in sourceNodes) {
					if (sourceNode.Name != a.BuildStrings.ws())
						continue;
					System.Xml.XmlAttribute fileAttribute = sourceNode.Attributes[a.BuildStrings.wt()];
					if (fileAttribute != null) {
						string sourcePath = fileAttribute.Value;
						// Paths whose second character equals the value of a.BuildStrings.wu() are
						// kept as written; every other non-empty path is joined to the project
						// file's directory.
						if (sourcePath.Length != 0 && sourcePath.Substring(1, 1) != a.BuildStrings.wu())
							sourcePath = System.IO.Path.Combine (directory, sourcePath);
						System.Xml.XmlAttribute placeAttribute = sourceNode.Attributes[a.BuildStrings.wv()];
						// The placement attribute is compared with the same string that ReadFlag
						// treats as true. Marked items go to the front, so later marked items end
						// up first. Example: items A, B (marked) and C give [B, A, C]; if C were
						// also marked the result would be [C, B, A].
						if (placeAttribute != null && placeAttribute.Value == a.BuildStrings.ww())
							sourceFiles.Insert (0, sourcePath);
						 else
							sourceFiles.Add (sourcePath);
					}
				}
				// All collected paths are loaded together, in list order, into one SourceUnit.
				mainSource = Torbetix.SourceUnit.Load(sourceFiles.ToArray(), parser);
				System.Xml.XmlElement versionElement = document.DocumentElement[a.BuildStrings.wl()];
				if (versionElement != null) {
					System.Xml.XmlAttribute versionAttribute = versionElement.Attributes[a.BuildStrings.wx()];
					if (versionAttribute != null) {
						// Missing or unparsable parts stay 0 because TryParse writes 0 on failure.
						// Example: "2.5" gives {2, 5, 0, 0}, and "2.x.3" gives {2, 0, 3, 0}; parts
						// beyond the fourth are ignored.
						string[] parts = versionAttribute.Value.Split('.');
						project.Version = new int[4];
						int.TryParse(parts[0], out project.Version[0]);
						if (parts.Length > 1)
							int.TryParse(parts[1], out project.Version[1]);
						if (parts.Length > 2)
							int.TryParse(parts[2], out project.Version[2]);
						if (parts.Length > 3)
							int.TryParse(parts[3], out project.Version[3]);
					}
					System.Xml.XmlNodeList propertyNodes = versionElement.ChildNodes;
					foreach (System.Xml.XmlNode propertyNode in propertyNodes) {
						if (propertyNode.Name != a.BuildStrings.ws())
							continue;
						System.Xml.XmlAttribute nameAttribute = propertyNode.Attributes[a.BuildStrings.wo()];
						System.Xml.XmlAttribute valueAttribute = propertyNode.Attributes[a.BuildStrings.wx()];
						if (nameAttribute != null && valueAttribute != null)
							project.Properties[nameAttribute.Value] = valueAttribute.Value;
					}
				}
				System.Xml.XmlElement startupElement = document.DocumentElement[a.BuildStrings.wy()];
				if (startupElement != null) {
					System.Xml.XmlNodeList startupNodes = startupElement.ChildNodes;
					foreach (System.Xml.XmlNode startupNode in startupNodes) {
						if (startupNode.Name != a.BuildStrings.ws())
							continue;
						System.Xml.XmlAttribute startupNameAttribute = startupNode.Attributes[a.BuildStrings.wo()];
						System.Xml.XmlAttribute startupValueAttribute = startupNode.Attributes[a.BuildStrings.wx()];
						// Every matching item is checked, so if several carry the wanted name, the
						// last one's value becomes StartupName.
						if (startupNameAttribute.Value == a.BuildStrings.wz())
							project.StartupName = startupValueAttribute.Value;
					}
				}
				System.Xml.XmlElement runtimeElement = document.DocumentElement[a.BuildStrings.xa()];
				if (runtimeElement != null) {
					System.Xml.XmlAttribute kindAttribute = runtimeElement.Attributes[a.BuildStrings.xb()];
					if (kindAttribute != null)
						project.Runtime = (Torbetix.Compiler.RuntimeKind)System.Enum.Parse(typeof(Torbetix.Compiler.RuntimeKind), kindAttribute.Value);
				}
			}
			project.MainSource = mainSource;
			return project;
		}
		/// <summary>
		/// A missing attribute yields the caller's default. A present attribute is true only on an
		/// exact, case-sensitive match with a.BuildStrings.ww(), and any other text gives false.
		/// </summary>
		static bool ReadFlag(System.Xml.XmlAttribute attribute, bool defaultValue) {
			if (attribute == null)
				return defaultValue;
			return attribute.Value == a.BuildStrings.ww();
		}
	}
}

namespace Torbetix.Compiler {
	/// <summary>
	/// Collects plugins, resources and Win32 resource data for one output file, and emits the
	/// plugin-loading and assembly-resolving IL into the main class. The Emit builder fields start
	/// null and are only set by the Make* methods.
	/// </summary>
	public class QualetroResourceBuilder {
		public const string PApplication = "PApplication";
		/// <summary>
		/// コンパイルオプション
		/// </summary>
		protected CompileOptions options;
		/// <summary>
		/// 出力先ファイル。バイナリ実行形式。
		/// </summary>
		protected string asmFileName;
		/// <summary>
		/// 拡張子無しのアセンブリファイル名
		/// </summary>
		protected string asmLabel;
		/// <summary>
		/// Directory of the output file. Win32 resource files, copied plugins and external files
		/// are all written here.
		/// </summary>
		protected string asmDir;
		/// <summary>
		/// メインの ModuleBuilder
		/// </summary>
		protected System.Reflection.Emit.ModuleBuilder moduleBuilder;
		/// <summary>
		/// Static Dictionary&lt;string, Assembly&gt; field on the generated main class, shared by
		/// the emitted resolve method, EmitPluginLoad and WriteAssemblyLoad.
		/// </summary>
		protected System.Reflection.Emit.FieldBuilder asmlistField;
		protected System.Reflection.Emit.FieldBuilder resourceManagerField;
		protected System.Reflection.Emit.MethodBuilder resolveMethod;
		protected System.Reflection.Emit.MethodBuilder handleExceptionMethod;
		/// <summary>
		/// One closed generic type reused for every emitted member lookup on the assembly table.
		/// </summary>
		static readonly System.Type asmListType = typeof (System.Collections.Generic.Dictionary<string, System.Reflection.Assembly>);
		/// <summary>
		/// Constructor signature with a single string parameter, used for all four plugin
		/// attributes in SetAssemblyAttributes.
		/// </summary>
		static readonly System.Type[] PluginNameAttributeType = new System.Type[] { typeof (string) };
		/// <summary>
		/// Ordered so that AddAssembly appends dependencies before the assemblies that need them.
		/// </summary>
		protected System.Collections.Generic.List<PluginFile> pluginFiles = new System.Collections.Generic.List<PluginFile>();
		/// <summary>
		/// 一時ファイル通知用。
		/// </summary>
		protected System.Collections.Generic.List<string> createdFiles = new System.Collections.Generic.List<string>();
		/// <summary>
		/// プラグインが依存する外部ファイルのリストです。
		/// </summary>
		protected System.Collections.Generic.List<string> externalFileList = new System.Collections.Generic.List<string>();
		/// <summary>
		/// 外部リソースをアプリケーションに組み込むための領域です。
		/// </summary>
		internal readonly System.Collections.Generic.Dictionary<string, System.IO.MemoryStream> ResourceStreams;
		/// <summary>
		/// Backing stream for resourceWriter. Both are created by CreateResourceWriter and consumed
		/// by GetResourceBytes.
		/// </summary>
		System.IO.MemoryStream resourceStream;
		System.Resources.ResourceWriter resourceWriter;

		/// <summary>
		/// Runs the path-only constructor first and then sets moduleBuilder, which the other
		/// constructor leaves null.
		/// </summary>
		public QualetroResourceBuilder(System.Reflection.Emit.ModuleBuilder moduleBuilder, string fullPath, CompileOptions options) : this(fullPath, options) {
			this.moduleBuilder = moduleBuilder;
		}

		/// <summary>
		/// Splits the output path once. Example: "C:\out\App.exe" gives asmFileName "App.exe",
		/// asmLabel "App" and asmDir "C:\out".
		/// </summary>
		public QualetroResourceBuilder(string fullPath, CompileOptions options) {
			this.ResourceStreams = new System.Collections.Generic.Dictionary<string, System.IO.MemoryStream>();
			this.asmFileName = System.IO.Path.GetFileName(fullPath);
			this.asmLabel = System.IO.Path.GetFileNameWithoutExtension(fullPath);
			this.asmDir = System.IO.Path.GetDirectoryName(fullPath);
			this.options = options;
		}

		/// <summary>
		/// Skips a file whose name, without its directory, matches an already listed plugin, and
		/// skips it when the manager cannot load it. Only then does AddAssembly decide whether the
		/// file counts as a plugin.
		/// </summary>
		void AddPluginFile(string fileName, Torbetix.TypeModel.PluginManager manager) {
			if (this.ContainsFileName(System.IO.Path.GetFileName(fileName)))
				return;
			System.Reflection.Assembly assembly = manager.LoadAssembly(fileName);
			if (assembly == null)
				return;
			this.AddAssembly(assembly);
		}

		/// <summary>
		/// Compares file names only, so two plugins with the same file name in different folders
		/// count as one.
		/// </summary>
		bool ContainsFileName(string fileName) {
			foreach (PluginFile file in this.pluginFiles) {
				if (System.IO.Path.GetFileName(file.Location) == fileName)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Identity check by assembly full name, which is the same string stored as PluginFile.Key.
		/// </summary>
		bool ContainsAssembly(System.Reflection.Assembly assembly) {
			foreach (PluginFile file in this.pluginFiles) {
				if (file.Key == assembly.FullName)
					return true;
			}
			return false;
		}

		/// <summary>
		/// プラグインアセンブリの中でも依存するアセンブリの情報を調べて、アセンブリをロードします。
		/// </summary>
		/// <param name="assembly"></param>
		public void AddAssembly(System.Reflection.Assembly assembly) {
			// Non-plugin assemblies are dropped here. A referenced assembly is therefore listed
			// only if it is itself a plugin.
			if (!Torbetix.TypeModel.PluginManager.IsPlugin(assembly))
				return;
			if (this.ContainsAssembly(assembly))
				return;
			// Depth-first: referred plugins and referenced assemblies are added before this one,
			// so each assembly lands after its dependencies in pluginFiles.
			foreach (Torbetix.TypeModel.PNamespacePlugin plugin in Torbetix.TypeModel.PluginManager.Load(assembly).ReferedPlugins)
				this.AddAssembly(plugin.Assembly);
			System.Reflection.AssemblyName[] references = assembly.GetReferencedAssemblies();
			foreach (System.Reflection.AssemblyName reference in references) {
				// WindowsRuntime references are skipped, and references that fail with
				// FileNotFoundException are silently passed over.
				if (reference.ContentType != System.Reflection.AssemblyContentType.WindowsRuntime) {
					System.Reflection.Assembly referenced;
					try {
						referenced = System.Reflection.Assembly.Load(reference);
					} catch (System.IO.FileNotFoundException) {
						continue;
					}
					this.AddAssembly(referenced);
				}
			}
			pluginFiles.Add(new PluginFile(assembly));
		}

		/// <param name="resourceName">指定した名前による外部資源へ追加アクセスできるResourceWriterを取得します。</param>
		/// <returns>指定した名前による外部資源へ追加アクセスできるResourceWriter</returns>
		public System.Resources.ResourceWriter AddResourceFile(string resourceName) {
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			System.Resources.ResourceWriter writer = new System.Resources.ResourceWriter(stream);
			// Dictionary.Add throws ArgumentException if the same resource name is registered
			// twice. The caller owns the returned writer and must close it so its data reaches the
			// stream.
			this.ResourceStreams.Add(resourceName, stream);
			return writer;
		}

		/// <summary>
		/// The icon comes from options.IconFile when it is set and the file exists; otherwise a
		/// built-in icon is used, with a different one for console builds.
		/// </summary>
		internal Win32ResourceManager CreateWin32Resources() {
			string iconPath = options.IconFile;
			IconFile iconFile = new IconFile();
			if (!string.IsNullOrEmpty(iconPath) && System.IO.File.Exists(iconPath))
				iconFile.Load(iconPath);
			 else if (options.Kind == CompileKind.Console)
				iconFile.Load(App.Cli.EmbeddedResources.GetSecondaryBytes());
			 else
				iconFile.Load(App.Cli.EmbeddedResources.GetPrimaryBytes());
			Win32VersionResource vr = new Win32VersionResource();
			vr.Version = options.FormatVersionString();
			// Null values are skipped so they cannot overwrite version fields with nulls.
			foreach (System.Collections.Generic.KeyValuePair<string, string> item in options.VersionInfo) {
				if (item.Value != null)
					vr[item.Key] = item.Value;
			}
			// These two entries are set after the loop, so they always take ScriptEngine.Version
			// even if VersionInfo supplied them.
			vr[a.BuildStrings.xc()] = ScriptEngine.Version;
			vr[a.BuildStrings.xd()] = ScriptEngine.Version;
			vr.InternalName = this.asmLabel;
			vr.OriginalFilename = this.asmFileName;
			if (string.IsNullOrEmpty(vr.ProductName))
				vr.ProductName = this.asmFileName;
			if (string.IsNullOrEmpty(vr.LegalCopyright))
				vr.LegalCopyright = a.BuildStrings.xe() + System.DateTime.Today.Year.ToString();
			return new Win32ResourceManager() {
				Icon = iconFile,
				VersionInfo = vr,
				Manifest = this.MakeManifest(this.asmLabel)
			};
		}

		/// <summary>
		/// Picks a file name that does not exist yet: first asmLabel plus the a.BuildStrings.xf()
		/// suffix, then the same with a.BuildStrings.xg() and a counter 1, 2, … inserted. It
		/// records the file so that Close deletes it.
		/// </summary>
		internal string SaveWin32Resources(Win32ResourceManager resources) {
			string resFile = System.IO.Path.Combine(this.asmDir ,this.asmLabel+ a.BuildStrings.xf());
			int index = 0;
			while (System.IO.File.Exists(resFile)) {
				index++;
				resFile = System.IO.Path.Combine(this.asmDir, this.asmLabel + a.BuildStrings.xg() + index.ToString() + a.BuildStrings.xf());
			}
			resources.Save(resFile);
			createdFiles.Add(resFile);
			return resFile;
		}

		/// <summary>
		/// 指定したアプリケーション名を使用してマニフェストファイルを作成します。
		/// </summary>
		/// <param name="appName">アプリケーション名</param>
		/// <returns>XML文字列</returns>
		public string MakeManifest(string appName) {
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration(a.BuildStrings.xh(), a.BuildStrings.xi(), null));
			System.Xml.XmlElement asmv1 = doc.CreateElement(a.BuildStrings.xj(), a.BuildStrings.xk(), a.BuildStrings.xl());
			asmv1.SetAttribute(a.BuildStrings.xm(), a.BuildStrings.xh());
			doc.AppendChild(asmv1);

			System.Xml.XmlElement assemblyIdentity = doc.CreateElement(a.BuildStrings.xn());
			asmv1.AppendChild(assemblyIdentity);
			assemblyIdentity.SetAttribute(a.BuildStrings.xo(), a.BuildStrings.xp());
			assemblyIdentity.SetAttribute(a.BuildStrings.xq(), appName + a.BuildStrings.xr());

			System.Xml.XmlElement trustInfo = doc.CreateElement(a.BuildStrings.xs(), a.BuildStrings.xt());
			asmv1.AppendChild(trustInfo);

			System.Xml.XmlElement security = doc.CreateElement(a.BuildStrings.xu(), a.BuildStrings.xt());
			trustInfo.AppendChild(security);

			System.Xml.XmlElement reqLevel = doc.CreateElement(a.BuildStrings.xv(), a.BuildStrings.xw());
			security.AppendChild(reqLevel);
			// The requested-privilege element and its two attributes are emitted only when
			// RunAsAdmin is set; otherwise the requested-level element is left empty.
			if (options.RunAsAdmin) {
				System.Xml.XmlElement reqPrivil = doc.CreateElement(a.BuildStrings.xx(), a.BuildStrings.xw());
				reqLevel.AppendChild(reqPrivil);
				reqPrivil.SetAttribute(a.BuildStrings.xy(), a.BuildStrings.xz());
				reqPrivil.SetAttribute(a.BuildStrings.ya(), a.BuildStrings.yb());
			}

			System.Xml.XmlElement dependency = doc.CreateElement(a.BuildStrings.yc(), a.BuildStrings.xw());
			asmv1.AppendChild(dependency);

			System.Xml.XmlElement dependentAssembly = doc.CreateElement(a.BuildStrings.yd(), a.BuildStrings.xw());
			dependency.AppendChild(dependentAssembly);

			System.Xml.XmlElement description = doc.CreateElement(a.BuildStrings.ye(), a.BuildStrings.yf());
			description.InnerText = a.BuildStrings.yg();
			dependentAssembly.AppendChild(description);

			System.Xml.XmlElement compatibility = doc.CreateElement(a.BuildStrings.yh(), a.BuildStrings.yi());
			asmv1.AppendChild(compatibility);
			// Five sibling entries of the same element name are appended, each carrying a
			// different value for the same attribute.
			System.Xml.XmlElement applicationElement = doc.CreateElement(a.BuildStrings.yc(), a.BuildStrings.yi());
			compatibility.AppendChild(applicationElement);
			System.Xml.XmlElement supportedOSElement = doc.CreateElement(a.BuildStrings.yj(), a.BuildStrings.yi());
			supportedOSElement.SetAttribute(a.BuildStrings.yk(), a.BuildStrings.yl());
			applicationElement.AppendChild(supportedOSElement);
			supportedOSElement = doc.CreateElement(a.BuildStrings.yj(), a.BuildStrings.yi());
			applicationElement.AppendChild(supportedOSElement);
			supportedOSElement.SetAttribute(a.BuildStrings.yk(), a.BuildStrings.ym());
			supportedOSElement = doc.CreateElement(a.BuildStrings.yj(), a.BuildStrings.yi());
			applicationElement.AppendChild(supportedOSElement);
			supportedOSElement.SetAttribute(a.BuildStrings.yk(), a.BuildStrings.yn());
			supportedOSElement = doc.CreateElement(a.BuildStrings.yj(), a.BuildStrings.yi());
			applicationElement.AppendChild(supportedOSElement);
			supportedOSElement.SetAttribute(a.BuildStrings.yk(), a.BuildStrings.yo());
			supportedOSElement = doc.CreateElement(a.BuildStrings.yj(), a.BuildStrings.yi());
			applicationElement.AppendChild(supportedOSElement);
			supportedOSElement.SetAttribute(a.BuildStrings.yk(), a.BuildStrings.yp());

			System.Xml.XmlElement qualetroCompatibility = doc.CreateElement(a.BuildStrings.yq());
			asmv1.AppendChild(qualetroCompatibility);
			System.Xml.XmlElement runtimeCompatibilityElement = doc.CreateElement(a.BuildStrings.xn());
			qualetroCompatibility.AppendChild(runtimeCompatibilityElement);
			runtimeCompatibilityElement.SetAttribute(a.BuildStrings.yr(), a.BuildStrings.ys());
			runtimeCompatibilityElement.SetAttribute(a.BuildStrings.xq(), a.BuildStrings.yt());
			runtimeCompatibilityElement.SetAttribute(a.BuildStrings.xo(), a.BuildStrings.yu());
			runtimeCompatibilityElement.SetAttribute(a.BuildStrings.yv(), a.BuildStrings.yw());
			runtimeCompatibilityElement.SetAttribute(a.BuildStrings.yx(), a.BuildStrings.yy());
			runtimeCompatibilityElement.SetAttribute(a.BuildStrings.yz(), a.BuildStrings.yw());

			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			// UTF-8 without a byte-order mark, so the returned string does not start with a BOM
			// character.
			System.IO.StreamWriter sw = new System.IO.StreamWriter(ms, new System.Text.UTF8Encoding(false));
			doc.Save(sw);
			// The stream must be rewound after writing, or ReadToEnd would start at the end and
			// return an empty string.
			ms.Position = 0;
			//読み込む
			System.IO.StreamReader sr = new System.IO.StreamReader(ms);
			return sr.ReadToEnd();
		}

		/// <summary>
		/// Keyed by file name without directory, so when two source files carry a resource file
		/// with the same name, the one met last wins. A null Resources value passes the cast and is
		/// skipped.
		/// </summary>
		internal System.Collections.Generic.Dictionary<string, System.IO.FileInfo> CollectResourceFiles(System.Collections.Generic.List<ProduireFile> sourceFiles) {
			System.Collections.Generic.Dictionary<string, System.IO.FileInfo> files = new System.Collections.Generic.Dictionary<string, System.IO.FileInfo>();
			foreach (ProduireFile item in sourceFiles) {
				DesignerResource resources = (DesignerResource)item.Resources;
				if (resources is not null) {
					foreach (System.IO.FileInfo fileItem in resources.GetFiles()) {
						files[fileItem.Name] = fileItem;
					}
				}
			}
			return files;
		}

		internal void AddResourceFiles(System.Collections.Generic.Dictionary<string, System.IO.FileInfo> files) {
			// With no files, no resource stream is registered at all, so ResourceStreams gains no
			// a.BuildStrings.za() entry.
			if (files.Count == 0)
				return;
			System.Resources.ResourceWriter rw = this.AddResourceFile(a.BuildStrings.za());
			foreach (System.Collections.Generic.KeyValuePair<string, System.IO.FileInfo> item in files) {
				this.AddFileResource(item.Key, item.Value, rw);
			}
			// Closing the writer generates the resource data into the MemoryStream held in
			// ResourceStreams.
			rw.Close();
		}

		/// <summary>
		/// Each file is read whole into memory and stored as a byte-array resource under its file
		/// name.
		/// </summary>
		void AddFileResource(string name, System.IO.FileInfo file, System.Resources.IResourceWriter writer) {
			byte[] buf = System.IO.File.ReadAllBytes(file.FullName);
			writer.AddResource(name, buf);
		}

		/// <summary>
		/// アプリケーション用のプラグインファイルを配置します。
		/// </summary>
		/// <param name="files"></param>
		internal void ResolvePlugins(System.Collections.Generic.List<ProduireFile> files) {
			// Plugins are searched in this executable's directory and a subdirectory of it, and
			// the list is rebuilt from scratch on each call. The assembly defining IProduireClass
			// is always entered first.
			string path = FileUtils.OnlyDirectory(FileUtils.GetExecutablePath());
			this.pluginFiles.Clear();
			this.pluginFiles.Add(new PluginFile(typeof(IProduireClass).Assembly));
			Torbetix.TypeModel.PluginManager manager = new Torbetix.TypeModel.PluginManager(new string[] {
				path,
				path + a.BuildStrings.zb()
			});
			foreach (ProduireFile item in files) {
				if (item.Plugins.Count != 0) {
					foreach (Torbetix.Ast.PluginReference plugin in item.Plugins) {
						this.AddPluginFile(plugin.FileName, manager);
					}
				}
			}
			// For any packaging other than All, direct references of each assembly yielded by
			// collector.gk() are screened. Skipped are the core library, already listed plugins,
			// names starting with a.BuildStrings.zc(), anything in the core library's folder,
			// in-memory or missing files and duplicates. What is left goes to externalFileList for
			// Close to copy.
			if (options.Packaging != PluginPackaging.All) {
				App.Cli.AssemblyCollector collector = new App.Cli.AssemblyCollector();
				foreach (ProduireFile item in files) {
					collector.gk(item);
				}
				System.Reflection.Assembly stringAsm = typeof(string).Assembly;
				string stringAsmDir = System.IO.Path.GetDirectoryName(stringAsm.Location);
				foreach (System.Reflection.Assembly item2 in collector.gk()) {
					this.AddAssembly(item2);
					System.Reflection.AssemblyName[] assemblyNameList = item2.GetReferencedAssemblies();
					foreach (System.Reflection.AssemblyName assName in assemblyNameList) {
						if (assName.ContentType != System.Reflection.AssemblyContentType.WindowsRuntime) {
							System.Reflection.Assembly depAsm;
							try {
								depAsm = System.Reflection.Assembly.Load(assName);
							} catch (System.IO.FileNotFoundException) {
								continue;
							}
							if (depAsm == stringAsm || this.ContainsAssembly(depAsm))
								continue;
							if (assName.FullName.StartsWith(a.BuildStrings.zc()) || depAsm.Location.StartsWith(stringAsmDir) || string.IsNullOrEmpty(depAsm.Location) || !System.IO.File.Exists(depAsm.Location) || externalFileList.Contains(depAsm.Location))
								continue;
							externalFileList.Add(depAsm.Location);
						}
					}
				}
			}
		}

		/// <summary>
		/// ウィンドウ系ライブラリがロードされている場合はtrueを返します。
		/// </summary>
		public bool IsUseWinControl() {
			// Matches by prefix of PluginFile.Key, the assembly full name, against
			// a.BuildStrings.zd().
			foreach (PluginFile item in pluginFiles) {
				if (item.Key.StartsWith(a.BuildStrings.zd())) {
					return true;
				}
			}
			return false;
		}

		internal System.Resources.ResourceWriter CreateResourceWriter() {
			this.resourceStream = new System.IO.MemoryStream();
			this.resourceWriter = new System.Resources.ResourceWriter(this.resourceStream);
			return this.resourceWriter;
		}

		/// <summary>
		/// Does nothing unless CreateResourceWriter ran first. Each plugin's file bytes are
		/// embedded under its Key, the same string EmitPluginLoad pushes with ldstr.
		/// </summary>
		public void AttendResourcePlugins() {
			if (this.resourceWriter == null)
				return;
			foreach (PluginFile item in pluginFiles) {
				byte[] buf = System.IO.File.ReadAllBytes(item.Location);
				this.resourceWriter.AddResource(item.Key, buf);
			}
		}
		/// <summary>
		/// プラグインファイルを実行ファイルと同じディレクトリに出力します。
		/// </summary>
		public void CopyPlugins() {
			foreach (PluginFile item in pluginFiles) {
				try {
					// Existing files are overwritten. A failed copy is skipped without a message,
					// so only successful copies are printed.
					System.IO.File.Copy(item.Location, System.IO.Path.Combine(asmDir, System.IO.Path.GetFileName(item.Location)), true);
					System.Console.WriteLine(a.BuildStrings.ze() + item.Location);
				} catch (System.Exception) {
					continue;
				}
			}
		}

		void CopyExternalFiles() {
			foreach (string file in externalFileList) {
				try {
					System.IO.File.Copy(file, System.IO.Path.Combine(asmDir, System.IO.Path.GetFileName(file)), true);
					System.Console.WriteLine(a.BuildStrings.zf() + file);
				} catch (System.Exception) {
					continue;
				}
			}
		}
		/// <summary>
		/// 中間ファイルを削除します。
		/// </summary>
		public virtual void Close() {
			// The created files are deleted before the external files are copied, and the list is
			// cleared so a second Close does not try to delete them again.
			foreach (string file in this.createdFiles) {
				System.IO.File.Delete(file);
			}
			this.createdFiles.Clear();
			this.CopyExternalFiles();
		}

		/// <summary>
		/// Emits the runtime start-up for plugins. The assembly table field is passed through a
		/// PluginManager static method and stored back, the resolve handler is added to the
		/// current domain, and a new PluginManager is left in the returned local.
		/// </summary>
		internal System.Reflection.Emit.LocalBuilder EmitPluginLoad(System.Reflection.Emit.ILGenerator il) {
			// Reads asmlistField and resolveMethod, so MakeMainClassFields and MakeResolveMethod
			// must have run before this.
			il.Emit(System.Reflection.Emit.OpCodes.Ldsfld, asmlistField);
			il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(Torbetix.TypeModel.PluginManager).GetMethod(a.BuildStrings.zg()));
			il.Emit(System.Reflection.Emit.OpCodes.Stsfld, asmlistField);
			il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(System.AppDomain).GetProperty(a.BuildStrings.zh()).GetGetMethod());
			// A null target is pushed because the resolve method is static; the delegate
			// constructor takes that target plus the method pointer from ldftn.
			il.Emit(System.Reflection.Emit.OpCodes.Ldnull);
			il.Emit(System.Reflection.Emit.OpCodes.Ldftn, resolveMethod);
			il.Emit(System.Reflection.Emit.OpCodes.Newobj, typeof(System.ResolveEventHandler).GetConstructor(new System.Type[] {
				typeof(object),
				typeof(System.IntPtr)
			}));
			il.Emit(System.Reflection.Emit.OpCodes.Callvirt, typeof(System.AppDomain).GetEvent(a.BuildStrings.zi()).GetAddMethod());
			// manager = new PluginManager();
			System.Reflection.Emit.LocalBuilder manager = il.DeclareLocal(typeof(Torbetix.TypeModel.PluginManager));
			il.Emit(System.Reflection.Emit.OpCodes.Newobj, typeof(Torbetix.TypeModel.PluginManager).GetConstructor(System.Type.EmptyTypes));
			il.Emit(System.Reflection.Emit.OpCodes.Stloc, manager);
			switch (options.Packaging) {
				case PluginPackaging.All:
				case PluginPackaging.IncludeRequiredOnly:
					System.Reflection.MethodInfo registAssembly = typeof(Torbetix.TypeModel.PluginManager).GetMethod(a.BuildStrings.zj(), new System.Type[] {
						typeof(System.Reflection.Assembly),
						typeof(string)
					});
					// One registration per listed plugin. The call's return value is popped so the
					// evaluation stack stays balanced between iterations.
					foreach (PluginFile item in pluginFiles) {
						il.Emit(System.Reflection.Emit.OpCodes.Ldloc, manager);
						il.Emit(System.Reflection.Emit.OpCodes.Ldsfld, asmlistField);
						il.Emit(System.Reflection.Emit.OpCodes.Ldstr, item.Key);
						App.Cli.ArgumentEmitter.gl(il, asmListType, a.BuildStrings.zk());
						il.Emit(System.Reflection.Emit.OpCodes.Ldstr, System.IO.Path.GetFileName(item.Location));
						il.Emit(System.Reflection.Emit.OpCodes.Callvirt, registAssembly);
						il.Emit(System.Reflection.Emit.OpCodes.Pop);
					}
					break;
			}
			// The static call named by a.BuildStrings.zl() is emitted only for packaging modes
			// other than All and IncludeRequiredOnly, which register plugins above instead.
			switch (options.Packaging) {
				case PluginPackaging.All:
				case PluginPackaging.IncludeRequiredOnly:
					break;
				default:
					il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(Torbetix.TypeModel.PluginManager).GetMethod(a.BuildStrings.zl()));
					break;
			}
			return manager;
		}

		/// <summary>
		/// Missing VersionInfo keys leave buf or desc null, and the attribute is then built with a
		/// null argument. All four attributes use the single-string constructor.
		/// </summary>
		internal static void SetAssemblyAttributes(System.Reflection.Emit.AssemblyBuilder builder, CompileOptions options) {
			string buf;
			options.VersionInfo.TryGetValue(a.BuildStrings.wg(), out buf);
			string desc;
			options.VersionInfo.TryGetValue(a.BuildStrings.wk(), out desc);
			string ver = options.FormatVersionString();
			System.Reflection.Emit.CustomAttributeBuilder xname = new System.Reflection.Emit.CustomAttributeBuilder(typeof (PluginNameAttribute).GetConstructor (PluginNameAttributeType), new object[] { buf });
			builder.SetCustomAttribute (xname);
			System.Reflection.Emit.CustomAttributeBuilder xdesc = new System.Reflection.Emit.CustomAttributeBuilder(typeof (PluginDescriptionAttribute).GetConstructor (PluginNameAttributeType), new object[] { desc });
			builder.SetCustomAttribute (xdesc);
			System.Reflection.Emit.CustomAttributeBuilder xver = new System.Reflection.Emit.CustomAttributeBuilder(typeof (PluginVersionAttribute).GetConstructor (PluginNameAttributeType), new object[] { ver });
			builder.SetCustomAttribute (xver);
			// The accepted-version attribute receives the same string that MakeManifest uses for
			// the XML declaration version.
			System.Reflection.Emit.CustomAttributeBuilder xsc = new System.Reflection.Emit.CustomAttributeBuilder(typeof (PluginAcceptVersionAttribute).GetConstructor (PluginNameAttributeType), new object[] { a.BuildStrings.xh() });
			builder.SetCustomAttribute (xsc);
		}

		/// <summary>
		/// Defines a private static method with the (object, ResolveEventArgs) to Assembly shape
		/// that ResolveEventHandler needs, so EmitPluginLoad can bind it with ldftn. Local 0 holds
		/// a string and local 1 an Assembly.
		/// </summary>
		public void MakeResolveMethod(System.Reflection.Emit.TypeBuilder mainClassType) {
			resolveMethod = mainClassType.DefineMethod(a.BuildStrings.zm(), (System.Reflection.MethodAttributes.Private | (System.Reflection.MethodAttributes.Static | System.Reflection.MethodAttributes.HideBySig)), typeof (System.Reflection.Assembly), new System.Type[] {
				typeof (object),
				typeof (System.ResolveEventArgs)
			});
			resolveMethod.InitLocals = true;
			System.Reflection.Emit.ILGenerator _prIL_HA = resolveMethod.GetILGenerator();
			_prIL_HA.DeclareLocal(typeof(string));
			_prIL_HA.DeclareLocal(typeof (System.Reflection.Assembly));
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
			App.Cli.ArgumentEmitter.gl(_prIL_HA, typeof(System.ResolveEventArgs), a.BuildStrings.zn());
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Stloc_0);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldsfld, asmlistField);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldloc_0);
			App.Cli.ArgumentEmitter.gl(_prIL_HA, asmListType, a.BuildStrings.zo(), new System.Type[] { typeof(string) });
			System.Reflection.Emit.Label labReturnNothing = _prIL_HA.DefineLabel();
			// Branches straight to the final lookup when the value left by the preceding call is
			// non-zero. Otherwise it goes on to the loading path.
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Brtrue_S, labReturnNothing);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldsfld, asmlistField);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldloc_0);
			// A null value is stored under the name in local 0 through the setter of the table's
			// a.BuildStrings.zk() property, before the load is attempted.
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldnull);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Callvirt, asmListType.GetProperty(a.BuildStrings.zk()).GetSetMethod());
			// The resource read, the byte[] cast and the Assembly call all sit inside the try
			// block, so a failure in any of them is caught and popped. Execution then falls
			// through to the final lookup instead of throwing from the handler.
			_prIL_HA.BeginExceptionBlock();
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldsfld, resourceManagerField);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldloc_0);
			App.Cli.ArgumentEmitter.gl(_prIL_HA, typeof(System.Resources.ResourceManager), a.BuildStrings.zp(), new System.Type[] { typeof(string) });
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Castclass, typeof(byte[]));
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Call, typeof(System.Reflection.Assembly).GetMethod(a.BuildStrings.zq(), new System.Type[] { typeof(byte[]) }));
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Stloc_1);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldsfld, asmlistField);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldloc_1);
			App.Cli.ArgumentEmitter.gl(_prIL_HA, typeof(System.Reflection.Assembly), a.BuildStrings.zr());
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldloc_1);
			App.Cli.ArgumentEmitter.gm(_prIL_HA, asmListType, a.BuildStrings.zk());
			_prIL_HA.BeginCatchBlock(WKTypes.Object);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Pop);
			_prIL_HA.EndExceptionBlock();
			// Both paths meet here: the returned value comes from reading the table again for the
			// name in local 0.
			_prIL_HA.MarkLabel(labReturnNothing);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldsfld, asmlistField);
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ldloc_0);
			App.Cli.ArgumentEmitter.gl(_prIL_HA, asmListType, a.BuildStrings.zk());
			_prIL_HA.Emit(System.Reflection.Emit.OpCodes.Ret);
		}
		/// <summary>
		/// Defines a private static (object, UnhandledExceptionEventArgs) method whose body passes
		/// an Exception taken from the event args to a RuntimeHelper method.
		/// </summary>
		public void MakeHandleExceptionMethod(System.Reflection.Emit.TypeBuilder mainClassType) {
			//これがハンドルされない例外を引っ掛ける関数
			handleExceptionMethod = mainClassType.DefineMethod(a.BuildStrings.zs(), (System.Reflection.MethodAttributes.Private | (System.Reflection.MethodAttributes.Static | System.Reflection.MethodAttributes.HideBySig)), typeof (void), new System.Type[] {
				typeof (object),
				typeof (System.UnhandledExceptionEventArgs)
			});
			handleExceptionMethod.InitLocals = true;
			System.Reflection.Emit.ILGenerator handleMethodBody = handleExceptionMethod.GetILGenerator();
			handleMethodBody.DeclareLocal(typeof(System.Exception));
			handleMethodBody.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
			App.Cli.ArgumentEmitter.gl(handleMethodBody, typeof(System.UnhandledExceptionEventArgs), a.BuildStrings.zt());
			handleMethodBody.Emit(System.Reflection.Emit.OpCodes.Castclass, typeof(System.Exception));
			handleMethodBody.Emit(System.Reflection.Emit.OpCodes.Stloc_0);
			handleMethodBody.Emit(System.Reflection.Emit.OpCodes.Ldloc_0);
			App.Cli.ArgumentEmitter.gl(handleMethodBody, typeof(Torbetix.RuntimeHelper), a.BuildStrings.zu(), new System.Type[] { typeof(System.Exception) });
			handleMethodBody.Emit(System.Reflection.Emit.OpCodes.Ret);
		}

		public System.Reflection.Emit.ModuleBuilder ModuleBuilder {
			get {
				return moduleBuilder;
			}
		}
		public System.Reflection.Emit.FieldBuilder AssemblyListField {
			get {
				return asmlistField;
			}
		}
		public System.Reflection.Emit.FieldBuilder ResourceManagerField {
			get {
				return resourceManagerField;
			}
		}
		public System.Reflection.Emit.MethodBuilder MyResolverMethod {
			get {
				return resolveMethod;
			}
			set {
				resolveMethod = value;
			}
		}
		public System.Collections.Generic.List<PluginFile> PluginFiles {
			get { return pluginFiles; }
		}
		/// <summary>
		/// Emits the same sequence as the try block of the resolve method, but with caller-supplied
		/// types and resource name. It writes and reads local slot 1 directly, so the target method
		/// must declare a local at index 1 that can hold an Assembly.
		/// </summary>
		public void WriteAssemblyLoad(System.Reflection.Emit.ILGenerator il, string resourceName, System.Type typeAssembly, System.Type typeDictionary) {
			il.Emit(System.Reflection.Emit.OpCodes.Ldsfld, resourceManagerField);
			il.Emit(System.Reflection.Emit.OpCodes.Ldstr, resourceName);
			App.Cli.ArgumentEmitter.gl(il, typeof(System.Resources.ResourceManager), a.BuildStrings.zp(), new System.Type[]{typeof(string)});
			il.Emit(System.Reflection.Emit.OpCodes.Castclass, typeof(byte[]));
			il.Emit(System.Reflection.Emit.OpCodes.Call, typeAssembly.GetMethod(a.BuildStrings.zq(), new System.Type[]{typeof(byte[])}));
			il.Emit(System.Reflection.Emit.OpCodes.Stloc_1);
			il.Emit(System.Reflection.Emit.OpCodes.Ldsfld, asmlistField);
			il.Emit(System.Reflection.Emit.OpCodes.Ldloc_1);
			App.Cli.ArgumentEmitter.gl(il, typeAssembly, a.BuildStrings.zr());
			il.Emit(System.Reflection.Emit.OpCodes.Ldloc_1);
			App.Cli.ArgumentEmitter.gm(il, typeDictionary, a.BuildStrings.zk());
		}
		public void MakeMainClassFields(System.Reflection.Emit.TypeBuilder mainClassType) {
			// FieldAttributes.FamANDAssem (2) or'd with Family (4) gives access value 6, which
			// equals FieldAttributes.Public. The resource manager field stays private.
			asmlistField = mainClassType.DefineField(a.BuildStrings.zv(), asmListType, System.Reflection.FieldAttributes.FamANDAssem | System.Reflection.FieldAttributes.Family | System.Reflection.FieldAttributes.Static);
			resourceManagerField = mainClassType.DefineField(a.BuildStrings.zw(), typeof(System.Resources.ResourceManager), System.Reflection.FieldAttributes.Private | System.Reflection.FieldAttributes.Static);
		}

		/// <summary>
		/// A null name emits nothing. Otherwise the name is pushed and passed to the static
		/// ScriptEngine method taking one string.
		/// </summary>
		internal void EmitScriptCall(System.Reflection.Emit.ILGenerator il, string name) {
			if (name is not null) {
				il.Emit(System.Reflection.Emit.OpCodes.Ldstr, name);
				il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(ScriptEngine).GetMethod(a.BuildStrings.zx(), new System.Type[] {
					WKTypes.String
				}));
			}
		}

		/// <summary>
		/// Requires CreateResourceWriter to have run. Closing the writer first generates the
		/// resource data into the stream, which ToArray then copies.
		/// </summary>
		internal byte[] GetResourceBytes() {
			this.resourceWriter.Close();
			return this.resourceStream.ToArray();
		}
	}

	/// <summary>
	/// One plugin assembly: Key is its full name, used for de-duplication, resource names and
	/// runtime registration, and Location is the file path, used for copying and reading its bytes.
	/// </summary>
	public class PluginFile {
		public string Key;
		public string Location;

		public PluginFile(string location, string key) {
			Location = location;
			Key = key;
		}

		public PluginFile(System.Reflection.Assembly assembly) {
			Location = assembly.Location;
			Key = assembly.FullName;
		}
	}
}
