// Stand-in for the NineRays obfuscator's marker attributes: markers only, no behaviour.
using System;

namespace NineRays.Obfuscator
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ObfuscateAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class NotObfuscateAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class DontAnonymizeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class DontStubAttribute : Attribute { }
}
