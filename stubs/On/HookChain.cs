// Stand-in for the game's hook assembly (On.*): builds a hook chain — the last-subscribed handler runs first, the original last.
using System;

namespace On
{
    internal static class HookChain
    {
        public static TOrig Build<TOrig, THook>(THook hooks, TOrig original, Func<THook, TOrig, TOrig> wrap)
            where TOrig : Delegate
            where THook : Delegate
        {
            if (hooks == null) return original;
            TOrig chain = original;
            foreach (Delegate handler in hooks.GetInvocationList())
                chain = wrap((THook)handler, chain);
            return chain;
        }
    }
}
