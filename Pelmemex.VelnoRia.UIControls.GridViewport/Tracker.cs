/*
 * Turns mouse input on a viewport into panning, selection, moving and reshaping of graphics
 * entities drawn on its canvas. The entities under the canvas's top entity are collected into
 * three flat lists: grid, blocks and chambers. The current editing mode picks which list is
 * hit-tested. A press on mouse down picks a tracking mode, mouse move applies it, and mouse up or
 * leave finishes it and resets it. The entity being edited, its handle, and the start and last
 * points are kept between these calls, so the events must arrive in press, move, release order.
 * TrackMouseEvent reports pointer positions while no button is held.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
    public class Tracker
    {
        /// <summary>
        /// Drag state chosen on mouse down and cleared on mouse up or mouse leave.
        /// </summary>
        private enum TrackingMode { None, Panning, ROISelection, Move, ReshapeOrRotate };
        /// <summary>
        /// Remembers the last non-panning mode, so panning keeps hit-testing against the list that
        /// was active before it.
        /// </summary>
        private EditingMode lastEditingMode = EditingMode.UniformBilinearQ4;

        private TrackingMode trackingMode;
        private List<GraphicsEntity> grid;
        private List<GraphicsEntity> blocks;
        private List<GraphicsEntity> chambers;

        /// <summary>
        /// Set on mouse down when a hit is found, used by move and release, and cleared on release
        /// or leave.
        /// </summary>
        private GraphicsEntity editingGraphicsEntity;
        /// <summary>
        /// Handle number returned by HitTest for the grabbed entity; it is passed back to
        /// MoveHandleTo and FinalizeReshapeOrRotate.
        /// </summary>
        private int editingGraphicsEntityHandle;

        /// <summary>
        /// startPoint stays at the press position for the whole drag, while lastPoint follows the
        /// pointer.
        /// </summary>
        private Point lastPoint = new Point(0, 0);
        private Point startPoint = new Point(0, 0);

        public Viewport Viewport { get; set; }

        public Canvas Canvas => this.Viewport.Canvas;

        public virtual Cursor Cursor
        {
            get => this.Viewport.Content.Cursor;
            set => this.Viewport.Content.Cursor = value;
        }

        /// <summary>
        /// The list is recomputed on every read. For example, if the mode goes from Chamber to
        /// Panning, lastEditingMode stays Chamber and the chamber list is returned.
        /// </summary>
        public List<GraphicsEntity> ActiveGraphicsEntities
        {
            get
            {
                List<GraphicsEntity> activeList = null;

                if (this.Viewport.EditingMode != lastEditingMode && this.Viewport.EditingMode != EditingMode.Panning)
                {
                    activeList = GetActiveGraphicsEntities(this.Viewport.EditingMode);
                    lastEditingMode = this.Viewport.EditingMode;
                }
                else
                {
                    // Reached when the mode is Panning or unchanged, so the cached mode decides
                    // the list.
                    activeList = GetActiveGraphicsEntities(lastEditingMode);
                }

                return activeList;
            }
        }

        public Tracker()
        {
        }

        /// <summary>
        /// The lists stay null if the canvas has no top entity, until InitializeGraphicsEntities is
        /// called.
        /// </summary>
        public Tracker(Viewport viewport)
        {
            this.Viewport = viewport;

            GraphicsEntity graphicsEntity = this.Canvas.TopGraphicsEntity;
            if (graphicsEntity != null)
            {
                InitializeGraphicsEntities(graphicsEntity);
            }
        }

        public event TrackMousePointEventHandler TrackMouseEvent;

        // Maintain lists of all graphics entities
        public void InitializeGraphicsEntities(GraphicsEntity topGraphicsEntity)
        {
            // Fresh lists are made on each call, so reinitializing drops entities from an earlier
            // top entity.
            grid = new List<GraphicsEntity>();
            blocks = new List<GraphicsEntity>();
            chambers = new List<GraphicsEntity>();

            // A grid top entity yields one grid entry, every block in row-major order, and each
            // block's chambers after that block.
            Grid gridTopGraphicsEntity = topGraphicsEntity as Grid;
            if (gridTopGraphicsEntity != null)
            {
                grid.Add(gridTopGraphicsEntity);

                for (int rowIndex = 0; rowIndex < gridTopGraphicsEntity.NumberOfBlockRows; rowIndex++)
                {
                    for (int columnIndex = 0; columnIndex < gridTopGraphicsEntity.NumberOfBlockColumns; columnIndex++)
                    {
                        Block block = gridTopGraphicsEntity[rowIndex, columnIndex];

                        blocks.Add(block);

                        for (int chamberRowIndex = 0; chamberRowIndex < block.NumberOfChamberRows; chamberRowIndex++)
                        {
                            for (int chamberColumnIndex = 0; chamberColumnIndex < block.NumberOfChamberColumns; chamberColumnIndex++)
                            {
                                Chamber chamber = block[chamberRowIndex, chamberColumnIndex];

                                chambers.Add(chamber);
                            }
                        }
                    }
                }
            }
            else
            {
                // Any top entity that is not a Grid is treated as a single Block, leaving the grid
                // list empty.
                Block blockTopGraphicsEntity = topGraphicsEntity as Block;

                blocks.Add(blockTopGraphicsEntity);

                for (int chamberRowIndex = 0; chamberRowIndex < blockTopGraphicsEntity.NumberOfChamberRows; chamberRowIndex++)
                {
                    for (int chamberColumnIndex = 0; chamberColumnIndex < blockTopGraphicsEntity.NumberOfChamberColumns; chamberColumnIndex++)
                    {
                        Chamber chamber = blockTopGraphicsEntity[chamberRowIndex, chamberColumnIndex];

                        chambers.Add(chamber);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, or null for modes without a list.
        /// </summary>
        public List<GraphicsEntity> GetActiveGraphicsEntities(EditingMode editingMode)
        {
            // This check reads the viewport's current mode, not the argument, so in either uniform
            // mode the top-level list is returned whatever mode is passed.
            if (this.Viewport.EditingMode == EditingMode.UniformBilinearQ4 || this.Viewport.EditingMode == EditingMode.UniformBiquadraticQ9)
            {
                if (this.Canvas.TopGraphicsEntity is Grid)
                {
                    return grid;
                }
                else
                {
                    return blocks;
                }
            }

            switch (editingMode)
            {
                case EditingMode.Grid:
                    return grid;

                case EditingMode.Block:
                    return blocks;

                case EditingMode.Chamber:
                    return chambers;

                default:
                    return null;
            }
        }

        public void OnMouseDown(MouseEventArgs e)
        {
            // Both points start at the press, so any drag offset is measured from here.
            lastPoint.X = startPoint.X = e.X;
            lastPoint.Y = startPoint.Y = e.Y;

            // Panning only records offsets and returns early, skipping hit-testing and tracking
            // setup.
            if (this.Viewport.EditingMode == EditingMode.Panning && e.Button == MouseButtons.Left)
            {
                this.Viewport.Content.Cursor = Cursors.Hand;

                // Save the starting offset of the center offset.
                this.Viewport.SetAutoScrollBarPanningInitialOffsets();
                return;
            }
            else
            {
                // Handles on already selected entities come first, so grabbing a handle wins over
                // picking a new entity beneath it.
                trackingMode = TrackingMode.None;

                // Selected shape(s) tracking
                foreach (GraphicsEntity selectedEntity in this.Canvas.SelectedEntities)
                {
                    // A positive result is taken as a handle number; the grabbed entity becomes
                    // the only selected one.
                    int handle = selectedEntity.HitTest(startPoint);
                    if (handle > 0)
                    {
                        trackingMode = TrackingMode.ReshapeOrRotate;
                        editingGraphicsEntity = selectedEntity;
                        editingGraphicsEntityHandle = handle;

                        this.Canvas.UnselectAll();
                        selectedEntity.Selected = true;
                        break;
                    }
                }

                // Only the first active entity whose hit test reports Reg.Inside is picked, in
                // list order.
                if (trackingMode == TrackingMode.None && ActiveGraphicsEntities != null)
                {
                    // Look through all the shape in sequence and see if any are hit by the cursor
                    foreach (GraphicsEntity entity in ActiveGraphicsEntities)
                    {
                        if (entity.HitTest(startPoint) == (int)Reg.Inside)
                        {
                            editingGraphicsEntity = entity;
                            break;
                        }
                    }

                    if (editingGraphicsEntity != null)
                    {
                        trackingMode = TrackingMode.Move;

                        // Holding Ctrl adds to the current selection instead of replacing it.
                        if ((Control.ModifierKeys & Keys.Control) == 0) // only if not ctrl key
                        {
                            this.Canvas.UnselectAll();
                        }

                        editingGraphicsEntity.Selected = true;

                        this.Viewport.SetShapeToSelected(this.Viewport.Shape);

                        this.Viewport.Content.Cursor = Cursors.SizeAll;
                    }
                }

                // No handle and no entity was hit, so the press starts a rubber-band selection.
                if (trackingMode == TrackingMode.None)
                {
                    // Must be a selection rectangle
                    if ((Control.ModifierKeys & Keys.Control) == 0) // only if not ctrl key
                    {
                        this.Canvas.UnselectAll();
                    }

                    trackingMode = TrackingMode.ROISelection;
                    this.Canvas.DrawSelectionRectangle = true;

                    // On the press both points are equal, so the rectangle starts at the press
                    // with width and height 0.
                    int width = Math.Abs(lastPoint.X - startPoint.X);
                    int height = Math.Abs(lastPoint.Y - startPoint.Y);
                    Rectangle rectangle = new Rectangle(startPoint, new Size(width, height));
                    this.Canvas.SelectionRectangle = rectangle;
                }
            }

            // Capturing the mouse keeps move and up events coming while the pointer leaves the
            // content during a drag.
            this.Viewport.Content.Capture = true;
            this.Viewport.Content.Refresh();
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            // Mouse feedback to the form
            lastPoint = new Point(e.X, e.Y);

            if (this.Viewport.EditingMode == EditingMode.Panning && e.Button == MouseButtons.Left)
            {
                // These locals shadow the fields; both points are turned into image coordinates
                // before the pan offsets are set from them.
                PointF startPoint = this.Viewport.ViewportToImage(this.startPoint);
                PointF lastPoint = this.Viewport.ViewportToImage(this.lastPoint);

                this.Viewport.SetAutoScrollBarPanningOffsets(startPoint, lastPoint);

                this.Viewport.Content.Refresh();
            }
            else if (e.Button == MouseButtons.None)
            {
                // With no button held, the pointer position is reported to subscribers with null
                // event args.
                if (TrackMouseEvent != null)
                {
                    TrackMouseEvent(lastPoint, null);
                }

                Cursor cursor = Cursors.Default;
                if (ActiveGraphicsEntities == null)
                {
                    return;
                }

                // The first entity with any non-negative hit result decides the cursor; if none is
                // hit, the default cursor is used.
                foreach (GraphicsEntity entity in ActiveGraphicsEntities)
                {
                    int handle = entity.HitTest(lastPoint);
                    if (handle >= 0)
                    {
                        cursor = entity.GetHandleCursor(handle);
                        break;
                    }
                }

                this.Viewport.Content.Cursor = cursor;
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (trackingMode == TrackingMode.ReshapeOrRotate)
                {
                    if (editingGraphicsEntity != null)
                    {
                        editingGraphicsEntity.MoveHandleTo(lastPoint, editingGraphicsEntityHandle);
                        this.Viewport.Content.Refresh();
                    }
                }
                else if (trackingMode == TrackingMode.Move)
                {
                    // Drags the selected Rectangles
                    int xChange = lastPoint.X - startPoint.X;
                    int yChange = lastPoint.Y - startPoint.Y;

                    // Small jitter is ignored: a drag from (10,10) to (11,11) moves nothing, while
                    // (12,10) moves each selected entity. startPoint is not updated, so Move
                    // always gets the press point and the current point.
                    if (Math.Abs(xChange) > 1 || Math.Abs(yChange) > 1)
                    {
                        foreach (GraphicsEntity selectedEntity in this.Canvas.SelectedEntities)
                        {
                            selectedEntity.Move(startPoint, lastPoint);
                        }

                        this.Viewport.Content.Refresh();
                    }
                }
                else if (trackingMode == TrackingMode.ROISelection)
                {
                    // The rectangle is normalized so dragging up or left still gives a positive
                    // size. For example, a press at (50,40) and pointer at (30,60) gives x 30, y
                    // 40, width 20, height 20.
                    int x = Math.Min(startPoint.X, lastPoint.X);
                    int y = Math.Min(startPoint.Y, lastPoint.Y);
                    int width = Math.Abs(lastPoint.X - startPoint.X);
                    int height = Math.Abs(lastPoint.Y - startPoint.Y);
                    RectangleF rect = new RectangleF(x, y, width, height);
                    Canvas.SelectionRectangle = Rectangle.Round(rect);
                    bool update = true;
                    rect.Inflate(2.0f, 2.0f); // for GDI artifacts
                    // The inflated area is converted to viewport coordinates before being
                    // invalidated.
                    Rectangle rectangle = Rectangle.Round(this.Viewport.ImageToViewport(rect));
                    
                    this.Viewport.Content.Invalidate(rectangle, update);
                    this.Viewport.Content.Refresh();
                }
            }
        }

        /// <summary>
        /// Leaving the content cancels any drag without the Finalize calls that mouse up makes, and
        /// releases capture.
        /// </summary>
        public void OnMouseLeave(EventArgs e)
        {
            if (this.Viewport.EditingMode == EditingMode.Panning)
            {
                this.Viewport.Content.Cursor = Cursors.Default;
            }

            trackingMode = TrackingMode.None;

            if (editingGraphicsEntity != null)
            {
                editingGraphicsEntity = null;
            }

            this.Viewport.Content.Capture = false;
            this.Viewport.Content.Refresh();
        }

        public void OnMouseUp(MouseEventArgs e)
        {
            // Mouse feedback to the form
            lastPoint = new Point(e.X, e.Y);

            if (this.Viewport.EditingMode == EditingMode.Panning)
            {
                this.Viewport.Content.Cursor = Cursors.Default;
            }

            // The selection is applied from the last drawn rectangle, not the release point.
            if (trackingMode == TrackingMode.ROISelection)
            {
                this.Canvas.SelectInRectangle(this.Canvas.SelectionRectangle);
                this.Canvas.DrawSelectionRectangle = false;
            }

            // Only the entity picked on mouse down is finalized, even if a move dragged several
            // selected entities.
            if (editingGraphicsEntity != null)
            {
                if (trackingMode == TrackingMode.ReshapeOrRotate)
                {
                    editingGraphicsEntity.FinalizeReshapeOrRotate(lastPoint, editingGraphicsEntityHandle);
                }
                else if (trackingMode == TrackingMode.Move)
                {
                    editingGraphicsEntity.FinalizeMove(startPoint, lastPoint);
                }

                editingGraphicsEntity = null;
            }

            // Reset last so the next press starts from no tracking mode.
            trackingMode = TrackingMode.None;
            this.Viewport.Content.Capture = false;
            this.Viewport.Content.Refresh();
        }

        /// <summary>
        /// Adds the block and its chambers in row-major order to the existing lists, which must
        /// already be created.
        /// </summary>
        private void AddChambersToBlock(Block block)
        {
            blocks.Add(block);

            for (int chamberRowIndex = 0; chamberRowIndex < block.NumberOfChamberRows; chamberRowIndex++)
            {
                for (int chamberColumnIndex = 0; chamberColumnIndex < block.NumberOfChamberColumns; chamberColumnIndex++)
                {
                    chambers.Add(block[chamberRowIndex, chamberColumnIndex]);
                }
            }
        }
    }
}
