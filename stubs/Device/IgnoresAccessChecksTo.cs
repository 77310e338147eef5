// Part of the phone stand-in: lets the picked-file type it makes at run time reach Essentials' internals.
namespace System.Runtime.CompilerServices
{
    /// <summary>Known to the runtime by name: the named assembly's internals are open to the assembly carrying it.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class IgnoresAccessChecksToAttribute(string assemblyName) : Attribute
    {
        public string AssemblyName { get; } = assemblyName;
    }
}
