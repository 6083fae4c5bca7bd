/*
 * Collects named values in a dictionary only when built with appModeChecked true. Otherwise
 * SetItem drops them and GetItems returns null.
 */
using System.Collections.Generic;
using System.Web;
using Core;


namespace Ape.Web
{
    class ParameterStore : IItemBag
    {
        readonly bool _appModeChecked;
        readonly Dictionary<string, object> _itemTable;

        public ParameterStore(bool appModeChecked)
        {
            _appModeChecked = appModeChecked;
            if (_appModeChecked)
                _itemTable = new Dictionary<string, object>();
        }

        public void SetItem(string itemName, object itemValue)
        {
            if (!_appModeChecked)
                return;
            // Add throws on a repeated item name rather than overwriting it.
            _itemTable.Add(itemName, itemValue);
        }

        public Dictionary<string, object> GetItems()
        {
            return _itemTable;
        }
    }
}
