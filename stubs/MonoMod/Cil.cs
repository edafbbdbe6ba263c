// Stand-in for MonoMod's IL editing API (MonoMod.Cil), the IL.RoR2 hook event that edits the
// game's MusicController.LateUpdate, and that music player itself: its LateUpdate is a Mono.Cecil
// instruction list that a small interpreter runs, so a manipulator's edits really take effect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using UnityEngine;

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        /// <summary>The method's instructions, in order.</summary>
        public readonly List<Instruction> Instructions;
        /// <summary>Delegates put in by EmitDelegate; the call standing for one is named after its index.</summary>
        internal readonly List<Delegate> delegates = new List<Delegate>();
        internal const string DelegatePrefix = "<delegate>";
        /// <summary>A module whose type system gives the Cecil references the stand-in makes.</summary>
        internal static readonly ModuleDefinition module = ModuleDefinition.CreateModule("Host.IL", ModuleKind.Dll);

        internal ILContext(IEnumerable<Instruction> instructions) { Instructions = instructions.ToList(); }
    }

    public class ILCursor
    {
        private readonly ILContext context;
        /// <summary>Index of the instruction the cursor stands before.</summary>
        private int index;
        /// <summary>Where the next search starts: past the current instruction once the cursor has moved.</summary>
        private int searchFrom;

        public ILCursor(ILContext context) { this.context = context; }

        public ILCursor GotoNext(params Func<Instruction, bool>[] predicates)
        {
            var list = context.Instructions;
            for (int i = searchFrom; i + predicates.Length <= list.Count; i++)
            {
                int k = 0;
                while (k < predicates.Length && predicates[k](list[i + k])) k++;
                if (k < predicates.Length) continue;
                index = i;
                searchFrom = i + 1;
                return this;
            }
            throw new KeyNotFoundException("GotoNext: no match after instruction " + searchFrom);
        }

        /// <summary>Puts, before the cursor's instruction, a call that runs the delegate on the stack's arguments.</summary>
        public void EmitDelegate<T>(T del) where T : Delegate
        {
            var module = ILContext.module;
            var invoke = typeof(T).GetMethod("Invoke");
            var method = new MethodReference(ILContext.DelegatePrefix + context.delegates.Count,
                module.ImportReference(invoke.ReturnType), new TypeReference("MonoMod.Cil", "ILContext", module, module));
            foreach (var p in invoke.GetParameters()) method.Parameters.Add(new ParameterDefinition(module.ImportReference(p.ParameterType)));
            context.delegates.Add(del);
            context.Instructions.Insert(index, Instruction.Create(OpCodes.Call, method));
            index++;
            searchFrom++;
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchStloc(this Instruction instr, out int index)
        {
            var code = instr.OpCode.Code;
            switch (code)
            {
                case Code.Stloc_0: index = 0; return true;
                case Code.Stloc_1: index = 1; return true;
                case Code.Stloc_2: index = 2; return true;
                case Code.Stloc_3: index = 3; return true;
                case Code.Stloc:
                case Code.Stloc_S:
                    index = instr.Operand is VariableDefinition v ? v.Index : Convert.ToInt32(instr.Operand);
                    return true;
            }
            index = -1;
            return false;
        }
    }
}

namespace IL.RoR2
{
    public static class MusicController
    {
        private static readonly List<ILContext.Manipulator> manipulators = new List<ILContext.Manipulator>();

        /// <summary>Each change rebuilds the method from the original with every manipulator in order.</summary>
        public static event ILContext.Manipulator LateUpdate
        {
            add
            {
                manipulators.Add(value);
                try { global::RoR2.MusicController.Rebuild(manipulators); }
                catch { manipulators.Remove(value); global::RoR2.MusicController.Rebuild(manipulators); throw; }
            }
            remove
            {
                int i = manipulators.LastIndexOf(value);
                if (i < 0) return;
                manipulators.RemoveAt(i);
                global::RoR2.MusicController.Rebuild(manipulators);
            }
        }
    }
}

namespace RoR2
{
    /// <summary>The game's music player. LateUpdate stores in its first local whether the music stays quiet.</summary>
    public class MusicController : MonoBehaviour
    {
        public static MusicController instance;
        private static ILContext lateUpdate = new ILContext(OriginalLateUpdate());

        public bool isPlaying { get; private set; }

        /// <summary>ldarg.0; call StaysQuiet; stloc.0; ldloc.0; brtrue quiet; play; ret; quiet: stay quiet; ret.</summary>
        private static List<Instruction> OriginalLateUpdate()
        {
            var module = ILContext.module;
            var self = new TypeReference("RoR2", "MusicController", module, module);
            var staysQuiet = new MethodReference(nameof(StaysQuiet), module.TypeSystem.Boolean, self) { HasThis = true };
            var setPlaying = new MethodReference(nameof(SetPlaying), module.TypeSystem.Void, self) { HasThis = true };
            setPlaying.Parameters.Add(new ParameterDefinition(module.TypeSystem.Boolean));
            var quiet = Instruction.Create(OpCodes.Ldarg_0);
            return new List<Instruction>
            {
                Instruction.Create(OpCodes.Ldarg_0),
                Instruction.Create(OpCodes.Call, staysQuiet),
                Instruction.Create(OpCodes.Stloc_0),
                Instruction.Create(OpCodes.Ldloc_0),
                Instruction.Create(OpCodes.Brtrue_S, quiet),
                Instruction.Create(OpCodes.Ldarg_0),
                Instruction.Create(OpCodes.Ldc_I4_1),
                Instruction.Create(OpCodes.Call, setPlaying),
                Instruction.Create(OpCodes.Ret),
                quiet,
                Instruction.Create(OpCodes.Ldc_I4_0),
                Instruction.Create(OpCodes.Call, setPlaying),
                Instruction.Create(OpCodes.Ret),
            };
        }

        internal static void Rebuild(List<ILContext.Manipulator> manipulators)
        {
            var context = new ILContext(OriginalLateUpdate());
            foreach (var m in manipulators.ToArray()) m(context);
            lateUpdate = context;
        }

        /// <summary>The game's own rule: the music keeps quiet only while the clock is stopped.</summary>
        private bool StaysQuiet() => Time.timeScale == 0f;
        private void SetPlaying(bool playing) => isPlaying = playing;

        private void OnEnable() => instance = this;
        private void OnDisable() { if (instance == this) instance = null; isPlaying = false; }
        private void LateUpdate() => Run(lateUpdate);

        /// <summary>Runs the instructions with this controller as argument 0.</summary>
        private void Run(ILContext context)
        {
            var code = context.Instructions;
            var stack = new Stack<object>();
            var locals = new Dictionary<int, object>();
            for (int pc = 0; pc < code.Count;)
            {
                var ins = code[pc++];
                switch (ins.OpCode.Code)
                {
                    case Code.Nop: break;
                    case Code.Ldarg_0: stack.Push(this); break;
                    case Code.Ldc_I4_0: stack.Push(0); break;
                    case Code.Ldc_I4_1: stack.Push(1); break;
                    case Code.Ldc_I4: case Code.Ldc_I4_S: stack.Push(Convert.ToInt32(ins.Operand)); break;
                    case Code.Pop: stack.Pop(); break;
                    case Code.Ret: return;
                    case Code.Br: case Code.Br_S: pc = Target(code, ins); break;
                    case Code.Brtrue: case Code.Brtrue_S: if (Truth(stack.Pop())) pc = Target(code, ins); break;
                    case Code.Brfalse: case Code.Brfalse_S: if (!Truth(stack.Pop())) pc = Target(code, ins); break;
                    case Code.Call: Call(context, (MethodReference)ins.Operand, stack); break;
                    // Any opcode the cases above don't name, such as arithmetic or field access,
                    // throws here. The CLR would run any valid IL, so a manipulator may emit only
                    // the opcodes this switch handles.
                    default:
                        if (ins.MatchStloc(out int s)) { locals[s] = stack.Pop(); break; }
                        // A local that was never stored reads as int 0, which Truth treats as
                        // false.
                        if (LoadsLocal(ins, out int l)) { stack.Push(locals.TryGetValue(l, out var v) ? v : 0); break; }
                        throw new InvalidOperationException("MusicController.LateUpdate: unsupported instruction " + ins);
                }
            }
        }

        private static int Target(List<Instruction> code, Instruction branch)
        {
            int i = code.IndexOf((Instruction)branch.Operand);
            if (i < 0) throw new InvalidOperationException("branch to an instruction outside the method");
            return i;
        }

        private static bool Truth(object v) => v is bool b ? b : v is int i ? i != 0 : v != null;

        private static bool LoadsLocal(Instruction ins, out int index)
        {
            switch (ins.OpCode.Code)
            {
                case Code.Ldloc_0: index = 0; return true;
                case Code.Ldloc_1: index = 1; return true;
                case Code.Ldloc_2: index = 2; return true;
                case Code.Ldloc_3: index = 3; return true;
                case Code.Ldloc: case Code.Ldloc_S: index = ((VariableDefinition)ins.Operand).Index; return true;
            }
            index = -1;
            return false;
        }

        /// <summary>A call to an emitted delegate or to one of this class's methods, by name.</summary>
        private static void Call(ILContext context, MethodReference method, Stack<object> stack)
        {
            var args = new object[method.Parameters.Count];
            for (int i = args.Length - 1; i >= 0; i--) args[i] = Coerce(stack.Pop(), method.Parameters[i].ParameterType.FullName);
            object result;
            if (method.DeclaringType.FullName == "MonoMod.Cil.ILContext" && method.Name.StartsWith(ILContext.DelegatePrefix))
            {
                try { result = context.delegates[int.Parse(method.Name.Substring(ILContext.DelegatePrefix.Length))].DynamicInvoke(args); }
                catch (TargetInvocationException e) { throw e.InnerException; }
            }
            else if (method.DeclaringType.FullName == typeof(MusicController).FullName)
            {
                object target = method.HasThis ? stack.Pop() : null;
                // The lookup goes by name alone, so an overloaded MusicController method would
                // throw AmbiguousMatchException here, while a compiled call resolves by signature.
                // A call to a method of any other type throws below, where the CLR would simply
                // call it.
                var m = typeof(MusicController).GetMethod(method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null) throw new MissingMethodException(method.FullName);
                try { result = m.Invoke(target, args); }
                catch (TargetInvocationException e) { throw e.InnerException; }
            }
            else throw new InvalidOperationException("MusicController.LateUpdate: cannot call " + method.FullName);
            if (method.ReturnType.FullName != "System.Void") stack.Push(result);
        }

        /// <summary>IL keeps bools as ints on the stack; a bool parameter takes either.</summary>
        private static object Coerce(object v, string type) => type == "System.Boolean" ? Truth(v) : v;
    }
}
