// Stand-in for MonoMod's HookGen: the hooks are laid on the methods with Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony(nameof(HookEndpointManager));
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        // Lets the patched method run its own body once.
        [ThreadStatic]
        private static bool callingBody;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.TryGetValue(method, out var methodHooks))
            {
                hooks[method] = methodHooks = new List<Delegate>();
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
            }
            methodHooks.Insert(0, hook);
        }

        public static void Remove(MethodBase method, Delegate hook) => hooks[method].Remove(hook);

        private static bool Prefix(MethodBase __originalMethod, object __instance)
        {
            if (callingBody)
            {
                callingBody = false;
                return true;
            }
            typeof(HookEndpointManager).GetMethod(nameof(Run), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(__originalMethod.DeclaringType)
                .Invoke(null, new[] { __originalMethod, 0, __instance });
            return false;
        }

        // Calls the hook at the index with the next one as orig; past the last, the method's own body.
        private static void Run<T>(MethodBase method, int index, T self)
        {
            var methodHooks = hooks[method];
            if (index < methodHooks.Count)
            {
                ((Action<Action<T>, T>) methodHooks[index])(next => Run(method, index + 1, next), self);
                return;
            }
            callingBody = true;
            method.Invoke(self, null);
        }
    }
}
