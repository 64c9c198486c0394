// A tree of data nodes with a table of named items per node, written from its callers in the
// matrix UI (menu items) and module management (the module tree).
using System.Collections;
using System.Collections.Generic;

namespace Pelmemex.VelnoRia.Common
{
    public class DataTree
    {
        public DataTree(object data)
        {
            Data = data;
        }

        /// <summary>The node's own data (e.g. a module instance ID).</summary>
        public object Data { get; set; }

        /// <summary>Named items of the node; a missing name reads as null.</summary>
        public Hashtable DataTable { get; } = new Hashtable();

        public List<DataTree> ChildNodes { get; } = new List<DataTree>();

        public object DataTableItem(string name) => DataTable[name];

        public DataTree AddChild(object data)
        {
            DataTree child = new DataTree(data);
            ChildNodes.Add(child);
            return child;
        }

        /// <summary>A copy of the child list, so children can be removed while it is walked.</summary>
        public List<DataTree> ChildNodeListCopy() => new List<DataTree>(ChildNodes);

        public void ClearChildren() => ChildNodes.Clear();

        /// <summary>The first node of this subtree (this one first, then depth first) whose data equals the given data, or null.</summary>
        public DataTree FindSingleNode(object data)
        {
            if (Equals(Data, data))
                return this;
            foreach (DataTree child in ChildNodes)
            {
                DataTree found = child.FindSingleNode(data);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
