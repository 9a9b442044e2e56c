using System.Collections.Generic;
using System.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // The data object of the ObjectDataSource of Controls.aspx.
    [DataObject]
    public class ItemStore
    {
        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public List<Item> GetItems(string prefix)
        {
            List<Item> items = new List<Item>();
            for (int i = 1; i <= 3; i++)
                items.Add(new Item { Id = i, Name = prefix + i });
            return items;
        }
    }

    public class Item
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // The code-behind class of Controls.aspx: the member that its PageMemberParameter reads.
    public class ControlsPage : EvvaVik.ZalriNia.Framework.Web.UI.Page
    {
        public string PageValue = "page";
    }
}
