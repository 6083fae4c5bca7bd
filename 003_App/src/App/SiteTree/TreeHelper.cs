/*
 * Builds a Windows Forms site tree from a single TreeNode2 root and colours nodes by image and
 * registration status. It also offers file, version and URL helpers and a recursive search by
 * physical directory. Bindings are split on ':' and read by position, so callers must pass strings
 * with at least four parts.
 */
using Talvotra.Ape.Editor.IIS;
using Talvotra.Ape.Manager;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
namespace App.SiteTree
{
	internal partial class TreeHelper
	{
		/// <summary>
		/// Clears the tree and, when current is non-null, adds it as the only root, labelled by
		/// NickName or else Name. A null current leaves the tree empty.
		/// </summary>
		internal static void RebuildTree(TreeView tree, TreeNode2 current)
		{
			tree.BeginUpdate();
			tree.Nodes.Clear();
			bool flag2 = current != null;
			if (flag2)
			{
				TreeNode treeNode = new TreeNode((current.NickName == null) ? current.Name : current.NickName);
				treeNode.ForeColor = SystemColors.WindowText;
				tree.Nodes.Add(treeNode);
				// Tag must be set before UpdateTreeNode, which casts Tag back to TreeNode2.
				treeNode.Tag = current;
				TreeHelper.UpdateTreeNode(treeNode);
				treeNode.Expand();
			}
			tree.EndUpdate();
		}

		public static void UpdateTreeNode(TreeNode node)
		{
			TreeHelper.ColourTreeNode((TreeNode2)node.Tag, node, true);
		}

		public static void ColourTreeNode(TreeNode2 iisNodeBase, TreeNode treeNode, bool checkRegistration)
		{
			treeNode.ImageIndex = iisNodeBase.getImageIndex();
			treeNode.SelectedImageIndex = iisNodeBase.getImageIndex();
			if (checkRegistration)
			{
				if (iisNodeBase.HasHtaccess())
				{
					treeNode.ForeColor = SystemColors.WindowText;
				}
				iisNodeBase.HasWebconfig();
				// An unregistered node turns red, which overrides the colour set above.
				bool flag2 = !iisNodeBase.ApeRegistration.IsApeRegistered();
				if (flag2)
				{
					treeNode.ForeColor = Color.FromArgb(230, 0, 0);
				}
			}
		}

		/// <summary>
		/// Appends the whole file to sb and returns true. If the stream cannot read, it still
		/// returns true with nothing appended. FileShare.Read lets other readers keep the file
		/// open.
		/// </summary>
		public static bool ReadFile(string fullFileName, StringBuilder sb)
		{
			try
			{
				using (FileStream fileStream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					bool canRead = fileStream.CanRead;
					if (canRead)
					{
						using (StreamReader streamReader = new StreamReader(fileStream))
						{
							sb.Append(streamReader.ReadToEnd());
						}
					}
				}
			}
			catch (UnauthorizedAccessException)
			{
				// Access and I/O errors, including a missing file, return false instead of
				// throwing.
				return false;
			}
			catch (IOException)
			{
				return false;
			}
			return true;
		}

		public static string GetCurrentApeVersion()
		{
			string result = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			return result;
		}

		public static string GetBrowseString(string binding)
		{
			string result;
			try
			{
				// A binding with fewer than four parts throws IndexOutOfRangeException here, which
				// the catch turns into an empty string.
				string[] array = binding.Split(new char[]
				{
					':'
				});
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append((string)StringTable.ReadText4850Len14());
				bool flag2 = !string.IsNullOrEmpty(array[3]);
				if (flag2)
				{
					stringBuilder.Append(array[3]).Append((string)StringTable.ReadText3724Len8());
				}
				// The format receives the parts in the order 1, 2, 0.
				stringBuilder.AppendFormat((string)StringTable.ReadText4202Len26(), array[1], array[2], array[0]);
				result = stringBuilder.ToString();
			}
			catch (Exception)
			{
				result = string.Empty;
			}
			return result;
		}

		public static string GetUrl(TreeNode2 iisNodeBase, string binding)
		{
			// There is no catch here, so fewer than four parts throws to the caller.
			string[] array = binding.Split(new char[]
			{
				':'
			});
			return string.Format((string)StringTable.ReadText3592Len32(), new object[]
			{
				array[0],
				(array[3].Length > 0) ? array[3] : ((array[1].Length > 1) ? array[1] : (string)StringTable.ReadText1592Len18()),
				array[2],
				iisNodeBase.getUrlRest()
			});
		}

		public static string getPhysicalPath(TreeNode node)
		{
			TreeNode2 iisNodeBase = node.Tag as TreeNode2;
			bool flag2 = iisNodeBase == null;
			string result;
			if (flag2)
			{
				result = null;
			}
			else
			{
				result = iisNodeBase.WebDirectory.PhysicalPath;
			}
			return result;
		}

		/// <summary>
		/// Searches depth-first in pre-order and returns the first node whose path equals dirname,
		/// ignoring case. Nodes without a TreeNode2 tag never match, but their children are still
		/// searched.
		/// </summary>
		public static TreeNode findNodeByDirectory(TreeNode rootNode, string dirname)
		{
			string physicalPath = TreeHelper.getPhysicalPath(rootNode);
			bool flag2 = !string.IsNullOrEmpty(physicalPath) && string.Equals(dirname, physicalPath, StringComparison.OrdinalIgnoreCase);
			TreeNode result;
			if (flag2)
			{
				result = rootNode;
			}
			else
			{
				foreach (object obj in rootNode.Nodes)
				{
					TreeNode rootNode2 = (TreeNode)obj;
					TreeNode treeNode = TreeHelper.findNodeByDirectory(rootNode2, dirname);
					bool flag4 = treeNode != null;
					if (flag4)
					{
						return treeNode;
					}
				}
				result = null;
			}
			return result;
		}

		internal static TreeNode2 LoadSiteNode(EIISVersion platform, string uniqueFileName)
		{
			IisManager iisManager = IisManagerFactory.Create(platform);
			TreeNode2 result = TempSiteLoader.Load(iisManager, uniqueFileName);
			return result;
		}

		public static readonly string TEMP_TREE_NODE = (string)StringTable.ReadText1308Len10();

		public static readonly int LIMIT_SITES_COUNT = 20;
	}
}
