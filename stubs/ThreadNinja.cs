// Stand-in for Thread Ninja: a coroutine whose steps after JumpBack run on a background thread, and after JumpToUnity on the loop's thread.
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace CielaSpike {
    public static class Ninja {
        public static readonly object JumpBack = new object();
        public static readonly object JumpToUnity = new object();
    }

    public static class ThreadNinjaMonoBehaviourExtensions {
        /// <summary>
        /// Returns nothing in this stub, unlike Thread Ninja, whose StartCoroutineAsync returns the
        /// Coroutine it starts and can hand back a Task.
        /// </summary>
        public static void StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine) {
            behaviour.StartCoroutine(RunAsync(routine));
        }

        static IEnumerator RunAsync(IEnumerator routine) {
            bool background = true;
            while (true) {
                Task<bool> step = background ? Task.Run(routine.MoveNext) : Task.FromResult(routine.MoveNext());
                while (!step.IsCompleted) yield return null;
                if (!step.GetAwaiter().GetResult()) yield break;

                if (routine.Current == Ninja.JumpBack) background = true;
                else if (routine.Current == Ninja.JumpToUnity) background = false;
                else yield return routine.Current;
            }
        }
    }
}
