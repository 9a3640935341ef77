/*
 * Destroys any copy that wakes after the first copy has run Start; copies loaded with the same
 * scene all survive, because every Awake in a scene runs before the first Start.
 */
using UnityEngine;

public class DuplicateObjectCheck : MonoBehaviour
{
    public static bool alreadyInstantiated;

    private void Awake()
    {
        if (alreadyInstantiated)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        alreadyInstantiated = true;
    }
}
