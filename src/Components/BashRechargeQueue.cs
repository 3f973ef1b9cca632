/*
 * Tracks each secondary use as a ticket in a queue. The RestockSteplike hook counts the charges a
 * restock adds and retires that many of the oldest tickets. Only the queue's head can earn a
 * refund: half a recharge interval, once, when it was resolved as a miss and the slot is below
 * max. Init must run once before any tracking happens, and Awake needs a SkillLocator on the same
 * object.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// Per-body recharge bookkeeping for the secondary bash charges.
    ///
    /// Every restock of the secondary slot passes through
    /// <c>GenericSkill.RestockSteplike</c>; the charges it returns retire the
    /// oldest pending uses. A use resolved as a miss through <see cref="Resolve"/>
    /// refunds half a charge once, while the slot is below max.
    /// </summary>
    public class BashRechargeQueue : MonoBehaviour
    {
        /// <summary>One bash's recharge bookkeeping; compared by reference.</summary>
        public sealed class Ticket
        {
            public bool resolved;
            public bool missed;
            public bool refunded;

            // Marked once a returned charge or a full slot has accounted for this use.
            public bool retired;
        }

        /// <summary>
        /// Unretired uses, oldest first. Charges returned by the slot retire tickets from this end.
        /// </summary>
        private readonly Queue<Ticket> pending = new Queue<Ticket>();
        private GenericSkill secondary;
        /// <summary>
        /// Keeps the static hook from being added twice or removed when it was never added.
        /// </summary>
        private static bool initialized;

        public static void Init()
        {
            if (initialized) return;
            On.RoR2.GenericSkill.RestockSteplike += Restock;
            initialized = true;
        }

        public static void Shutdown()
        {
            if (!initialized) return;
            On.RoR2.GenericSkill.RestockSteplike -= Restock;
            initialized = false;
        }

        private static void Restock(On.RoR2.GenericSkill.orig_RestockSteplike orig,
                                    GenericSkill skill)
        {
            // The stock is read before and after the original restock. Only an increase is passed
            // on, so a restock that adds nothing retires nothing.
            int before = skill.stock;
            orig(skill);
            BashRechargeQueue queue = skill.GetComponent<BashRechargeQueue>();
            // Other skills on the body and bodies without this component pass through untouched.
            if (queue && queue.secondary == skill)
                queue.ChargesReturned(Mathf.Max(0, skill.stock - before));
        }

        private void Awake()
        {
            SkillLocator locator = GetComponent<SkillLocator>();
            secondary = locator ? locator.secondary : null;
        }

        /// <summary>Called when a bash is used: the use is now pending.</summary>
        public Ticket BeginBash()
        {
            // Each use gets its own ticket. The caller keeps the ticket so it can resolve that
            // same use later.
            Ticket ticket = new Ticket();
            pending.Enqueue(ticket);
            return ticket;
        }

        /// <summary>
        /// Resolves one use exactly once. Retired, late and duplicate
        /// resolutions take no action.
        /// </summary>
        public void Resolve(Ticket ticket, bool missed)
        {
            if (ticket == null || ticket.retired || ticket.resolved) return;
            ticket.resolved = true;
            ticket.missed = missed;
            // A miss by a use behind the head is only recorded here. It is refunded later, when
            // returned charges make it the head and RefundHead runs again.
            RefundHead();
        }

        /// <summary>
        /// Retires one pending use for each charge returned to the slot.
        /// </summary>
        private void ChargesReturned(int count)
        {
            // Example: with tickets A and B pending and one charge returned, A is retired. If B
            // was already resolved as a miss, the RefundHead call below then refunds B.
            while (count-- > 0 && pending.Count > 0)
                pending.Dequeue().retired = true;
            RefundHead();
        }

        /// <summary>
        /// Applies the single deferred half-charge for the head use once it is
        /// resolved as missed, and only while the slot remains below max.
        /// </summary>
        private void RefundHead()
        {
            // No secondary slot, an empty queue, or a full slot means no refund.
            if (!secondary || pending.Count == 0 || secondary.stock >= secondary.maxStock) return;
            Ticket head = pending.Peek();
            if (!head.resolved || !head.missed || head.refunded) return;
            head.refunded = true;
            // Runs the recharge forward by half of the final interval, which is the half-charge
            // refund.
            secondary.RunRecharge(secondary.CalculateFinalRechargeInterval() * 0.5f);
        }

        private void LateUpdate()
        {
            // A full slot retires every remaining use.
            if (secondary && secondary.stock >= secondary.maxStock)
                while (pending.Count > 0) pending.Dequeue().retired = true;
        }
    }
}
