using UnityEngine;

namespace TriLibCore
{
    /// <summary>Implements the Lip Sync Mapping behaviour.</summary>
    public class LipSyncMapping : MonoBehaviour
    {
        /// <summary>Viseme to Blend Targets mapping data.</summary>
        public int[] VisemeToBlendTargets;
    }
}
