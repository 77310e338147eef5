// Stand-in for the phone's OS services: a picked file the app can read.
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Maui.Storage;

namespace System.Runtime.CompilerServices
{
    /// <summary>Lets the type built below override an Essentials member that only platforms may.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class IgnoresAccessChecksToAttribute(string assemblyName) : Attribute
    {
        public string AssemblyName { get; } = assemblyName;
    }
}

namespace PelraNor.Device
{
    /// <summary>
    /// The pickers' FileResult. On plain net10.0 FileResult.OpenReadAsync throws (each platform
    /// brings its own reader, an internal override); this builds the phone's override, which opens
    /// the file at FullPath.
    /// </summary>
    public static class PhoneFile
    {
        static readonly Func<string, FileResult> _create = Build();

        public static FileResult Create(string path) => _create(path);

        public static Task<Stream> Open(FileBase file) => Task.FromResult<Stream>(File.OpenRead(file.FullPath));

        static Func<string, FileResult> Build()
        {
            var essentials = typeof(FileBase).Assembly.GetName().Name;
            var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PhoneFiles"), AssemblyBuilderAccess.Run,
                [new CustomAttributeBuilder(typeof(System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute).GetConstructor([typeof(string)]), [essentials])]);
            var type = assembly.DefineDynamicModule("PhoneFiles").DefineType("PhoneFileResult", TypeAttributes.Public, typeof(FileResult));

            var ctor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]);
            var il = ctor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor([typeof(string)]));
            il.Emit(OpCodes.Ret);

            var baseOpen = typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic);
            var open = type.DefineMethod(baseOpen.Name, MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
            il = open.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(PhoneFile).GetMethod(nameof(Open)));
            il.Emit(OpCodes.Ret);
            type.DefineMethodOverride(open, baseOpen);

            var created = type.CreateType().GetConstructor([typeof(string)]);
            return path => (FileResult)created.Invoke([path]);
        }
    }
}
