// Stand-in for SPT's patching base (SPT.Reflection.Patching): a patch names its target method and marks
// its own static prefix/postfix/transpiler/finalizer; Enable applies them through real Harmony.
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace SPT.Reflection.Patching
{
    [AttributeUsage(AttributeTargets.Method)] public class PatchPrefixAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class PatchPostfixAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class PatchTranspilerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class PatchFinalizerAttribute : Attribute { }

    public abstract class ModulePatch
    {
        private readonly Harmony _harmony;
        private MethodBase _target;

        protected ModulePatch() : this(null) { }

        protected ModulePatch(string name)
        {
            _harmony = new Harmony(name ?? GetType().FullName);
        }

        protected abstract MethodBase GetTargetMethod();

        public void Enable()
        {
            _target = GetTargetMethod() ?? throw new InvalidOperationException($"{GetType().Name}: target method not found");
            var prefix = Marked<PatchPrefixAttribute>();
            var postfix = Marked<PatchPostfixAttribute>();
            var transpiler = Marked<PatchTranspilerAttribute>();
            var finalizer = Marked<PatchFinalizerAttribute>();
            if (prefix == null && postfix == null && transpiler == null && finalizer == null)
                throw new InvalidOperationException($"{GetType().Name}: no patch method");
            _harmony.Patch(_target, prefix, postfix, transpiler, finalizer);
        }

        public void Disable()
        {
            if (_target != null) _harmony.Unpatch(_target, HarmonyPatchType.All, _harmony.Id);
        }

        private HarmonyMethod Marked<T>() where T : Attribute
        {
            // Only the first marked method of each kind is used here, whereas SPT's ModulePatch
            // gathers every marked method and applies each one.
            var m = GetType().GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(x => x.GetCustomAttribute<T>() != null);
            return m == null ? null : new HarmonyMethod((MethodInfo)m);
        }
    }
}
