/*
 * Serves as the base for the chip-level assay and sample iterators. It keeps the chip run, the
 * current ordering and the chamber grid size, and supplies helpers that read the camera rotation
 * and the reagent mapping method. Derived classes set chipRun in their constructors, call
 * SetChamberDimensions and override GetEnumerator, which returns null here.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Pelmemex.VelnoRia.DataModel
{
    public class ChipIteratorBase : IEnumerable
    {
        protected ChipRun chipRun;
        protected ChipIteratorOrdering ordering;
        /// <summary>
        /// Stays (0, 0) until SetChamberDimensions runs.
        /// </summary>
        protected Point chamberDimensions = Point.Empty;

        public ChipIteratorOrdering Ordering
        {
            get { return ordering; }
            set { ordering = value; }
        }
        public void ResetOrdering()
        {
            Ordering = ChipIteratorOrdering.ChamberOrder;
        }

        public virtual IEnumerator GetEnumerator()
        {
            return null;
        }

        // Note that chamber dimensions may be different from camera image dimensions
        // This is imperfect because we can't tell if the chip run is converted HDR chip run from transformed matrix.
        protected void SetChamberDimensions()
        {
            ChipDefinition.ChamberInfo camberInfo = chipRun.chipDefinition.CamberInformation;
            // Total chambers per axis are the per-block count times the block count. For example,
            // 8 x 6 chambers per block in 2 x 1 blocks gives (16, 6), which is stored as (6, 16)
            // when the camera is rotated 90 or 270 degrees.
            int x = camberInfo.NumOfChambersPerBlock.X * camberInfo.NumOfBlocks.X;
            int y = camberInfo.NumOfChambersPerBlock.Y * camberInfo.NumOfBlocks.Y;

            bool isRotated90or270Degrees = IsCameraRotated90or270Degrees();
            chamberDimensions = isRotated90or270Degrees ? new Point(y, x) : new Point(x, y);
        }

        public bool IsCameraRotated90or270Degrees()
        {
            int cameraRotation = GetCameraRotation();
            return ((cameraRotation == 90) || (cameraRotation == 270));
        }

        /// <summary>
        /// Rounds to whole degrees, so only rotations that round to exactly 90 or 270 count as
        /// rotated. A missing camera throws.
        /// </summary>
        protected int GetCameraRotation()
        {
            if (chipRun.CCDCamera == null)
            {
                throw new System.Exception("Camera is null in ChipAssaysIterator.GetCameraRotation() method.");
            }

            return (int)(chipRun.CCDCamera.ImageRotationRelatedToChipDefinition + 0.5);
        }

        /// <summary>
        /// Reports assays along image columns only for a null run or the MatrixColumn mapping
        /// method; any other method means image rows.
        /// </summary>
        protected bool IsAssaysAsImageColumns()
        {
            if (chipRun == null)
            {
                return true; // Assumed for backward compatibility.
            }
            else if (chipRun.GetReagentMappingMethod() == ChipDefinition.ChamberInfo.eMappingMethod.MatrixColumn)
            {
                return true;
            }
            
            return false;
        }
    }
}
