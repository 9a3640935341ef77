/*
 * Frees the Unity objects a loaded model allocated once the last AssetUnloader sharing its Id goes
 * away. A static dictionary keyed by Id holds a count shared by every instance. Setting Id and
 * Start each register, and OnDestroy decrements the count, destroying every non-null entry in
 * Allocations once it reaches zero or below. Clearing deleteAllocations through the two public
 * methods makes OnDestroy return early, leaving both the objects and the count alone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TriLibCore
{
    /// <summary>Implements the Asset Unloader Component.</summary>
    public class AssetUnloader : MonoBehaviour
    {
        /// <summary>
        /// Enables the manual GameObject's Allocations deletion on AssetUnloader's deletion.
        /// </summary>
        public void DeleteAllocationsOnDestroy()
        {
            deleteAllocations = true;
        }

        /// <summary>
        /// Disables the manual GameObject's Allocations deletion on AssetUnloader's deletion.
        /// </summary>
        public void DontDeleteAllocationsOnDestroy()
        {
            deleteAllocations = false;
        }

        /// <summary>
        /// Maps an Id to its registration count; the first registration stores 0, not 1.
        /// </summary>
        private static readonly Dictionary<int, int> AssetUnloaders = new Dictionary<int, int>();
        public List<Object> Allocations;
        public bool deleteAllocations = true;
        private static int _lastId;
        private int _id;

        /// <summary>Gets the next available Id.</summary>
        public static int GetNextId()
        {
            // Post-increment, so the first call returns 0 and the next returns 1.
            return _lastId++;
        }

        /// <summary>Gets or sets the loading context ID.</summary>
        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                // Registers on every assignment, and Start registers again, so setting Id once
                // before Start gives a count of 0 and then 1.
                Register();
            }
        }

        private void Register()
        {
            if (!AssetUnloaders.ContainsKey(_id))
            {
                AssetUnloaders[_id] = 0;
            }
            else
            {
                AssetUnloaders[_id]++;
            }
        }

        // Called by Unity
        private void Start()
        {
            Register();
        }

        // Called by Unity
        private void OnDestroy()
        {
            if (!deleteAllocations)
            {
                return;
            }

            if (AssetUnloaders.TryGetValue(_id, out var eventId))
            {
                // Decrements a local copy: a count of 1 becomes 0 and frees the allocations, while
                // a count of 2 stores 1 back.
                if (--eventId <= 0)
                {
                    foreach (var allocation in Allocations)
                    {
                        if (allocation != null)
                        {
                            Destroy(allocation);
                        }
                    }

                    AssetUnloaders.Remove(_id);
                }
                else
                {
                    AssetUnloaders[_id] = eventId;
                }
            }
        }
    }
}
