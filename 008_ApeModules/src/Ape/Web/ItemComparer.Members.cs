using Core;

namespace Ape.Web {
	internal partial class ItemComparer {
		/// <summary>
		/// Orders filters by rank (ModuleVersion), lowest first.
		/// </summary>
		static int CompareItems(ItemComparer comparer, ModuleStream x, ModuleStream y) {
			return x.ModuleVersion.CompareTo(y.ModuleVersion);
		}
	}
}
