/*
 * Holds one assay's chamber positions as image points in two orders, sample image order and sample
 * inlet order, and serves them through an indexer and a foreach enumerator. ChipAssaysIterator
 * fills both lists. The Ordering property decides which list both read: ChamberOrder picks
 * ChamberLocations, and any other value picks ChamberLocationsByInletOrder. ResetOrdering switches
 * back to ChamberOrder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Pelmemex.VelnoRia.DataModel
{
    public class AssayChambersIterator : IEnumerable
    {
        private ChipIteratorOrdering ordering;

        public int AssayInletIndex { get; set; }
        public List < Point> ChamberLocations { get; set; }
        public List<Point> ChamberLocationsByInletOrder { get; set; }

        public ChipIteratorOrdering Ordering
        {
            get { return ordering; }
            set { ordering = value; }
        }

        /// <summary>
        /// Valid indices run from 0 to Count - 1 of the list chosen by Ordering. Any other index
        /// throws a plain Exception.
        /// </summary>
        public Point this[int i]
        {
            get
            {
                List<Point> chamberLocations = null;
                if (Ordering == ChipIteratorOrdering.ChamberOrder)
                {
                    chamberLocations = ChamberLocations;
                }
                else
                {
                    chamberLocations = ChamberLocationsByInletOrder;
                }

                if ((i < 0) || (i > chamberLocations.Count - 1))
                {
                    throw new System.Exception("Index out of bound in ChipAssaysIterator indexer.");
                }

                return chamberLocations[i];
            }
        }
        /// <summary>
        /// This is an iterator block, so the list is chosen when enumeration starts. An Ordering
        /// change made before the first MoveNext still takes effect, and changing the chosen list
        /// during enumeration makes the List enumerator throw.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            List<Point> chamberLocations = null;
            if (Ordering == ChipIteratorOrdering.ChamberOrder)
            {
                chamberLocations = ChamberLocations;
            }
            else
            {
                chamberLocations = ChamberLocationsByInletOrder;
            }
            foreach (Point chamber in chamberLocations)
            {
                yield return chamber;
            }
        }
        public void ResetOrdering()
        {
            Ordering = ChipIteratorOrdering.ChamberOrder;
        }
    }
}
