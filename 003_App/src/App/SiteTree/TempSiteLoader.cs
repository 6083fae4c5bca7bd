using System;
using Talvotra.Ape.Manager;

namespace App.SiteTree
{
    /// <summary>
    /// The root of the site tree: the server node, whose children are read from IIS when first
    /// asked for.
    /// </summary>
    internal static class TempSiteLoader
    {
        public static TreeNode2 Load(IisManager iisManager, string rootDir)
        {
            return new ServerNode(iisManager, rootDir);
        }
    }
}
