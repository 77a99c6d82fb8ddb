using System;
using System.Collections.Generic;
using System.IO;
using Torbetix.Ast;
using Torbetix.Compiler.Properties;

namespace Torbetix.Compiler
{
	public class CompileOptions
	{
		public CompileKind Kind;
		public bool X86ModeOnly, RunAsAdmin;
		internal bool ShowDiagnostics;
		public bool WinForms, Wpf;
		public string DreamerPhrase;
		public string AppEnvironmentName;
		public string IconFile, KeyContainer, KeyFile;
		public bool OutputPdb;

		public PluginPackaging Packaging=PluginPackaging.IncludeRequiredOnly;

		public string MessageNotifierName=typeof(ConsoleMessageNotifier).AssemblyQualifiedName;

		public int[] ProjectVersion=[1, 0, 0, 0];

		public readonly Dictionary<string, string> VersionInfo=[];
		public bool HasRemoteDebugger;

		/// <summary>
		/// Copies the entries in and overwrites keys already present, rather than replacing the
		/// dictionary, which is readonly.
		/// </summary>
		public void SetVersionInfo(Dictionary<string,string> versionInfo)
		{
			foreach(var entry in versionInfo)
				this.VersionInfo[entry.Key]=entry.Value;
		}

		public void SetFromProduireFile(ProduireFile qualetro)
		{
			this.RunAsAdmin=qualetro.Global.ContainsAnnotation(KomeWords.管理者実行);

			// Falls back to the source file name without its extension when no product name is
			// annotated; for example "app.qualetro" gives "app".
			if(!qualetro.Global.TryGetAnnotation(KomeWords.製品名, out string product)) { product=Path.GetFileNameWithoutExtension(qualetro.FullPath); }
			this.VersionInfo[KomeWords.製品名] = product;

			if(qualetro.Global.TryGetAnnotation(KomeWords.著作権, out string copyright))
				this.VersionInfo[KomeWords.著作権] = copyright;

			string description=qualetro.Global.GetAnnotationParam(KomeWords.説明);
			if(!string.IsNullOrEmpty(description))
				this.VersionInfo[KomeWords.説明] = description;

			if(qualetro.Global.TryGetAnnotation(KomeWords.バージョン, out string version))
				this.SetVersion(version);
		}

		public void SetVersion(string versionString)
		{
			if(string.IsNullOrWhiteSpace(versionString))
			{
				this.ProjectVersion=new int[]{1, 0, 0, 0};
				return;
			}

			this.ProjectVersion=new int[4];

			string[] versionTokens=versionString.Split('.');
			int.TryParse(versionTokens[0], out this.ProjectVersion[0]);
			if(versionTokens.Length>1) { int.TryParse(versionTokens[1], out this.ProjectVersion[1]); }
			if(versionTokens.Length>2) { int.TryParse(versionTokens[2], out this.ProjectVersion[2]); }
			if(versionTokens.Length>3) { int.TryParse(versionTokens[3], out this.ProjectVersion[3]); }
		}

		internal string FormatVersionString()
			=> string.Format(Resources.ProductVersionFormat, this.ProjectVersion[0], this.ProjectVersion[1], this.ProjectVersion[2], this.ProjectVersion[3]);

		public void SetMessageNotifier(Type type) => this.MessageNotifierName = type.AssemblyQualifiedName;
		/// <summary>
		/// Passing true makes Type.GetType throw when the name cannot be resolved, instead of
		/// returning null.
		/// </summary>
		internal Type GetMessageNotifierType() => Type.GetType(this.MessageNotifierName, true);
	}
}
