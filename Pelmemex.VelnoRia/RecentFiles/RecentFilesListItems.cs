/*
 * Holds a most-recent-first list of strings capped at a maximum count. Adding moves or inserts the
 * entry at the front and then drops entries past the cap, and setting MaximumItems trims at once.
 */
using System.Collections.Generic;

namespace Pelmemex.VelnoRia.RecentFiles
{
  public class RecentFilesListItems : List<string>
  {
    #region Members

    private int maximumItems;

    #endregion

    #region Properties

    public int MaximumItems
    {
      set
      {
        this.maximumItems = value;
        TrimToMaximumItems();
      }
      get
      {
        return this.maximumItems;
      }
    }

    #endregion

    #region Constructor

    public RecentFilesListItems(int maximumItems)
    {
      this.maximumItems = maximumItems;
    }

    #endregion Constructor

    /// <summary>
    /// Hides List.Add, so a call through a List&lt;string&gt; reference skips the reordering and
    /// the cap. Returns -1 when value is already first, else 0. Example: [a,b,c] with Add("c")
    /// removes index 2 and reinserts, giving [c,a,b].
    /// </summary>
    public new int Add(string value)
    {
      int index = IndexOf(value);
      if (index == 0)
      {
        // Already top of the list
        return -1;
      }

      if (index > 0)
      {
        // It's in the list somewhere, so just move from that position
        RemoveAt(index);
      }

      Insert(0, value);
      TrimToMaximumItems();

      return 0;
    }

    #region Private methods

    /// <summary>
    /// Removes at the cap index once per surplus item. Example: 7 items with a cap of 5 runs for
    /// index 6 and 5, removing index 5 twice.
    /// </summary>
    private void TrimToMaximumItems()
    {
      if (this.Count > this.maximumItems)
      {
        for (int index = this.Count - 1; index >= this.maximumItems; index--)
        {
          RemoveAt(this.maximumItems);
        }
      }
    }

    #endregion
  }
}
