using System;
using System.Reflection;
using System.Reflection.Emit;

[assembly: Xunit.TestFramework("AlvoLio.Tests.PresentationCoreResolver", "AlvoLio.Tests")]

namespace AlvoLio.Tests
{
    /// <summary>
    /// The program is a WPF application, whose assembly names its content files with an attribute
    /// of PresentationCore. Mono has no WPF, and reading any of the assembly's attributes (as the
    /// ResourceManager of the English resources does) loads that one type, which is made here.
    /// Mono reads the program's attributes when it first compiles its code, and keeps a failed
    /// load, so this is set up as the tests' framework, before any test class runs.
    /// </summary>
    public class PresentationCoreResolver : Xunit.Sdk.XunitTestFramework
    {
        public PresentationCoreResolver(Xunit.Abstractions.IMessageSink messageSink) : base(messageSink)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                if (!args.Name.StartsWith("PresentationCore,", StringComparison.Ordinal))
                    return null;

                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(args.Name), AssemblyBuilderAccess.Run);
                var type = assembly.DefineDynamicModule("PresentationCore").DefineType("System.Windows.Resources.AssemblyAssociatedContentFileAttribute", TypeAttributes.Public, typeof(Attribute));
                var constructor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(string) });
                var il = constructor.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, typeof(Attribute).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null));
                il.Emit(OpCodes.Ret);
                type.CreateType();
                return assembly;
            };
        }
    }
}
