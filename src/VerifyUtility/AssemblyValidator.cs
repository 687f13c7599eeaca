using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace VerifyUtility
{
    /// <summary>
    /// Authorisation check run by the static constructors of the guarded pipes: the code that
    /// first uses a guarded class must come from an authorized assembly.
    /// </summary>
    public static class AssemblyValidator
    {
        /// <summary>
        /// Authorized assemblies by name, with the public key token each must carry.
        /// Newly added assemblies should be added here; other assemblies are blocked by default.
        /// </summary>
        private static readonly Dictionary<string, byte[]> AuthorizedAssemblies = new Dictionary<string, byte[]>
        {
            { typeof(AssemblyValidator).Assembly.GetName().Name, typeof(AssemblyValidator).Assembly.GetName().GetPublicKeyToken() ?? new byte[0] },
        };

        /// <summary>
        /// Throws UnauthorizedAccessException unless the caller of the guarded class is authorized.
        /// The guarded class is the one whose code calls this method; its own type initializers and
        /// constructors (and those of its subclasses) are passed over, so the caller is the code that
        /// created the instance or first touched the class.
        /// </summary>
        public static void IsCallerAuthorized()
        {
            StackFrame[] frames = new StackTrace(1, false).GetFrames() ?? new StackFrame[0];
            Type guarded = frames.Length > 0 ? frames[0].GetMethod()?.DeclaringType : null;

            Assembly caller = null;
            foreach (StackFrame frame in frames.Skip(1))
            {
                MethodBase method = frame.GetMethod();
                // Runtime stubs (Mono shows its class-initialisation wrappers as methods of Object)
                // are no caller.
                if (method == null || method.DeclaringType == null || method.DeclaringType == typeof(object))
                {
                    continue;
                }

                if (method.IsConstructor && guarded != null && guarded.IsAssignableFrom(method.DeclaringType))
                {
                    continue;
                }

                caller = method.DeclaringType.Assembly;
                break;
            }

            if (caller == null || !IsAuthorized(caller.GetName()))
            {
                throw new UnauthorizedAccessException(string.Format("Assembly '{0}' is not authorized to use {1}.",
                    caller == null ? "unknown" : caller.GetName().Name, guarded == null ? "this class" : guarded.FullName));
            }
        }

        private static bool IsAuthorized(AssemblyName name)
        {
            byte[] token;
            return AuthorizedAssemblies.TryGetValue(name.Name, out token)
                && token.SequenceEqual(name.GetPublicKeyToken() ?? new byte[0]);
        }
    }
}
