using UnityEngine;
using Mirror;

/// <summary>
/// Custom animation controller that takes from target from syncvar
/// </summary>
public class SyncCustomPlayerAnimation : MonoBehaviour
{
    public SyncVarPlayerAnimationState SyncVarAnimationReference;

    public Animator animator;

    private void Awake()
    {
        // Initialize animator if character doesnt have it
        animator = GetComponent<Animator>();
        if (animator == null)
        {
            Animator newAnim = gameObject.AddComponent<Animator>();
            newAnim.runtimeAnimatorController = REFERENCE.Animator.RuntimeAnimatorController;
            newAnim.avatar = REFERENCE.Animator.Avatar;
            newAnim.applyRootMotion = REFERENCE.Animator.ApplyRootMotion;
            animator = newAnim;
        }

    }

    /// <summary>
    /// Calls the animator based on the animation reference sent
    /// <remarks>It damps input so its smoother for other clients than if SetFloat just jumped</remarks>
    /// </summary>
    void Update()
    {
        if (SyncVarAnimationReference != null)
        {
            float inputMagnitude = SyncVarAnimationReference.inputMagnitude;
            Vector3 velocity = SyncVarAnimationReference.velocity;
            bool isJumping = SyncVarAnimationReference.isJumping;


            animator.SetFloat("InputMagnitude", inputMagnitude, 0.1f, Time.deltaTime);

            // Make sure the current velocity is not x and z, only y
            animator.SetFloat("yVelocity", velocity.y);

            animator.SetBool("isJumping", isJumping);
        }
    }
}
