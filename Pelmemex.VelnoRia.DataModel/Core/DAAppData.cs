using System;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>Application data of a digital PCR run: the name of its analysis set-up (DID set-up).</summary>
    [Serializable]
    public class DAAppData
    {
        public string AppTemplate;
    }
}
