/*
 * Defines the event data for repainting a mixture model while it is being fitted, and the abstract
 * base that fitting algorithms derive from. The event carries the model, a map from component
 * index to cluster ID, a finished flag and a caller-supplied tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringMixtureModel;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing.ClusteringAlgorithms
{
    public delegate void MixtureModelRepaintEventHandler(object sender, MixtureModelRepaintEventArgs args);

    public class MixtureModelRepaintEventArgs : EventArgs
    {
        public MixtureModelRepaintEventArgs(MixtureModel mixtureModel, List<int> componentIndexToClusterIDMap, bool finished, object tag)
        {
            // The list is stored as given, not copied, so later changes to it show through the
            // event.
            MixtureModel = mixtureModel;
            ComponentIndexToClusterIDMap = componentIndexToClusterIDMap;
            Finished = finished;
            Tag = tag;
        }

        public MixtureModel MixtureModel { get; private set; }
        public List<int> ComponentIndexToClusterIDMap { get; private set; }
        public bool Finished { get; private set; }
        public object Tag { get; private set; }
    }

    /// <summary>
    /// Iterative fit of a mixture model. With CalculateResponsibilitiesOnly, Run only assigns the
    /// points to the current components.
    /// </summary>
    public abstract class ClusteringAlgorithmBase
    {
        /// <summary>
        /// Default cap of 100 iterations for the fitting loop.
        /// </summary>
        public int MaximumNumberOfIterations { get; set; } = 100;

        public bool CalculateResponsibilitiesOnly { get; set; }

        /// <summary>
        /// Each algorithm gets the BackgroundWorker of the thread it runs on.
        /// </summary>
        public abstract bool Run(BackgroundWorker backgroundWorker);
    }
}
