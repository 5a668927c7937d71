/*
 * A grabbable item that forwards grab, landing and use to UnityEvents, plus public methods those
 * events can target to hurt, despawn or intoxicate the holder.
 */
namespace TellaVex
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Events;

    public class InteractItem : GrabbableObject
    {
        public UnityEvent onGrab;
        public UnityEvent onGrounded;
        public UnityEvent onUse;
        public override void GrabItem()
        {
            onGrab.Invoke();
        }
        public override void OnHitGround()
        {
            onGrounded.Invoke();
        }
        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            onUse.Invoke();
        }
        public void Damage(int damage)
        {
            playerHeldBy.health -= damage;
        }
        public void Despawn()
        {
            if (playerHeldBy != null)
            {
                if (playerHeldBy.isHoldingObject)
                {
                    playerHeldBy.DespawnHeldObject();
                }
            }
        }

        public void Drunk(int time)
        {
            // The coroutine runs on the holder, not on this item.
            playerHeldBy.StartCoroutine(DrunkTime(time));
        }
        /// <summary>
        /// Both waits scale with the frame time at each yield, e.g. time 60 at 1/60 s frames is
        /// about one second; each drunkenness value rises by one and then drops back.
        /// </summary>
        IEnumerator DrunkTime(int time)
        {
            yield return new WaitForSeconds(2*Time.deltaTime);
            playerHeldBy.drunkness++;
            playerHeldBy.drunknessInertia++;
            playerHeldBy.drunknessSpeed++;
            yield return new WaitForSeconds(time*Time.deltaTime);
            playerHeldBy.drunkness--;
            playerHeldBy.drunknessInertia--;
            playerHeldBy.drunknessSpeed--;
        }
    }
}
