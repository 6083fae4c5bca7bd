/*
 * Supplies one shared ModuleStream comparer through Instance; the private constructor blocks other
 * instances, and Compare forwards to CompareItems.
 */
using System.Collections.Generic;
using Core;

namespace Ape.Web {
	internal partial class ItemComparer : IComparer<ModuleStream> {
		ItemComparer() {}
		public int Compare(ModuleStream x, ModuleStream y) {
			return CompareItems(this, x, y);
		}
		static readonly ItemComparer comparer=new ItemComparer();
		public static ItemComparer Instance {
			get { return comparer; }
		}
	}
}
