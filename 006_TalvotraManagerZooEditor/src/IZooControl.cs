using System;
using Talvotra.Manager.Lib;
using Talvotra.Zoo.Helper;

namespace Talvotra.Manager.ZooEditor
{
	/// <summary>
	/// A Zoo panel for one kind of node (the server, or a site or application).
	/// </summary>
	public interface IZooControl
	{
		event EventHandler Modified;

		void InitPath(IServerAPI serverApi, IIISNode iisNode);

		bool HasUnsavedChanges();

		/// <summary>
		/// True when the changes are saved.
		/// </summary>
		bool TrySaveChanges();

		void Reload();

		void Close();

		bool IsApplicationSelected { get; }

		bool IsWebConsoleAllowed { get; }

		void ShowProperties();

		void StartWebConsole();

		void StartIde();

		void ExportEnvs();
	}
}
