/*
 * Describes a node in a tree of sites, applications and directories. Each node links upward
 * through a TreeNode2 parent and reaches the server through its IisManager Impl. Nodes expose
 * path, binding and configuration-file lookups alongside Ape registration actions, and they
 * implement IComparable so they can be compared with one another.
 */
namespace App.SiteTree
{
	internal interface ITreeNode : System.IComparable
	{
		TreeNode2 Parent { get; set; }

		Talvotra.Ape.Manager.IisManager Impl { get; set; }

		string Name { get; set; }

		object Tag { get; set; }

		Talvotra.Ape.Manager.ApeRegistrationStatus ApeRegistration { get; }

		int getImageIndex();

		string getVirtualPath();

		string getTitle();

		System.Collections.Generic.List<TreeNode2> GetChildren();

		System.Collections.Generic.List<TreeNode2> GetOrUpdateChildren();

		string getSiteName();

		string getApplicationVirtualPath();

		bool HasWebconfig();

		bool HasHtaccess();

		string getConfFileName();

		string getWebConfigFileName();

		string getWebConfigPhysicalPath();

		System.Collections.Generic.List<string> getSiteBindings();

		string getConfPhysicalPath();

		bool apeIsAllowed();

		void UnregisterApe();

		void RegisterApe();

		void EnshureIsApeNotRegistered();

		void UpdateChildren();

		string GetWarningMessage();

		string getPhysicalPath();

		ApplicationNode getApplication();

		void UpgradeApe();
	}
}
